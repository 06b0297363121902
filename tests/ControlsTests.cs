/*
 * Tests the popup controls: each test pushes a popup on PopupNavigation and taps a button found by
 * its text in the popup's tree. It then checks which callback ran or event fired, and whether the
 * popup is still on the popup stack. The constructor's main page must exist first, since PushAsync
 * throws without Application.Current.MainPage.
 */
using System.Collections.Generic;
using System.Linq;
using MobileDiagnosticApp.Controls.Popups;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static Pages;

// Application.Current is process-wide: tests that set it belong to this one collection.
[Collection("XamarinForms")]
public class ControlsTests
{
    public ControlsTests()
    {
        Forms.Init(new Android.App.Activity(), null);
        // A fresh main page for each test; PushAsync makes it each popup's parent.
        Application.Current = new Application { MainPage = new ContentPage() };
    }

    /// <summary>
    /// Single throws if no button, or more than one, has that text, so the test fails rather than
    /// tapping the wrong button.
    /// </summary>
    static void Tap(Page popup, string text) =>
        ((IButtonController)Tree(popup).OfType<Button>().Single(b => b.Text == text)).SendClicked();

    [Fact]
    public async System.Threading.Tasks.Task AlertRunsTheActionOfTheButtonTappedAndCloses()
    {
        var ran = new List<string>();
        var alert = new ModalAlertPage("Disconnect", "Disconnect?", "OK", () => ran.Add("ok"), "Cancel", () => ran.Add("cancel"));
        await PopupNavigation.Instance.PushAsync(alert);
        Tap(alert, "OK");
        Assert.Equal(new[] { "ok" }, ran);
        Assert.DoesNotContain(alert, PopupNavigation.Instance.PopupStack);
        // The alert went only through PopupNavigation, so the main page's modal stack stays empty.
        Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);

        // A second alert, the same as the first, checks that Cancel runs only its own action,
        // after "ok".
        alert = new ModalAlertPage("Disconnect", "Disconnect?", "OK", () => ran.Add("ok"), "Cancel", () => ran.Add("cancel"));
        await PopupNavigation.Instance.PushAsync(alert);
        Tap(alert, "Cancel");
        Assert.Equal(new[] { "ok", "cancel" }, ran);
        Assert.DoesNotContain(alert, PopupNavigation.Instance.PopupStack);
    }

    [Fact]
    public async System.Threading.Tasks.Task EntryWithEmptyTextShowsTheErrorAndHandsBackOnlyTypedText()
    {
        var handedBack = new List<string>();
        var popup = new ModalEntryPage("Serial", "", s => handedBack.Add(s), "", "Must not be empty");
        await PopupNavigation.Instance.PushAsync(popup);
        var error = Tree(popup).OfType<Label>().Single(l => l.Text == "Must not be empty");
        // The error label is in the tree from the start, only hidden.
        Assert.False(error.IsVisible);

        Tap(popup, MobileDiagnosticApp.Globalization.Resx.AppResources.OK);
        Assert.True(error.IsVisible);
        Assert.Empty(handedBack);
        // With empty text, OK shows the error, hands nothing back and leaves the popup open.
        Assert.Contains(popup, PopupNavigation.Instance.PopupStack);

        // Text is set as typing would; the next OK should hand back exactly this and close.
        Tree(popup).OfType<Entry>().Single().Text = "1B234567";
        Tap(popup, MobileDiagnosticApp.Globalization.Resx.AppResources.OK);
        Assert.Equal(new[] { "1B234567" }, handedBack);
        Assert.DoesNotContain(popup, PopupNavigation.Instance.PopupStack);
    }

    [Fact]
    public async System.Threading.Tasks.Task ActionSheetReportsTheOptionChosen()
    {
        // As HomeViewModel opens it when the engines have changed.
        var sheet = new ModalActionSheetPage("Engines have changed - Clear Fault Log?", new[] { "Clear", "View First", "More Info" }, "Ignore", null);
        string chosen = null;
        // The cast with ?. leaves chosen null if the event carries other args.
        sheet.CompletionEvent += (sender, e) => chosen = (e as ModalActionSheetPage.CompletionEventArgs)?.SelectedOption;
        await PopupNavigation.Instance.PushAsync(sheet);

        Tap(sheet, "View First");
        Assert.Equal("View First", chosen);
        Assert.DoesNotContain(sheet, PopupNavigation.Instance.PopupStack);
    }
}
