/*
 * Runs the app end to end in xUnit tests. Each test starts from a fresh temporary HOME holding a
 * simulated module description, gets past the licence check and connects a session from the home
 * page. It then works the live-data carousel, the session browser or the module browser, and
 * checks both the view models and what the profile service and repository stored. The constructor
 * and Dispose bracket every test: they save and restore HOME, Phone.Root, console output and
 * cultures, and delete every HOME made. A restart is modelled by NewHome copying the last HOME's
 * files, followed by a new Start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.StandIn;
using Android.Views;
using GenericDataAccess;
using GenericDataAccess.Profile;
using MobileDiagnosticApp;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Core.Models.Enums;
using MobileDiagnosticApp.Droid.Renderers;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using MobileDiagnosticApp.Views;
using MobileDiagnosticApp.Views.Popups;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using AView = Android.Views.View;
using static Pages;

// Live-data pages, sessions and modules through the app behind its licence check, with the
// simulated module of stubs/Android answering. Shares the module, MessagingCenter, the services and
// HOME with ModuleConnectionTests: same collection, run alone.
[Collection("Module")]
public class SessionTests : IDisposable
{
    /// <summary>
    /// The simulated module's description, written into the first HOME by the constructor; Address
    /// repeats its address so profiles created by the tests match the module that answers, and the
    /// engine's 125.5 hours come back in the session browser.
    /// </summary>
    const string Module = @"{ ""name"": ""VVM_TEST02"", ""address"": ""5A:00:00:00:00:08"", ""replyDelayMs"": 5, ""streamPeriodMs"": 200,
      ""module"": { ""serialNumber"": ""SIM0000043"", ""pages"": [[1, 232, 181, 11, 52, 915], [182, 210]] },
      ""engines"": [ { ""position"": 1, ""serialNumber"": ""2B123456"", ""softwareId"": ""SW0123456"", ""calibrationId"": ""CAL12345"", ""hours"": 125.5, ""values"": { ""RPM"": 2400 } } ] }";
    const string Address = "5A:00:00:00:00:08";

    /// <summary>
    /// Captured when the test object is built, before NewHome or any culture change, so Dispose can
    /// put them back for whichever test runs next.
    /// </summary>
    readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string _oldRoot = Phone.Root;
    readonly TextWriter _oldOut = Console.Out;
    readonly (CultureInfo, CultureInfo, CultureInfo) _oldCultures =
        (AppResources.Culture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture);
    /// <summary>
    /// Every HOME created, in order: _homes[0] holds module.json, Last() is the one a restart
    /// copies, and Dispose deletes them all.
    /// </summary>
    readonly List<string> _homes = new List<string>();
    // MessagingCenter holds its subscribers weakly.
    readonly List<object> _held = new List<object>();
    readonly IBLEService _ble;
    readonly IProfileService _profiles;
    /// <summary>
    /// Home page view model from the latest Start; it is unsubscribed before a new Start and in
    /// Dispose, so a replaced home page stops reacting to messages.
    /// </summary>
    HomeViewModel _homePage;

    public SessionTests()
    {
        NewHome();
        // Silences app console output for the test; Dispose restores the saved writer.
        Console.SetOut(TextWriter.Null);
        Forms.Init(new Android.App.Activity(), null);
        // Clears the current application and forces a collection with finalizers, so weakly held
        // subscribers left by an earlier test's app are gone before this one starts.
        Application.Current = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
        File.WriteAllText(Path.Combine(_homes[0], "module.json"), Module);
        SimulatedModule.Load(Path.Combine(_homes[0], "module.json"));
        _ble = DependencyService.Get<IBLEService>();
        _profiles = DependencyService.Get<IProfileService>();
        // Clears any offline profile held by the shared profile service before the test runs.
        _profiles.SetOfflineProfile(null);
    }

    public void Dispose()
    {
        // Disconnects while the simulated module is still loaded, then unloads it; the reverse
        // order would leave Disconnect talking to no module.
        Disconnect().Wait();
        SimulatedModule.Unload();
        _homePage?.UnsubscribeFromMessages();
        Console.SetOut(_oldOut);
        (AppResources.Culture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture) = _oldCultures;
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Phone.Root = _oldRoot;
        // Runs only after HOME and Phone.Root point back at their old values; each directory is
        // deleted recursively.
        _homes.ForEach(h => Directory.Delete(h, true));
    }

    /// <summary>A fresh HOME; with a former one, a copy of its files (the phone after a restart).</summary>
    void NewHome(string from = null)
    {
        // The GUID in "N" format gives a unique name of 32 hex digits without hyphens.
        var home = Path.Combine(Path.GetTempPath(), "session-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        // With no former HOME the loop runs over an empty array, so the new HOME starts empty;
        // otherwise every file in every subdirectory is copied under the same relative path.
        foreach (var file in from == null ? new string[0] : Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var to = Path.Combine(home, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        _homes.Add(home);
        // HOME and Phone.Root are both moved to the new directory, so the app's later file access
        // lands there.
        Environment.SetEnvironmentVariable("HOME", home);
        Phone.Root = home;
    }

    /// <summary>Once connected, the home page reads the engines' logs; a link dropped meanwhile holds the module.</summary>
    async Task Disconnect()
    {
        // Returns at once when nothing is connected, so Dispose works after a test that has
        // already disconnected.
        if (!_ble.IsModuleConnected)
            return;
        await Until(() => DependencyService.Get<IModuleService>().ConnectionDataReadComplete);
        await _ble.Disconnect(false, false);
    }

    /// <summary>The app once its licence check lets it through, on its home page.</summary>
    async Task<AppShell> Start()
    {
        // Before a new app replaces the old one, the previous home page is unsubscribed, so after
        // a restart only one home page handles messages.
        _homePage?.UnsubscribeFromMessages();
        (var shell, _homePage) = await PastTheLicenceCheck();
        return shell;
    }

    /// <summary>
    /// A new session of the known module from the home page, named when the home page asks (it asks
    /// only when the connection popup has already gone, so otherwise the name is set as a rename would).
    /// </summary>
    async Task<IProfileSession> Connect(string name)
    {
        // The subscription is made before the command runs, so the setup-complete message cannot
        // arrive unheard.
        var setUp = SetUp();
        _homePage.ConnectCommand.Execute("NewSession");
        await setUp;
        // Waits for the connection read and for the connection popup to close; only then can it be
        // told whether the naming popup is up.
        await Until(() => DependencyService.Get<IModuleService>().ConnectionDataReadComplete && !PopupNavigation.Instance.PopupStack.OfType<CommunicationPage>().Any());
        var naming = PopupNavigation.Instance.PopupStack.OfType<ModalEntryPage>().SingleOrDefault();
        if (naming == null)
            _profiles.CurrentSession.SetSessionName(name);
        else
        {
            // Types into the popup's only Entry and presses OK, as a user would.
            Tree(naming).OfType<Entry>().Single().Text = name;
            Press(naming, AppResources.OK);
        }
        return _profiles.CurrentSession;
    }

    /// <summary>
    /// Parses the session's ActiveSensors JSON array and picks the single entry with this PageId
    /// (Single throws on none or a duplicate), then converts its sensor list.
    /// </summary>
    static List<OptionalSensors> Stored(IProfileSession session, int page) =>
        JArray.Parse(session.ActiveSensors).Single(p => (int)p["PageId"] == page)["ActiveSensors"].ToObject<List<OptionalSensors>>();

    /// <summary>The live-data edit page of the carousel's current page (or a new one), and its view model.</summary>
    static async Task<(Page, LiveDataSelectionViewModel)> Edit(Shell shell, ICommand command)
    {
        command.Execute(null);
        // Until polls until the edit page is on top of the modal stack; its BindingContext is the
        // edit view model.
        await Until(() => shell.Navigation.ModalStack.LastOrDefault() is LiveDataSelectionPage);
        var page = shell.Navigation.ModalStack.Last();
        return (page, (LiveDataSelectionViewModel)page.BindingContext);
    }

    /// <summary>
    /// A tap on a checked option unchecks it: the test removes Battery this way.
    /// </summary>
    static void Check(LiveDataSelectionViewModel edit, OptionalSensors sensor) =>
        edit.CheckTapCommand.Execute(edit.Options.First(o => o.Sensor == sensor));

    /// <summary>As the phone closes the edit page: the page goes, then tells that it disappeared.</summary>
    static void Close(Page page)
    {
        ((LiveDataSelectionViewModel)page.BindingContext).DoneCommand.Execute(null);
        page.SendDisappearing();
    }

    /// <summary>The user drags a row of the edit page's list and drops it on the upper half of another (the Android head's drag listener).</summary>
    static void Drag(Page page, int from, int to)
    {
        var renderer = new DragDropListViewRenderer(Android.App.Application.Context);
        renderer.SetElement(Tree(page).OfType<DragDropListView>().Single());
        // Builds one row per index up to the larger of from and to, each holding a 100 by 50 cell
        // laid out at the origin, and adds every row to the renderer's list control so rows can be
        // found by position.
        var rows = Enumerable.Range(0, Math.Max(from, to) + 1).Select(_ => new ViewGroup(renderer.Context)).ToList();
        var cells = rows.Select(row => { var cell = new AView(renderer.Context); cell.Layout(0, 0, 100, 50); row.AddView(cell); renderer.Control.AddView(row); return cell; }).ToList();
        var item = ((LiveDataSelectionViewModel)page.BindingContext).Options[from];
        // The drop at y 10 falls in the upper half of the 50-high cell; in the first test dragging
        // index 2 onto 0 puts FuelPressure first.
        new DragListener(cells[to], null).OnDrag(cells[to], new DragEvent(DragAction.Drop, new DragState(rows[from], item), 10));
        renderer.Dispose();
    }

    /// <summary>
    /// The cast requires the carousel page at that index to be a primary page.
    /// </summary>
    static IEnumerable<OptionalSensors> Shown(LiveDataViewModel carousel, int page) => ((LiveDataPrimaryViewModel)carousel.Pages[page]).ActiveSensors;

    /// <summary>The module service's setup of a new link: done once the app has the pages.</summary>
    Task SetUp()
    {
        // Continuations run asynchronously, so the awaiting test does not resume inside
        // MessagingCenter's send.
        var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Other states are ignored; TrySetResult lets a repeated USERVARSCOMPLETE pass without
        // throwing.
        Action<IModuleService, EngineServiceStates> setUp = (sender, state) => { if (state == EngineServiceStates.USERVARSCOMPLETE) done.TrySetResult(true); };
        // Kept in _held so the weakly held subscriber survives until the message comes.
        _held.Add(setUp);
        MessagingCenter.Subscribe(setUp, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE, setUp);
        // Fails with a TimeoutException after 40 seconds instead of hanging the test.
        return done.Task.WaitAsync(TimeSpan.FromSeconds(40));
    }

    [Fact]
    public async Task ALiveDataPageIsEditedSavedWithTheSessionAndShownAfterARestart()
    {
        // The profile for the simulated module's address is added before the app starts, so
        // Connect uses a known module.
        _profiles.AddNewProfile(DependencyService.Get<IDataObjectFactory>().CreateBoatProfile(Address, "Sea Star", null, DateTime.UtcNow.Ticks));
        var shell = await Start();
        var session = await Connect("Trip");
        // In this shell, Items[2].Items[1].Items[0] is the page whose view model is the live-data
        // carousel.
        var carousel = (LiveDataViewModel)Open(shell.Items[2].Items[1].Items[0]).BindingContext;
        Assert.Equal(new[] { OptionalSensors.RPM, OptionalSensors.Battery, OptionalSensors.OilPressure, OptionalSensors.FuelPressure,
            OptionalSensors.PercentLoad, OptionalSensors.ThrottlePosition }, Shown(carousel, 0));

        // One sensor added (then no more: seven at most), one removed, one moved to the top.
        var (page, edit) = await Edit(shell, carousel.AddSensorDataCommand);
        // Six sensors plus MIL make seven, the limit; Depth is then refused, so the counter reads
        // 7/7 and Depth stays unchecked.
        Check(edit, OptionalSensors.MIL);
        Check(edit, OptionalSensors.Depth);
        Assert.Equal(("7/7", false), (edit.RemainingSelectionsText, edit.Options.Single(o => o.Sensor == OptionalSensors.Depth).Checked));
        // Unchecking Battery brings the count back to six.
        Check(edit, OptionalSensors.Battery);
        Drag(page, 2, 0);
        Close(page);
        var edited = new[] { OptionalSensors.FuelPressure, OptionalSensors.RPM, OptionalSensors.OilPressure, OptionalSensors.PercentLoad,
            OptionalSensors.ThrottlePosition, OptionalSensors.MIL };
        // Waits for the carousel to show the new order and for IsBusy to clear before storage is
        // read.
        await Until(() => Shown(carousel, 0).SequenceEqual(edited) && !carousel.IsBusy);
        Assert.Equal(edited, Stored(session, 0));

        // A new page, given a sensor, then deleted.
        (page, edit) = await Edit(shell, carousel.AddPageCommand);
        Check(edit, OptionalSensors.Depth);
        Close(page);
        // The carousel grows from three pages to four; the new page sits at index 2 and is stored
        // with PageId 2.
        await Until(() => carousel.Pages.Count == 4 && Shown(carousel, 2).SequenceEqual(new[] { OptionalSensors.Depth }) && !carousel.IsBusy);
        Assert.Equal(new[] { OptionalSensors.Depth }, Stored(session, 2));
        (page, edit) = await Edit(shell, carousel.AddSensorDataCommand);
        // Deleting asks first; Yes removes the page, leaving three carousel pages and stored ids 0
        // and 1.
        edit.DeleteCommand.Execute(null);
        Press(await Popup<ModalAlertPage>(), AppResources.Yes);
        await Until(() => carousel.Pages.Count == 3 && !carousel.IsBusy);
        Assert.Equal(new[] { 0, 1 }, JArray.Parse(session.ActiveSensors).Select(p => (int)p["PageId"]));
        // The rebuilt carousel stays beneath the busy layer; a message for a page it lacks leaves it idle.
        Assert.IsType<ActivityIndicator>(((StackLayout)((Grid)((ContentPage)Open(shell.Items[2].Items[1].Items[0])).Content).Children.Last()).Children.Single());
        MessagingCenter.Send(edit, "ENGINE_SENSOR_PAGE_REMOVED", 4);
        Assert.False(carousel.IsBusy);
        MessagingCenter.Send(edit, "ENGINE_SENSOR_PAGE_UPDATED", 4);
        Assert.False(carousel.IsBusy);

        // After a restart (the same files, a new app), the session's pages as they were left.
        await Disconnect();
        // A new HOME with the last one's files, then a fresh app, so the stored session is read
        // from disk again.
        NewHome(_homes.Last());
        _profiles.SetOfflineProfile(null);
        shell = await Start();
        var setUp = SetUp();
        // Resumes the stored session by its id, with SetUp subscribed first so the setup-complete
        // message is not missed.
        new DisplaySession(DependencyService.Get<IRepositoryHelper>().GetByKey<IProfileSession>(session.Id)).ResumeSessionCommand.Execute(null);
        await setUp;
        await Until(() => DependencyService.Get<IModuleService>().ConnectionDataReadComplete);
        carousel = (LiveDataViewModel)Open(shell.Items[2].Items[1].Items[0]).BindingContext;
        Assert.Equal(edited, Shown(carousel, 0));
        // Page 1 was never edited and keeps its two sensors.
        Assert.Equal(new[] { OptionalSensors.OilTemp, OptionalSensors.StbdCoolantTemperature }, Shown(carousel, 1));

        // A new page takes an id no stored page holds.
        _profiles.CurrentSession.SetActiveSensors("[{PageId:0},{PageId:1},{PageId:4}]");
        (page, _) = await Edit(shell, carousel.AddPageCommand);
        Close(page);
        // With ids 0, 1 and 4 stored, the new page gets 2 and is appended after 4 rather than
        // sorted into place.
        Assert.Equal(new[] { 0, 1, 4, 2 }, JArray.Parse(_profiles.CurrentSession.ActiveSensors).Select(p => (int)p["PageId"]));
        await Until(() => carousel.Pages.Count == 4 && !carousel.IsBusy);
    }

    /// <summary>
    /// Adds a profile for the address, then names the session that the profile service holds as
    /// current after the add.
    /// </summary>
    IBoatProfile NewProfile(string address, string name, string session)
    {
        var profile = DependencyService.Get<IDataObjectFactory>().CreateBoatProfile(address, name, null, DateTime.UtcNow.Ticks);
        _profiles.AddNewProfile(profile);
        _profiles.CurrentSession.SetSessionName(session);
        return profile;
    }

    static async Task<Page> Show(Shell shell, string route)
    {
        await shell.GoToAsync(route);
        // Opens the page of the current item, section and content, then calls ViewIsAppearing as
        // appearing on screen would.
        var page = Open(shell.CurrentItem.CurrentItem.CurrentItem);
        ((BasePageViewModel)page.BindingContext).ViewIsAppearing();
        return page;
    }

    static void Tap(Page page, object item)
    {
        var list = Tree(page).OfType<ListView>().Single();
        // Raises a tap on the item's row index in the page's single ListView; IndexOf gives -1 for
        // an item not in the list.
        list.NotifyRowTapped(((IEnumerable<object>)list.ItemsSource).ToList().IndexOf(item), null);
    }

    [Fact]
    public async Task SessionsAreBrowsedOpenedRenamedAndResumed()
    {
        NewProfile(Address, "Sea Star", "Morning");
        var shell = await Start();
        var evening = await Connect("Evening");
        // Waits until engine 1's runtime in the new session is above zero, so the hours have been
        // read before browsing.
        await Until(() => evening.GetEngineInfo(1).Runtime > 0);

        var browser = await Show(shell, "//SESSIONS");
        var sessions = ((SessionBrowserViewModel)browser.BindingContext).Sessions;
        Assert.Equal(new[] { "Evening", "Morning" }, sessions.Select(s => s.Name).OrderBy(n => n));
        // 125.5 is the engine hours from the module description, followed by the localized
        // abbreviation.
        Assert.Equal(("125.5 " + AppResources.HoursAbbreviation, true), (sessions.Single(s => s.Name == "Evening").Eng1Hours, sessions[0].ProfileExists));

        Tap(browser, sessions.Single(s => s.Name == "Evening"));
        var detail = (DisplaySession)shell.Navigation.NavigationStack.Last().BindingContext;
        detail.EditCommand.Execute(null);
        var naming = await Popup<ModalEntryPage>();
        Tree(naming).OfType<Entry>().Single().Text = "Sunset";
        Press(naming, AppResources.OK);
        // The rename shows both in the detail view model and in the stored session.
        Assert.Equal(("Sunset", "Sunset"), (detail.Name, DependencyService.Get<IRepositoryHelper>().GetByKey<IProfileSession>(evening.Id).SessionName));

        // The morning session again, on the module still connected.
        await shell.Navigation.PopAsync();
        ((BasePageViewModel)browser.BindingContext).ViewIsAppearing();
        Assert.Contains("Sunset", sessions.Select(s => s.Name));
        sessions.Single(s => s.Name == "Morning").ResumeSessionCommand.Execute(null);
        // Resuming another session asks first; after OK the app returns to //HOME with the link
        // still up.
        Press(await Popup<ModalAlertPage>(), AppResources.OK);
        await Until(() => _profiles.CurrentSession.SessionName == "Morning");
        Assert.Equal(("//HOME", true), (shell.CurrentState.Location.OriginalString, _ble.IsModuleConnected));
    }

    [Fact]
    public async Task ModulesAreListedRenamedAndForgotten()
    {
        var seaStar = NewProfile(Address, "Sea Star", "Morning");
        var shell = await Start();
        var session = await Connect("Evening");
        Assert.NotNull(seaStar.ModuleData);
        // Another boat's, from before.
        var factory = DependencyService.Get<IDataObjectFactory>();
        // A second boat saved straight through the factory, with its own session, so the browser
        // lists two modules.
        var old = factory.CreateBoatProfile("5A:00:00:00:00:99", "Old Boat", null, 1);
        old.Save();
        var lastYear = factory.CreateProfileSession(old.Id);
        lastYear.Save();
        lastYear.SetSessionName("Last year");

        var browser = await Show(shell, "//MODULES");
        var modules = ((ModuleBrowserViewModel)browser.BindingContext).Modules;
        Assert.Equal(new[] { "Old Boat", "Sea Star" }, modules.Select(m => m.ModuleName).OrderBy(n => n));
        Tap(browser, modules.Single(m => m.ModuleName == "Old Boat"));
        var naming = await Popup<ModalEntryPage>();
        Tree(naming).OfType<Entry>().Single().Text = "Blue Boat";
        Press(naming, AppResources.OK);
        // The rename is read back from the repository by the profile's id.
        Assert.Equal("Blue Boat", DependencyService.Get<IRepositoryHelper>().GetByKey<IBoatProfile>(old.Id).ModuleName);

        // Forgetting the connected module: disconnected, then gone with its sessions, engines and module data.
        ((ModuleBrowserViewModel)browser.BindingContext).ForgetCommand.Execute(modules.Single(m => m.ModuleName == "Sea Star"));
        Press(await Popup<ModalAlertPage>(), AppResources.OK);
        await Until(() => modules.Count == 1);
        var repository = DependencyService.Get<IRepositoryHelper>();
        Assert.Equal(("Blue Boat", false, null), (modules[0].ModuleName, _ble.IsModuleConnected, _profiles.CurrentProfile));
        Assert.Equal(new[] { "Last year" }, repository.GetAllFromRepository<IProfileSession>().Select(s => s.SessionName));
        // The forgotten profile, engine 1's info in its session, and its module data all read back
        // as null.
        Assert.Equal((null, null, null), (repository.GetByKey<IBoatProfile>(seaStar.Id), session.GetEngineInfo(1), seaStar.ModuleData));
        // The home page's last profile name now shows the remaining, renamed module.
        Assert.Equal(AppResources.Module + " Blue Boat", _homePage.LastProfileName);
    }
}
