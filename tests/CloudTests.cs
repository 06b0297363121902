/*
 * Runs the app's cloud features against a local cloud server: sync of maintenance records, the
 * connection status, the fault texts the server decodes, the maintenance pages, and sign-in and
 * logout from the flyout. A module initializer sets the cloud address before any test runs, and
 * the first CloudServer.Start launches the server process, which serves the whole run.
 * NoModule.InitPhone sets up a headless phone with no module, and each CloudTests instance points
 * HOME at a temp folder and sets the signed-in account in MDA_ACCOUNT. AwaitedSync wraps the
 * project's sync so a test can wait for syncs the pages start on their own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using GenericDataAccess;
using GenericDataAccess.Maintenance;
using GenericDataAccess.Profile;
using MobileDiagnosticApp;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Models.Faults;
using MobileDiagnosticApp.Core.Models.Maintenance;
using MobileDiagnosticApp.Core.Services.Cloud;
using MobileDiagnosticApp.Core.Services.Sync;
using MobileDiagnosticApp.Globalization;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using MobileDiagnosticApp.Views;
using Newtonsoft.Json;
using RealmDAL;
using RealmDAL.Models.Maintenance;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static Pages;

// The cloud replacement server (stubs/CloudServer), started once for the run on a free port of
// 127.0.0.1. The cloud address is set before any test runs, so nothing in the run reaches the
// address the code names. A shell holds the server and stops it, and removes its data folder, once
// this process's end closes the shell's input, however the process ends.
static class CloudServer
{
    /// <summary>
    /// Both the address set at load and the server's --urls argument read this one value, so they
    /// always name the same port.
    /// </summary>
    static readonly int Port = FreePort();

    /// <summary>
    /// A module initializer runs when the test assembly loads, before any test or fixture code.
    /// </summary>
    [ModuleInitializer]
    internal static void PointTheAppAtIt()
    {
        Environment.SetEnvironmentVariable("MDA_CLOUD_URL", $"http://127.0.0.1:{Port}/api/v1/");
        // Loaded now, so that the first Forms.Init registers the sign-in stand-in.
        _ = typeof(Auth.AuthenticationService).Assembly;
    }

    /// <summary>
    /// Binding to port 0 makes the operating system pick a free port; stopping the listener
    /// releases it so the server can bind it.
    /// </summary>
    internal static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Lazy starts the server at most once, on the first Start; its default mode also keeps tests
    /// on other threads from starting a second one.
    /// </summary>
    static readonly Lazy<Process> Server = new Lazy<Process>(() =>
    {
        // The server's dll path comes from assembly metadata under the key "CloudServerDll";
        // Single throws if the key is missing or appears twice.
        var dll = typeof(CloudServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "CloudServerDll").Value;
        var data = Directory.CreateTempSubdirectory("cloud-").FullName;
        // The shell runs "$0" "$@" (dotnet, the dll and its arguments) in the background, then
        // blocks on read; when this process ends and its input pipe closes, read returns, kill
        // stops the server, wait lets it exit, and the data folder is removed.
        var server = Process.Start(new ProcessStartInfo("/bin/sh")
        {
            ArgumentList = { "-c", "\"$0\" \"$@\" & read _; kill $!; wait; rm -rf \"$CLOUD_DATA\"",
                Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", dll, "--urls", $"http://127.0.0.1:{Port}", $"--DataDir={data}" },
            Environment = { ["CLOUD_DATA"] = data },
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        });
        // The server is in use only after it prints its "Now listening on:" line, so the standard
        // output is read up to that line.
        string line;
        while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("Now listening on:"))
        {
        }
        // A null line means the output ended before the server was listening, so its error output
        // is put into the exception.
        if (line == null)
            throw new InvalidOperationException("The cloud server did not start: " + server.StandardError.ReadToEnd());
        // Both streams are drained in the background, without waiting, so the server never blocks
        // writing to a full pipe.
        server.StandardOutput.ReadToEndAsync();
        server.StandardError.ReadToEndAsync();
        return server;
    });

    /// <summary>
    /// Reading Value starts the server on the first call; later calls return at once.
    /// </summary>
    public static void Start() => _ = Server.Value;
}

// The phone's language, which the Android head gives the app.
public class EnglishLocalize : ILocalize
{
    /// <summary>
    /// Always reports en-US, and SetLocale leaves the process's culture as it is.
    /// </summary>
    public System.Globalization.CultureInfo GetCurrentCultureInfo() => new System.Globalization.CultureInfo("en-US");
    public Tuple<string, string> GetLanguageAndCulture() => Tuple.Create("en", "US");
    public void SetLocale(System.Globalization.CultureInfo ci) { }
}

// A phone with no module connected (the analytics read it on every cloud event).
public class NoModule : DispatchProxy
{
    // The headless phone, with the language and the Bluetooth service where no head gives them.
    public static void InitPhone()
    {
        // A new Activity and no saved state are enough for Forms to start without an Android head.
        Forms.Init(new Android.App.Activity(), null);
        // Both registrations happen only when nothing is registered yet, so calling InitPhone
        // again in later tests keeps an existing registration.
        if (DependencyService.Get<ILocalize>() == null)
            DependencyService.Register<ILocalize, EnglishLocalize>();
        if (DependencyService.Get<IBLEDeviceService>() == null)
            DependencyService.RegisterSingleton(DispatchProxy.Create<IBLEDeviceService, NoModule>());
    }

    /// <summary>
    /// Every call of the proxied interface returns the default of its return type: a zero-filled
    /// value, such as false for bool or 0 for int, for value types, and null for void and reference
    /// types.
    /// </summary>
    protected override object Invoke(MethodInfo method, object[] args) =>
        method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
}

// The project's SyncService, keeping the syncs that the pages start without waiting, so that a test
// waits for them before it reads the result or removes the Realm files.
public class AwaitedSync : ISyncService
{
    /// <summary>
    /// Syncs can be started from different threads, so every access to the list holds its lock.
    /// </summary>
    readonly List<Task> _started = new List<Task>();

    public Task SyncMaintenance(IList<string> engineSerialNumbers)
    {
        // The real SyncService does the work; this class only keeps the returned task.
        var sync = new SyncService().SyncMaintenance(engineSerialNumbers);
        lock (_started)
            _started.Add(sync);
        return sync;
    }

    public Task All()
    {
        // ToList takes a snapshot under the lock, so All waits only for the syncs started before
        // it was called.
        lock (_started)
            return Task.WhenAll(_started.ToList());
    }
}

// The local records live in the Realm files under HOME, pointed at a temp folder for each test.
[Collection("XamarinForms")]
public class CloudTests : IDisposable
{
    const string Technician = "technician@example.com";
    readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string _home = Directory.CreateTempSubdirectory("cloud-home-").FullName;
    readonly ICloudService _cloud;

    public CloudTests()
    {
        NoModule.InitPhone();
        Environment.SetEnvironmentVariable("HOME", _home);
        // The account the sign-in uses; the flyout test expects the greeting built from the part
        // before the @.
        Environment.SetEnvironmentVariable("MDA_ACCOUNT", Technician);
        // The server is running before the cloud service is resolved and used.
        CloudServer.Start();
        _cloud = DependencyService.Get<ICloudService>();
    }

    public void Dispose()
    {
        // The account is cleared and HOME restored before the folder, with its Realm files, is
        // deleted.
        Environment.SetEnvironmentVariable("MDA_ACCOUNT", null);
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Directory.Delete(_home, true);
    }

    /// <summary>
    /// The creation time is fixed; minutes sets how many minutes past the hour the entry was last
    /// changed, and that decides which side's copy a sync keeps.
    /// </summary>
    static MaintenanceEntry Entry(string id, string serial, string notes, int minutes) => new MaintenanceEntry
    {
        Id = id, EngineSerial = serial, Notes = notes, MaintenanceType = 1, Source = "MDA", Author = "10001",
        CreationDate = new DateTimeOffset(2025, 5, 1, 8, 0, 0, TimeSpan.Zero),
        LastModifiedDate = new DateTimeOffset(2025, 5, 1, 8, minutes, 0, TimeSpan.Zero)
    };

    [Fact]
    public async Task SyncKeepsTheNewestChangeOnBothSides()
    {
        // The server lives for the whole run and keeps what every test sent, so a unique serial
        // keeps this test's entries apart.
        var serial = "SYNC" + Guid.NewGuid().ToString("N");
        string Id(string name) => name + serial;
        // The server has: a newer "a", an older "b", and "c" that this device has never had.
        await _cloud.SyncMaintenance(new MaintenanceSyncRequest { MaintenanceEntries = { Entry(Id("a"), serial, "server a", 30), Entry(Id("b"), serial, "server b", 0), Entry(Id("c"), serial, "server c", 0) } });
        // This device has: an older "a" of its own session and engine, a newer "b", and "d" that the server has never had.
        new RealmMaintenanceRecord { Id = Id("a"), EngineSerial = serial, Notes = "local a", EngineId = 2, SessionId = "session-1", LastModifiedDate = new DateTimeOffset(2025, 5, 1, 8, 10, 0, TimeSpan.Zero) }.Save();
        // For "b" this device's copy, at 20 minutes past, is newer than the server's at 0; for "a"
        // the server's at 30 beats this device's at 10.
        new RealmMaintenanceRecord { Id = Id("b"), EngineSerial = serial, Notes = "local b", LastModifiedDate = new DateTimeOffset(2025, 5, 1, 8, 20, 0, TimeSpan.Zero) }.Save();
        new RealmMaintenanceRecord { Id = Id("d"), EngineSerial = serial, Notes = "local d", LastModifiedDate = new DateTimeOffset(2025, 5, 1, 8, 0, 0, TimeSpan.Zero) }.Save();

        // The sync is resolved from DependencyService, as the app resolves it.
        await DependencyService.Get<ISyncService>().SyncMaintenance(new List<string> { serial });

        var expected = new[] { ("a", "server a"), ("b", "local b"), ("c", "server c"), ("d", "local d") };
        var server = await _cloud.GetMaintenanceByEngineSerial(serial);
        // Ids are a letter followed by the serial, so the first character identifies each record.
        Assert.Equal(expected, server.Select(e => (e.Id.Substring(0, 1), e.Notes)).OrderBy(e => e.Item1));
        var local = new RealmRepositoryHelper().GetMaintenanceBySerial(serial);
        Assert.Equal(expected, local.Select(r => (r.Id.Substring(0, 1), r.Notes)).OrderBy(e => e.Item1));
        // The record taken from the server keeps this device's engine and session.
        var a = (RealmMaintenanceRecord)local.Single(r => r.Id == Id("a"));
        Assert.Equal((2, "session-1"), (a.EngineId, a.SessionId));
    }

    [Fact]
    public async Task ConnectionStatusTellsWhetherTheCloudAnswers()
    {
        var status = DependencyService.Get<IInternetConnectionStatus>();
        // The connection is checked against the cloud address set at load, where the server
        // answers.
        var online = await status.IsInternetConnected(true);
        Assert.Equal((true, InternetConnectionStatusEnum.MercuryServerOnline), (online.IsInternetConnectionOnline, online.ConnectionStatus));

        var address = CloudConstants.MercuryCloudUrl;
        try
        {
            // An address where the test expects no cloud to answer; finally restores the real one
            // so later tests still reach the server.
            CloudConstants.MercuryCloudUrl = "http://127.0.0.1:9/api/v1/";
            var offline = await status.IsInternetConnected(true);
            Assert.Equal((true, InternetConnectionStatusEnum.MercuryServerOffline), (offline.IsInternetConnectionOnline, offline.ConnectionStatus));
        }
        finally
        {
            CloudConstants.MercuryCloudUrl = address;
        }
    }

    // The app (MobileDiagnosticApp) behind its licence check, signed in: the shell is built as the app builds it
    // once the check lets it through.
    static async Task<App> ShellBehindTheLicenceCheck()
    {
        var app = new App();
        Application.Current = app;
        app.SendStart();
        for (var i = 0; i < 200 && !(app.MainPage is RegistrationPage); i++)
            await Task.Delay(50);
        Assert.IsType<RegistrationPage>(app.MainPage);
        // Signs in before the shell is built, and fails the test here if the sign-in does not
        // return (true, "success").
        Assert.Equal((true, "success"), await DependencyService.Get<ICloudService>().LoginAsync());
        app.MainPage = new AppShell();
        return app;
    }

    /// <summary>
    /// Only label texts are gathered, from the whole element tree of the page.
    /// </summary>
    static IEnumerable<string> Texts(Element page) => Tree(page).OfType<Label>().Select(l => l.Text);

    /// <summary>
    /// Polls up to 200 times at 50 ms, about 10 seconds; the final assertion fails the test if the
    /// condition never held.
    /// </summary>
    static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
            await Task.Delay(50);
        Assert.True(done());
    }

    static IProfileSession NewSession(string serial)
    {
        var profiles = DependencyService.Get<IProfileService>();
        // Clears the offline profile first, so the new profile becomes the current session.
        profiles.SetOfflineProfile(null);
        profiles.AddNewProfile(DependencyService.Get<IDataObjectFactory>().CreateBoatProfile("AA:BB:CC", "Sea Breeze", "user", 1));
        var session = profiles.CurrentSession;
        session.SetEnginesSeen(true, false, false, false);
        session.GetEngineInfo(1).SetSerialNumber(serial, false);
        return session;
    }

    [Fact]
    public async Task FaultDetailPageShowsTheTextsTheServerDecoded()
    {
        await ShellBehindTheLicenceCheck();
        var session = NewSession("2B123456");
        var factory = DependencyService.Get<IDataObjectFactory>();
        // Each fault's four ids are its failure type, action, short and long ids, in that order;
        // 110 uses ids the server can decode, 555 uses ids it cannot.
        foreach (var (id, ids) in new[] { (110, new[] { 16, 21, 110, 1101 }), (555, new[] { 1, 1, 1, 1 }) })
        {
            var json = JsonConvert.SerializeObject(new UniversalFault { FaultType = FaultType.Universal, Position = Engine.Engine1, FaultId = id, FailureTypeId = (byte)ids[0], ActionId = (ushort)ids[1], ShortId = (ushort)ids[2], LongId = (ushort)ids[3] });
            // The stored fault's key is the fault id and failure type, for example "110-16" for
            // the first.
            factory.CreateStoredFault(json, session.Id, id + "-" + ids[0], id, true, "", ids[0], ids[1], ids[2], ids[3], 1, "", "", "", "", "", 0, false, DateTimeOffset.UtcNow, 100, 1).Save();
        }
        var faults = new FaultsViewModel(session.Id);
        // The refresh runs in the background, so the test waits for IsRefreshing to go false
        // before reading Faults.
        faults.RefreshCommand.Execute(null);
        await Until(() => !faults.IsRefreshing);

        var known = Texts(new FaultDetailPage(faults.Faults.Single(f => f.FaultId == 110))).ToList();
        Assert.Contains("Value above normal range", known);
        Assert.Contains("Coolant temperature rose above the warning limit.", known);
        Assert.Contains("Reduce engine speed and check the cooling water intake and impeller.", known);
        // For the undecodable fault the page shows the fallback texts with the error code the test
        // expects.
        var unknown = Texts(new FaultDetailPage(faults.Faults.Single(f => f.FaultId == 555))).ToList();
        Assert.Contains(AppResources.FaultCheckWithTechnicianForMoreInfo, unknown);
        Assert.Contains(AppResources.FaultNoDetailedInfoFound + " " + AppResources.Error + ": 2000", unknown);
    }

    [Fact]
    public async Task MaintenanceRecordsOfASessionAreListedAddedEditedAndSynced()
    {
        const string serial = "2B654321";
        var shell = (AppShell)(await ShellBehindTheLicenceCheck()).MainPage;
        var session = NewSession(serial);
        // The server entry has a null id, and the local record is saved only on this device; the
        // list should show both.
        await _cloud.SyncMaintenance(new MaintenanceSyncRequest { MaintenanceEntries = { Entry(null, serial, "from the server", 0) } });
        new RealmMaintenanceRecord { EngineSerial = serial, Notes = "kept here", CreationDate = DateTimeOffset.UtcNow }.Save();
        var syncs = new AwaitedSync();
        // Registered as a singleton, so the syncs the pages start are kept and can be awaited;
        // finally restores the project's SyncService.
        DependencyService.RegisterSingleton<ISyncService>(syncs);
        try
        {
            // Maintenance -> a session -> its history: the server's records and this device's.
            var browser = new SessionBrowserViewModel(false, true);
            // Selecting the session opens its maintenance page, whose history command then opens
            // the record list.
            browser.MaintenanceSelectionOverride(browser.Sessions.Single(s => s.Source?.Id == session.Id));
            ((MaintenanceViewModel)shell.CurrentPage.BindingContext).ViewHistoryCommand.Execute(null);
            var list = (MaintenanceChooseRecordViewModel)shell.CurrentPage.BindingContext;
            await Until(() => list.MaintenanceRecords?.Count == 2);
            // Offline (no one to sign in), a return lists this device's records all the same.
            Environment.SetEnvironmentVariable("MDA_ACCOUNT", null);
            // Each load assigns a new collection, so keeping the current one lets the wait tell a
            // reload by reference.
            var online = list.MaintenanceRecords;
            list.ViewIsAppearing();
            // Also waits for IsBusy to clear, so the offline load has finished before the account
            // is set again.
            await Until(() => list.MaintenanceRecords != online && list.MaintenanceRecords.Count == 2 && !list.IsBusy);
            Environment.SetEnvironmentVariable("MDA_ACCOUNT", Technician);
            // Each return to the list loads it again.
            async Task BackToTheList(ICommand command)
            {
                var shown = list.MaintenanceRecords;
                command.Execute(null);
                await Until(() => list.MaintenanceRecords != shown);
            }

            // One record of each type, added from the list; each save verifies the serial and syncs.
            var types = Enum.GetValues(typeof(MaintenanceType)).Length;
            for (var type = 0; type < types; type++)
            {
                list.AddNewCommand.Execute(null);
                var detail = (MaintenanceDetailViewModel)shell.CurrentPage.BindingContext;
                detail.SelectedMaintenanceTypeIndex = type;
                detail.Notes = "type " + type;
                await BackToTheList(detail.SaveEditCommand);
            }
            // Cancel leaves without saving.
            list.AddNewCommand.Execute(null);
            await BackToTheList(((MaintenanceDetailViewModel)shell.CurrentPage.BindingContext).DeleteCommand);
            var added = list.MaintenanceRecords.Where(r => r.Notes.StartsWith("type ")).ToList();
            // Each type index appears exactly once among the added records, so the cancelled
            // record added none.
            Assert.Equal(Enumerable.Range(0, types), added.Select(r => r.MaintenanceType).OrderBy(t => t));
            Assert.All(added, r => Assert.True(r.SerialNumberVerified));

            // Edit: open, Edit, change, Save.
            list.ItemSelectedCommand.Execute(added.Single(r => r.MaintenanceType == 0));
            var edit = (MaintenanceDetailViewModel)shell.CurrentPage.BindingContext;
            edit.SaveEditCommand.Execute(null);
            edit.Notes = "edited";
            await BackToTheList(edit.SaveEditCommand);

            // The syncs leave the server holding every record of the serial, the edit included.
            await syncs.All();
            // The type 0 record now reads "edited", so the server holds the server's and this
            // device's records, the edit, and types 1 onwards.
            var expected = new[] { "edited", "from the server", "kept here" }.Concat(Enumerable.Range(1, types - 1).Select(t => "type " + t));
            Assert.Equal(expected.OrderBy(n => n), (await _cloud.GetMaintenanceByEngineSerial(serial)).Select(e => e.Notes).OrderBy(n => n));

            // The serial-number row: a record with no session, its serial typed in the serial popup.
            browser.MaintenanceSelectionOverride(browser.Sessions[0]);
            // Waits for a list view model other than the session's, since the row opens a new
            // list.
            await Until(() => shell.CurrentPage.BindingContext is MaintenanceChooseRecordViewModel bySerial && bySerial != list);
            ((MaintenanceChooseRecordViewModel)shell.CurrentPage.BindingContext).AddNewCommand.Execute(null);
            var record = (MaintenanceDetailViewModel)shell.CurrentPage.BindingContext;
            record.Notes = "by serial";
            record.SaveEditCommand.Execute(null);
            await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ModalEntryPage);
            var popup = PopupNavigation.Instance.PopupStack.Last();
            Tree(popup).OfType<Entry>().Single().Text = "1C000111";
            Press(popup, AppResources.OK);
            await Until(() => !(shell.CurrentPage.BindingContext is MaintenanceDetailViewModel));
            await syncs.All();
            var saved = (RealmMaintenanceRecord)new RealmRepositoryHelper().GetMaintenanceBySerial("1C000111").Single();
            // The record typed in by serial has no session and its serial is not verified.
            Assert.Equal(("by serial", null, false), (saved.Notes, saved.SessionId, saved.SerialNumberVerified));
            Assert.Equal("by serial", (await _cloud.GetMaintenanceByEngineSerial("1C000111")).Single().Notes);
        }
        finally
        {
            // Restores the project's SyncService for the tests that follow, whether or not this
            // test passed.
            DependencyService.Register<ISyncService, SyncService>();
        }
    }

    // The flyout header as the Shell renderer builds it, under the shell's binding context.
    static IEnumerable<string> Header(Page shell)
    {
        // The template yields a new header view, which is given the shell's binding context before
        // its labels are read.
        var header = (View)((Shell)shell).FlyoutHeaderTemplate.CreateContent();
        header.BindingContext = shell.BindingContext;
        // Only visible labels are kept, so the result is the greeting and the account.
        return Tree(header).OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text);
    }

    [Fact]
    public async Task FlyoutShowsTheUserAndLogoutLeadsToTheWelcomePageWhoseSignInUnlocks()
    {
        var app = await ShellBehindTheLicenceCheck();
        // The greeting is formatted with "technician", the account name before the @.
        var user = new[] { string.Format(AppResources.UserGreeting, "technician"), Technician };
        Assert.Equal(user, Header(app.MainPage));

        ((MainShellViewModel)app.MainPage.BindingContext).LogoutCommand.Execute(null);
        await Until(() => app.MainPage is WelcomePage);
        // Logging out ends on the welcome page and leaves the cloud service signed out.
        Assert.False(_cloud.IsUserAuthenticated);

        ((WelcomePageViewModel)app.MainPage.BindingContext).LogInCommand.Execute(null);
        // Signing in from the welcome page builds a shell again, and its header shows the same
        // user.
        await Until(() => app.MainPage is AppShell);
        Assert.Equal(user, Header(app.MainPage));
    }
}
