/*
 * Tests that the app's shell, once built past the licence check, holds the expected flyout items
 * and tile routes, and that choosing a language replaces it with a shell in that language. Each
 * test instance initialises headless Forms, points HOME at its own temp folder and resets the
 * offline profile; Dispose undoes the language, cultures and HOME and deletes the folder.
 * StartBehindTheLicenceCheck starts the app, waits for the registration page, then sets AppShell
 * as the main page. The "XamarinForms" collection runs these tests one after another with the
 * other classes in it, because they share Application.Current, DependencyService and process-wide
 * cultures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GenericDataAccess;
using GenericDataAccess.Profile;
using MobileDiagnosticApp;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Globalization;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using MobileDiagnosticApp.Views;
using Xamarin.Forms;
using Xunit;
using static Pages;

// The app (MobileDiagnosticApp) behind its licence check: App starts and OnStart ends on the registration page (the
// licensing stand-in refuses), then the shell is built as the app builds it once the check lets it
// through. The Realm files lie under HOME, a temp folder for each test.
[Collection("XamarinForms")]
public class AppShellTests : IDisposable
{
    /// <summary>
    /// Read when the instance is built, before the constructor changes HOME, so Dispose can put the
    /// earlier value back.
    /// </summary>
    readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
    /// <summary>
    /// The three cultures are captured as one tuple so that Dispose can restore them in a single
    /// deconstructing assignment.
    /// </summary>
    readonly (CultureInfo, CultureInfo, CultureInfo) _oldCultures =
        (AppResources.Culture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture);
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty folder.
    /// </summary>
    readonly string _home = Directory.CreateTempSubdirectory("shell-home-").FullName;
    readonly IDataObjectFactory _factory;
    readonly IProfileService _profiles;

    public AppShellTests()
    {
        // Forms is initialised before HOME changes and before any service is looked up.
        NoModule.InitPhone();
        // Set before the profile service is used, so its files go in this test's folder.
        Environment.SetEnvironmentVariable("HOME", _home);
        _factory = DependencyService.Get<IDataObjectFactory>();
        _profiles = DependencyService.Get<IProfileService>();
        _profiles.SetOfflineProfile(null);
    }

    public void Dispose()
    {
        // The chosen language is a stored setting, and each shell sets the app's culture
        // (ILocalize.SetLocale) for the whole process: both go back for the tests that follow.
        DependencyService.Get<IUserSettings>().LanguageSelection = Languages.English;
        // The chained assignment sets the UI culture and then the culture of the current thread;
        // the defaults for new threads are restored on the next line.
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
        (AppResources.Culture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture) = _oldCultures;
        // HOME is restored before the folder is deleted; the recursive delete also removes
        // whatever files the test wrote there.
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Directory.Delete(_home, true);
    }

    /// <summary>
    /// Polls up to 200 times at 50 ms, about 10 seconds, and stops as soon as the registration page
    /// appears.
    /// </summary>
    static async Task<App> StartBehindTheLicenceCheck()
    {
        var app = new App();
        Application.Current = app;
        // SendStart runs the app's OnStart, which ends on the registration page.
        app.SendStart();
        for (var i = 0; i < 200 && !(app.MainPage is RegistrationPage); i++)
            await Task.Delay(50);
        // A timeout fails here, not later in a harder-to-read assertion.
        Assert.IsType<RegistrationPage>(app.MainPage);
        // Replacing the registration page with a new AppShell builds the shell the way the app
        // does once the licence check passes.
        app.MainPage = new AppShell();
        return app;
    }

    IProfileSession NewSession()
    {
        // The new profile becomes the current session, which the method returns.
        _profiles.AddNewProfile(_factory.CreateBoatProfile("AA:BB:CC", "Sea Breeze", "user", 1));
        return _profiles.CurrentSession;
    }

    [Fact]
    public async Task ShellHoldsItsItemsAndTheTilesRoutesResolve()
    {
        NewSession();
        var shell = (AppShell)(await StartBehindTheLicenceCheck()).MainPage;

        Assert.IsType<MainShellViewModel>(shell.BindingContext);
        Assert.Equal(new[] { AppResources.Home, AppResources.ModuleData, AppResources.Stbd, AppResources.Port, AppResources.StbdCenter,
            AppResources.PortCenter, AppResources.Sessions, AppResources.Modules, AppResources.Maintenance, AppResources.Settings, AppResources.About, "Report", "Logout" },
            shell.Items.Select(i => i.Title));
        // Thirteen items; only the four engine items at positions 2 to 5 are kept out of the
        // flyout.
        Assert.Equal(new[] { true, true, false, false, false, false, true, true, true, true, true, true, true }, shell.Items.Select(i => i.FlyoutItemIsVisible));
        // Skip(2).Take(4) selects the Stbd, Port, StbdCenter and PortCenter items, each with the
        // same five tabs.
        foreach (var engine in shell.Items.Skip(2).Take(4))
            Assert.Equal(new[] { AppResources.Engine, AppResources.Sensors, AppResources.Faults, AppResources.LoggedFaults, AppResources.RunHist },
                engine.Items.Select(tab => tab.Title));
        // The menu items' commands are bound to the shell's view model.
        var menu = shell.Items.Skip(11).Select(i => (MenuItem)i.GetType().GetProperty("MenuItem").GetValue(i));
        Assert.All(menu, m => Assert.True(m.Command != null && m.BindingContext is MainShellViewModel));

        // A module data tile opens its engine's active faults; their back arrow leads to module data.
        OnlineViewModel.Instance.Engine3.TapFaultsCommand.Execute(null);
        Assert.Equal("//STBDCENTER/FAULTS", shell.CurrentState.Location.OriginalString);
        // Item, section, then content: the page of the shell's current tab.
        var faults = Open(shell.CurrentItem.CurrentItem.CurrentItem);
        Assert.IsType<FaultsPage>(faults);
        Shell.GetBackButtonBehavior(faults).Command.Execute(null);
        Assert.Equal("//MODULEDATA", shell.CurrentState.Location.OriginalString);
    }

    [Fact]
    public async Task ChoosingALanguageRebuildsTheShellInThatCulture()
    {
        var app = await StartBehindTheLicenceCheck();
        var shell = (AppShell)app.MainPage;
        var page = Assert.IsType<LanguagePage>(Open(shell.Items.Single(i => i.Title == AppResources.Settings).CurrentItem.CurrentItem));
        var german = ((LanguageViewModel)page.BindingContext).Languages.Single(l => l.Name == Languages.German);

        // Setting the selected item of the page's only ListView does what a tap on the German row
        // does.
        Tree(page).OfType<ListView>().Single().SelectedItem = german;

        Assert.Equal(Languages.German, DependencyService.Get<IUserSettings>().LanguageSelection);
        var rebuilt = Assert.IsType<AppShell>(app.MainPage);
        // The language choice sets a new shell as the main page instead of updating the old one.
        Assert.NotSame(shell, rebuilt);
        Assert.Equal(german, AppResources.Culture);
        Assert.Equal(AppResources.ResourceManager.GetString(nameof(AppResources.Home), german), rebuilt.Items[0].Title);
        // A title that differs from the invariant text shows the German resources were used, not
        // the fallback.
        Assert.NotEqual(AppResources.ResourceManager.GetString(nameof(AppResources.Home), CultureInfo.InvariantCulture), rebuilt.Items[0].Title);
    }
}
