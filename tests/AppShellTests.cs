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
using XF_Plugins_Charting;
using Xunit;

// The app (001) behind its licence check: App starts and OnStart ends on the registration page (the
// licensing stand-in refuses), then the shell is built as the app builds it once the check lets it
// through. The Realm files lie under HOME, a temp folder for each test.
[Collection("XamarinForms")]
public class AppShellTests : IDisposable
{
    readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly (CultureInfo, CultureInfo, CultureInfo) _oldCultures =
        (AppResources.Culture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture);
    readonly string _home = Directory.CreateTempSubdirectory("shell-home-").FullName;
    readonly IDataObjectFactory _factory;
    readonly IProfileService _profiles;

    public AppShellTests()
    {
        NoModule.InitPhone();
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
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
        (AppResources.Culture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture) = _oldCultures;
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Directory.Delete(_home, true);
    }

    static IEnumerable<Element> Tree(Element element) =>
        new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

    static async Task<App> StartBehindTheLicenceCheck()
    {
        var app = new App();
        Application.Current = app;
        app.SendStart();
        for (var i = 0; i < 200 && !(app.MainPage is RegistrationPage); i++)
            await Task.Delay(50);
        Assert.IsType<RegistrationPage>(app.MainPage);
        app.MainPage = new AppShell();
        return app;
    }

    static Page Open(ShellContent content) => (Page)((IShellContentController)content).GetOrCreateContent();

