using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MobileDiagnosticApp;
using MobileDiagnosticApp.ViewModels;
using MobileDiagnosticApp.Views;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

// What the tests read and press on the app's pages and popups, as a person would.
static class Pages
{
    public static IEnumerable<Element> Tree(Element element) =>
        new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

    public static void Press(Page popup, string text) => Tree(popup).OfType<Button>().First(b => b.Text == text).SendClicked();

    public static Page Open(ShellContent content) => (Page)((IShellContentController)content).GetOrCreateContent();

    /// <summary>The app once its licence check lets it through: the shell, and its home page's view model.</summary>
    public static async Task<(AppShell, HomeViewModel)> PastTheLicenceCheck()
    {
        var app = new App();
        Application.Current = app;
        app.SendStart();
        await Until(() => app.MainPage is RegistrationPage);
        await PopupNavigation.Instance.PopAllAsync();
        var shell = new AppShell();
        app.MainPage = shell;
        return (shell, (HomeViewModel)Open(shell.CurrentItem.CurrentItem.CurrentItem).BindingContext);
    }

    /// <summary>Waits up to 20 s for the condition.</summary>
    public static async Task Until(Func<bool> condition, [CallerLineNumber] int line = 0)
    {
        for (var i = 0; i < 400 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition(), "not so at line " + line);
    }

    public static async Task<T> Popup<T>() where T : PopupPage
    {
        await Until(() => PopupNavigation.Instance.PopupStack.OfType<T>().Any());
        return PopupNavigation.Instance.PopupStack.OfType<T>().Last();
    }
}
