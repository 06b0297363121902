using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.StandIn;
using GenericDataAccess;
using GenericDataAccess.Faults;
using MobileDiagnosticApp;
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Core.Models.Enums;
using MobileDiagnosticApp.Core.Services;
using MobileDiagnosticApp.Core.Services.Helpers;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using MobileDiagnosticApp.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using XF_Plugins_Charting;
using XF_Plugins_Charting.Models;
using Xunit;
using static Pages;

// Faults, the fault log and the run history of a simulated module (stubs/Android), from the home
// page of the app behind its licence check, signed in to the cloud replacement server that decodes
// the faults. Engine 1 is absent: engines 2 and 3 run, engine 4 is on the module but off.
[Collection("Module")]
public class FaultLogTests : IDisposable
{
    // FROM2 / FROM3: when (module clock, s) the live faults of engines 2 and 3-4 come; CHANGED: engine 2 was changed.
    const string Module = @"{ ""name"": ""VVM_FAULTS"", ""address"": ""5A:00:00:00:00:09"", ""replyDelayMs"": 5, ""streamPeriodMs"": 200,
      ""module"": { ""serialNumber"": ""SIM0000043"", ""softwareId"": ""VVM-APP-0001"", ""calibrationId"": ""VVM-CAL-0001"", ""radioModel"": ""SIM-RADIO-01"",
                  ""mainAppVersion"": ""1.4.0-12"", ""bootloaderVersion"": ""1.0.0-3"", ""radioVersion"": ""2.1.0-0"", ""hardwareVersion"": ""3.0.0-1"", ""pages"": [[1, 232]] },
      ""general"": { ""Fuel Onboard"": 150 },
      ""engines"": [
        { ""position"": 2, ""changed"": CHANGED, ""serialNumber"": ""2B123456"", ""softwareId"": ""8M0123456"", ""calibrationId"": ""CAL12345"", ""hours"": 125.5,
          ""values"": { ""RPM"": 2400 },
          ""faults"": [ { ""spn"": 100, ""fmi"": 1, ""actionId"": 22, ""longId"": 1001, ""shortId"": 100, ""failureTypeId"": 18, ""fromS"": FROM2 } ],
          ""faultLog"": [ { ""spn"": 100, ""fmi"": 1, ""actionId"": 22, ""longId"": 1001, ""shortId"": 100, ""failureTypeId"": 18, ""hours"": 100.5 },
                          { ""faultId"": 7, ""hours"": 101 } ],
          ""runtimeBands"": [ { ""low"": 0, ""high"": 1000, ""hours"": 40 }, { ""low"": 1000, ""high"": 3000, ""hours"": 70.5 }, { ""low"": 3000, ""high"": 6000, ""hours"": 15 } ] },
        { ""position"": 3, ""serialNumber"": ""2B654321"", ""softwareId"": ""8M0123456"", ""calibrationId"": ""CAL12345"", ""hours"": 118,
          ""values"": { ""RPM"": 2300 },
          ""faults"": [ { ""faultId"": 7, ""fromS"": FROM3 }, { ""spn"": 110, ""fmi"": 2, ""actionId"": 21, ""longId"": 1101, ""shortId"": 110, ""failureTypeId"": 16, ""fromS"": FROM3 },
                       { ""spn"": 168, ""fmi"": 4, ""actionId"": 23, ""longId"": 1681, ""shortId"": 168, ""failureTypeId"": 4, ""fromS"": FROM3 } ],
          ""faultLog"": [ { ""faultId"": 7, ""hours"": 90 } ],
          ""runtimeBands"": [ { ""low"": 0, ""high"": 2000, ""hours"": 12 } ] },
        { ""position"": 4, ""active"": false, ""softwareId"": ""8M0123456"", ""faults"": [ { ""faultId"": 7, ""fromS"": FROM3 }, { ""faultId"": 8, ""fromS"": FROM3 } ], ""faultLog"": [ { ""faultId"": 7, ""hours"": 1 } ] } ] }";

    static string Faulting(string from2 = "1e6", string from3 = "1e6", bool changed = false) =>
        Module.Replace("FROM2", from2).Replace("FROM3", from3).Replace("CHANGED", changed ? "true" : "false");

    readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string _oldRoot = Phone.Root;
    readonly TextWriter _oldOut = Console.Out;
    readonly (CultureInfo, CultureInfo, CultureInfo) _oldCultures =
        (AppResources.Culture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture);
    readonly string _home = Directory.CreateTempSubdirectory("faults-").FullName;
    readonly string _file;
    // What the phone shows: its notifications among them.
    readonly StringWriter _screen = new StringWriter();
    readonly IBLEService _ble;
    readonly IProfileService _profiles;
    HomeViewModel _homePage;

    public FaultLogTests()
    {
        Environment.SetEnvironmentVariable("HOME", _home);
        Environment.SetEnvironmentVariable("MDA_ACCOUNT", "technician@example.com");
        Phone.Root = _home;
        // Another test's app may have left its language on this thread.
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
        Console.SetOut(TextWriter.Synchronized(_screen));
        Forms.Init(new Android.App.Activity(), null);
        Application.Current = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
        CloudServer.Start();
        _file = Path.Combine(_home, "module.json");
        File.WriteAllText(_file, Faulting());
        SimulatedModule.Load(_file);
        _ble = DependencyService.Get<IBLEService>();
        _profiles = DependencyService.Get<IProfileService>();
    }

    public void Dispose()
    {
        if (_ble.IsModuleConnected)
        {
            Until(() => DependencyService.Get<IModuleService>().ConnectionDataReadComplete).Wait();
            _ble.Disconnect(false, false).Wait();
        }
        SimulatedModule.Unload();
        _homePage?.UnsubscribeFromMessages();
        DependencyService.Get<ICloudService>().LogOut().Wait();
        Console.SetOut(_oldOut);
        (AppResources.Culture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture) = _oldCultures;
        Environment.SetEnvironmentVariable("MDA_ACCOUNT", null);
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Phone.Root = _oldRoot;
        Directory.Delete(_home, true);
    }

    /// <summary>
    /// The app past its licence check, signed in (or not), on its home page, connected to the module for a
    /// new session of the boat it knows; returns once the module's logs are read.
    /// </summary>
    async Task<AppShell> Connected(bool enginesChanged = false, bool signedIn = true)
    {
        File.WriteAllText(_file, Faulting(changed: enginesChanged));
        DependencyService.Get<IUserSettings>().FaultNotificationSelection = OnOffToggle.On;
        if (signedIn)
            await DependencyService.Get<ICloudService>().LoginAsync();
        _profiles.AddNewProfile(DependencyService.Get<IDataObjectFactory>().CreateBoatProfile("5A:00:00:00:00:09", "Sea Star", null, DateTime.UtcNow.Ticks));
        (var shell, _homePage) = await PastTheLicenceCheck();
        var modules = DependencyService.Get<IModuleService>();
        _homePage.ConnectCommand.Execute("NewSession");
        // The new session is named once the first log is in.
        await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ModalEntryPage);
        var naming = PopupNavigation.Instance.PopupStack.Last();
        Tree(naming).OfType<Entry>().Single().Text = "Trial";
        Press(naming, AppResources.OK);
        await Until(() => modules.ConnectionDataReadComplete);
        return shell;
    }

    /// <summary>A tab of an engine's shell item (0 engine, 1 sensors, 2 faults, 3 logged faults, 4 run history), shown again.</summary>
    static Page Tab(AppShell shell, int engine, int tab)
    {
        var page = (Page)((IShellContentController)shell.Items[1 + engine].Items[tab].Items[0]).GetOrCreateContent();
        page.SendDisappearing();
        page.SendAppearing();
        return page;
    }

    static FaultsViewModel Faults(Page page) => (FaultsViewModel)page.BindingContext;

    static IEnumerable<string> Keys(Page page) => Faults(page).Faults.Select(f => f.FaultKey);

    [Fact]
    public async Task ActiveFaultsComeAndGoWithTheModuleNotifyThePhoneAndShowTheirDetail()
    {
        var shell = await Connected(signedIn: false);
        var engine2 = Tab(shell, 2, 2);
        File.WriteAllText(_file, Faulting("0"));
        await Until(() => Keys(engine2).SequenceEqual(new[] { "100-18" }));
        Assert.Contains($"notification #2 [{AppResources.NewFault}]: {AppResources.NewFault} - {string.Format(AppResources.NewFaultOnEngine, BaseViewModel.GetEngineNameById(2))}", _screen.ToString());

        // Signed out, its row offers to sign in; once signed in, the fault shown has the server's texts.
        Tree(engine2).OfType<ListView>().Single().SelectedItem = Faults(engine2).Faults[0];
        await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ModalAlertPage);
        Press(PopupNavigation.Instance.PopupStack.Last(), AppResources.LogInButton);
        await Until(() => Faults(engine2).Faults.SingleOrDefault()?.ShortDescription == "Low oil pressure");

        // The fault's detail page, from its row.
        Tree(engine2).OfType<ListView>().Single().SelectedItem = Faults(engine2).Faults[0];
        await Until(() => shell.CurrentPage is FaultDetailPage);
        Assert.Equal(new[] { "Universal fault", BaseViewModel.GetEngineNameById(2), "", "100-18", "Value below normal range",
                "Oil pressure fell below the minimum for the current engine speed.", "Stop the engine and check the oil level." },
            Tree(shell.CurrentPage).OfType<Label>().Where(l => l.Parent is StackLayout || Grid.GetColumn(l) == 2).Select(l => l.Text));

        // The module clears engine 2's fault, then raises it again with notifications off.
        File.WriteAllText(_file, Faulting());
        await Until(() => !Keys(engine2).Any());
        DependencyService.Get<IUserSettings>().FaultNotificationSelection = OnOffToggle.Off;
        var shown = _screen.ToString().Length;
        File.WriteAllText(_file, Faulting("0"));
        await Until(() => Keys(engine2).Any());
        await Task.Delay(500);
        Assert.DoesNotMatch(@"notification #\d+ (\[|not posted)", _screen.ToString().Substring(shown));
    }

    [Fact]
    public async Task TheLogsDownloadIntoTheSessionAreListedPerEngineAndSessionAndCleared()
    {
        var shell = await Connected(enginesChanged: true);
        var session = _profiles.CurrentSession;
        Assert.Equal(new[] { "7-Legacy", "100-18" }, Keys(Tab(shell, 2, 3)));
        Assert.Equal(new[] { "7-Legacy" }, Keys(Tab(shell, 3, 3)));
        Assert.Equal((101, 3, 1), (Faults(Tab(shell, 2, 3)).Faults[0].EngineRuntime, session.GetEngineInfo(2).GetRuntimeBands().Count, session.GetEngineInfo(3).GetRuntimeBands().Count));

        // The engines changed: the app offers to clear the log, the user looks at it first.
        await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is ModalActionSheetPage);
        Press(PopupNavigation.Instance.PopupStack.Last(), "View First");
        await Until(() => shell.CurrentPage is FaultsPage);
        var log = Faults(shell.CurrentPage);
        Assert.Equal(new[] { (2, "7-Legacy"), (2, "100-18"), (3, "7-Legacy") }, log.Faults.Select(f => (f.EngineId, f.FaultKey)));

        // A refresh of a session no longer stored (its module forgotten) still ends.
        var forgotten = new FaultsViewModel("forgotten");
        forgotten.RefreshCommand.Execute(null);
        await Until(() => !forgotten.IsRefreshing);

        log.ClearFaultLogCommand.Execute(null);
        await Until(() => !(shell.CurrentPage is FaultsPage));
        Assert.Empty(DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IStoredFault>().Where(f => f.SessionId == session.Id && f.RetrievedFromLog));
        // The module's log is empty too.
        await Until(() => _screen.ToString().Contains("ResetFaultLog = [Engine 1,2,3,4: Success]"));
        await DependencyService.Get<IModuleService>().DownloadLog(ModuleCommands.DownloadFaultLog, 2);
        Assert.Empty(Keys(Tab(shell, 2, 3)));
    }

    static IEnumerable<string> Bars(Element page)
    {
        var grids = Tree(Tree(page).OfType<BarChart>().Single()).OfType<Grid>().ToList();
        return grids[1].Children.Cast<Label>().Zip(grids[0].Children.Cast<StackLayout>(), (range, bar) => range.Text + " " + ((Label)bar.Children[0]).Text);
    }

    [Fact]
    public async Task RunHistoryChartsTheDownloadedBandsPerEngineAndSession()
    {
        var shell = await Connected();
        Assert.Equal(new[] { "0-1000 40.0", "1000-3000 70.5", "3000+ 15.0" }, Bars(Tab(shell, 2, 4)));
        Assert.Equal(new[] { "0+ 12.0" }, Bars(Tab(shell, 3, 4)));

        new DisplaySession(_profiles.CurrentSession).ViewRunHistCommand.Execute("3");
        await Until(() => shell.CurrentPage is RunHistPage);
        Assert.Equal(new[] { "0+ 12.0" }, Bars(shell.CurrentPage));

        // A chart of its own draws the points added to it, rescales when its small maximum moves,
        // and is no longer told of a point removed.
        var chart = new BarChart();
        var point = new DataPoint { Range = "0+", Value = 0.1 };
        chart.Data.Add(point);
        Assert.Equal(new[] { "0+ 0.1" }, Bars(chart));
        Assert.Empty(new BarChart().Data);
        point.Value = 0.9;
        Assert.Equal(200, Tree(chart).OfType<BoxView>().Single().HeightRequest, 3);
        chart.Data.Remove(point);
        point.Value = 0.5;

        // The logs asked for twice, the second time before the first pass ends: the log reader is
        // attached once, so each request reads the fault and band logs of engines 2 and 3 once at
        // most, 8 downloads. The end of the first pass detaches the reader, so when it comes first
        // the second pass stops before its last band log (7).
        var downloads = 0;
        MessagingCenter.Subscribe<IModuleService>(this, ModuleConstants.MODULE_DOWNLOAD_IN_PROGRESS, _ => System.Threading.Interlocked.Increment(ref downloads));
        for (var i = 0; i < 2; i++)
            MessagingCenter.Send(DependencyService.Get<IModuleService>(), EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE, EngineServiceStates.USERVARSCOMPLETE);
        await Until(() => downloads >= 7);
        await Task.Delay(1000);
        MessagingCenter.Unsubscribe<IModuleService>(this, ModuleConstants.MODULE_DOWNLOAD_IN_PROGRESS);
        Assert.InRange(downloads, 7, 8);
    }

    [Fact]
    public async Task QueuedFaultsAreDecodedInTurnOnceEachAndThoseOfAnEngineThatIsOffAreDropped()
    {
        await Connected();
        var faults = DependencyService.Get<IFaultService>();
        // Engine 3's three faults and engine 4's two come together, while the first is being decoded.
        File.WriteAllText(_file, Faulting(from3: "0"));
        await Until(() => faults.GetActiveFaultsByEngineId(3).Count == 3);
        Assert.Equal(new[] { ("7-Legacy", "Engine overheat"), ("110-16", "Engine overheat"), ("168-4", "Low battery voltage") },
            faults.GetActiveFaultsByEngineId(3).Select(f => (f.FaultKey, f.ShortText)));
        // The queue goes on past engine 4's faults, which are not listed.
        File.WriteAllText(_file, Faulting("0", "0"));
        await Until(() => faults.GetActiveFaultsByEngineId(2).Count == 1);
        Assert.Equal((3, 0), (faults.GetActiveFaultsByEngineId(3).Count, faults.GetActiveFaultsByEngineId(4).Count));

        // Engine 2's legacy fault 8, which the server does not know, is decoded again by a refresh; engine 3's
        // fault 9, which comes meanwhile, still alerts.
        var broker = DependencyService.Get<IBLEMessageBroker>();
        void Notify(params byte[] data) => MessagingCenter.Send(broker, broker.BuildMessageKey("Fault Service", BLEMessageTypes.CharacteristicChanged), new BLECharacteristicData { Data = data });
        Notify(0x22, 0x01, 0x08, 0x00);
        await Until(() => faults.GetActiveFaultsByEngineId(2).Count == 2);
        var shown = _screen.ToString().Length;
        var refreshed = faults.RefreshFaultData();
        Notify(0x42, 0x01, 0x09, 0x00);
        await refreshed;
        Assert.Contains("notification #3", _screen.ToString().Substring(shown));
        // Engine 3's fault 7, refreshed from its stored row, keeps the runtime it was logged at.
        Assert.Equal(90, faults.GetActiveFaultsByEngineId(3).Single(f => f.FaultKey == "7-Legacy").EngineRuntime);
    }

    [Fact]
    public async Task LogPagesAreJoinedInOrderAndAPageOutOfOrderOrTooLongIsRefused()
    {
        _profiles.AddNewProfile(DependencyService.Get<IDataObjectFactory>().CreateBoatProfile("5A:00:00:00:00:09", "Sea Star", null, DateTime.UtcNow.Ticks));
        string Page(params byte[] data) => ModuleDataHelper.ProcessCommand(new BLECharacteristicData { Data = data });
        // An RPM band log of engine 2 (flag 2): version, then index, low and high (x100 rpm), minutes.
        byte[] log = { 1, 0, 0, 0, 10, 88, 2, 0, 0, 1, 10, 30, 90, 0, 0, 0 };
        byte[] first = new byte[] { 0, 0x26, 2, 16, 0 }.Concat(log.Take(15)).ToArray();

        // 16 bytes: the first page is full and one byte follows.
        Assert.Equal(("more", "Engine 2\n"), (Page(first), Page(1, log[15])));
        Assert.Equal(new[] { (0, 0, 1000, 600), (1, 1000, 3000, 90) },
            _profiles.CurrentSession.GetEngineInfo(2).GetRuntimeBands().Select(b => (b.Index, b.RpmLow, b.RpmHigh, b.TimeInMinutes)));

        Assert.Equal(("more", "commanderror"), (Page(first), Page(2, log[15])));
        Assert.Equal(("more", "commanderror"), (Page(first), Page(1, log[15], 0)));
        // A log that fits one page must be as long as it says.
        Assert.Equal("commanderror", Page(new byte[] { 0, 0x26, 2, 9, 0 }.Concat(log.Take(8)).ToArray()));

        // Without the band's RPM data items the log is still read.
        var items = await DependencyService.Get<IDeviceDataService>().GetUniversalDataItems();
        var all = items.DataItems;
        items.DataItems = all.Where(i => i.UniversalId != 311 && i.UniversalId != 312).ToList();
        try
        {
            Assert.Equal(("more", "Engine 2\n"), (Page(first), Page(1, log[15])));
        }
        finally
        {
            items.DataItems = all;
        }
    }

    [Fact]
    public async Task BandsReadAgainReplaceTheSessionsBandsOfTheSameIndex()
    {
        await Connected();
        var engine = _profiles.CurrentSession.GetEngineInfo(2);
        // The module goes and comes back with more hours in its first band: the bands are read again.
        SimulatedModule.Current.GoAway();
        File.WriteAllText(_file, Faulting().Replace(@"""hours"": 40", @"""hours"": 41"));
        await Until(() => engine.GetRuntimeBands().Any(b => b.TimeInMinutes == 41 * 60));
        Assert.Equal(new[] { (0, 2460), (1, 4230), (2, 900) }, engine.GetRuntimeBands().OrderBy(b => b.Index).Select(b => (b.Index, b.TimeInMinutes)));
    }
}