    IProfileSession NewSession()
    {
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
            AppResources.PortCenter, AppResources.Sessions, AppResources.Modules, AppResources.Maintenance, AppResources.About, "Report", "Logout" },
            shell.Items.Select(i => i.Title));
        Assert.Equal(new[] { true, true, false, false, false, false, true, true, true, true, true, true }, shell.Items.Select(i => i.FlyoutItemIsVisible));
        foreach (var engine in shell.Items.Skip(2).Take(4))
            Assert.Equal(new[] { AppResources.Engine, AppResources.Sensors, AppResources.Faults, AppResources.LoggedFaults, AppResources.RunHist },
                engine.Items.Select(tab => tab.Title));
        // The menu items' commands are bound to the shell's view model.
        var menu = shell.Items.Skip(10).Select(i => (MenuItem)i.GetType().GetProperty("MenuItem").GetValue(i));
        Assert.All(menu, m => Assert.True(m.Command != null && m.BindingContext is MainShellViewModel));

        // A module data tile opens its engine's active faults; their back arrow leads to module data.
        OnlineViewModel.Instance.Engine3.TapFaultsCommand.Execute(null);
        Assert.Equal("//STBDCENTER/FAULTS", shell.CurrentState.Location.OriginalString);
        var faults = Open(shell.CurrentItem.CurrentItem.CurrentItem);
        Assert.IsType<FaultsPage>(faults);
        Shell.GetBackButtonBehavior(faults).Command.Execute(null);
        Assert.Equal("//MODULEDATA", shell.CurrentState.Location.OriginalString);
    }

    [Fact]
    public async Task EachPageTheShellAndTheCodeOpenHasItsViewModel()
    {
        var stored = NewSession();
        var shell = (AppShell)(await StartBehindTheLicenceCheck()).MainPage;
        var session = new DisplaySession(stored);
        var fault = _factory.CreateStoredFault("{}", stored.Id, "P0100", 7, false, "SW1", 1, 2, 3, 4, 1, "Failure", "Type", "Stop", "Low oil", "Long", 5, true, DateTimeOffset.UtcNow, 100, "");

        var pages = shell.Items.Take(10).SelectMany(i => i.Items).SelectMany(s => s.Items).Select(Open).Concat(new[]
        {
            (Page)Routing.GetOrCreateContent(nameof(LanguagePage)), new ScanningPage(), new LiveDataSelectionPage(0), new FaultsPage(stored.Id),
            new SessionBrowserPage(s => { }), new SessionDetailPage(session), new FaultsPage(stored.Id, 1), new RunHistPage(stored.Id, 1),
            new FaultDetailPage(new DisplayFault(fault)), new MaintenancePage(session), new MaintenanceChooseEnginePage(session),
            new MaintenanceChooseRecordPage(session, 1), new MaintenanceDetailPage(session, 1), new PhotoSelectionPage(stored, null),
            new WelcomePage(), new RegistrationErrorPage("Login Failed")
        });

        var engine = new[] { "EngineInfoPage EngineInfoViewModel", "LiveDataCarouselPage LiveDataViewModel", "FaultsPage FaultsViewModel",
            "FaultsPage FaultsViewModel", "RunHistPage RunHistViewModel" };
        Assert.Equal(new[] { "HomePage HomeViewModel", "ModuleDataPage ModuleDataViewModel" }
            .Concat(engine).Concat(engine).Concat(engine).Concat(engine).Concat(new[]
            {
                "SessionBrowserPage SessionBrowserViewModel", "ModuleBrowserPage ModuleBrowserViewModel", "SessionBrowserPage SessionBrowserViewModel",
                "AboutPage AboutViewModel", "LanguagePage LanguageViewModel", "ScanningPage ScanForDeviceViewModel",
                "LiveDataSelectionPage LiveDataSelectionViewModel", "FaultsPage FaultsViewModel", "SessionBrowserPage SessionBrowserViewModel",
                "SessionDetailPage DisplaySession", "FaultsPage FaultsViewModel", "RunHistPage RunHistViewModel", "FaultDetailPage DisplayFault",
                "MaintenancePage MaintenanceViewModel", "MaintenanceChooseEnginePage MaintenanceChooseEngineViewModel",
                "MaintenanceChooseRecordPage MaintenanceChooseRecordViewModel", "MaintenanceDetailPage MaintenanceDetailViewModel",
                "PhotoSelectionPage PhotoSelectionViewModel", "WelcomePage WelcomePageViewModel", "RegistrationErrorPage RegistrationErrorViewmodel"
            }), pages.Select(p => p.GetType().Name + " " + p.BindingContext?.GetType().Name));
    }

    [Fact]
    public async Task ChoosingALanguageRebuildsTheShellInThatCulture()
    {
        var app = await StartBehindTheLicenceCheck();
        var shell = (AppShell)app.MainPage;
        await shell.GoToAsync(nameof(LanguagePage));
        var page = Assert.IsType<LanguagePage>(shell.CurrentPage);
        var german = ((LanguageViewModel)page.BindingContext).Languages.Single(l => l.Name == Languages.German);

        Tree(page).OfType<ListView>().Single().SelectedItem = german;

        Assert.Equal(Languages.German, DependencyService.Get<IUserSettings>().LanguageSelection);
        var rebuilt = Assert.IsType<AppShell>(app.MainPage);
        Assert.NotSame(shell, rebuilt);
        Assert.Equal(german, AppResources.Culture);
        Assert.Equal(AppResources.ResourceManager.GetString(nameof(AppResources.Home), german), rebuilt.Items[0].Title);
    }

    void Bands(IProfileSession session, int engineId, params int[] minutes)
    {
        var engine = session.GetEngineInfo(engineId);
        for (var i = 0; i < minutes.Length; i++)
        {
            var band = _factory.CreateRuntimeBand(i, i * 1000, i * 1000 + 999, minutes[i]);
            band.Save();
            engine.AddRuntimeBand(band);
        }
    }

    static IEnumerable<string> Bars(Page page)
    {
        var chart = Tree(page).OfType<BarChart>().Single();
        var grids = Tree(chart).OfType<Grid>().ToList();
        Assert.Equal(grids[1].Children.Count, grids[0].Children.Count);
        return grids[1].Children.Cast<Label>().Zip(grids[0].Children.Cast<StackLayout>(), (range, bar) => range.Text + " " + ((Label)bar.Children[0]).Text);
    }

    [Fact]
    public async Task RunHistoryChartHasOneBarPerStoredBandOfTheEngineAndSession()
    {
        var earlier = NewSession();
        Bands(earlier, 1, 30, 60, 90, 120);
        _profiles.StartNewSession("AA:BB:CC");
        Bands(_profiles.CurrentSession, 1, 45, 15, 6);
        Bands(_profiles.CurrentSession, 2, 90);
        var shell = (AppShell)(await StartBehindTheLicenceCheck()).MainPage;

        Assert.Equal(new[] { "0-999 0.8", "1000-1999 0.2", "2000+ 0.1" }, Bars(Open(shell.Items[2].Items[4].Items[0])));
        Assert.Equal(new[] { "0+ 1.5" }, Bars(Open(shell.Items[3].Items[4].Items[0])));

        // From the session browser: the earlier session's run history.
        new DisplaySession(earlier).ViewRunHistCommand.Execute("1");
        Assert.Equal(new[] { "0-999 0.5", "1000-1999 1.0", "2000-2999 1.5", "3000+ 2.0" }, Bars(shell.CurrentPage));
    }
}
