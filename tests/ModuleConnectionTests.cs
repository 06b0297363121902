using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.StandIn;
using GenericDataAccess;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Profile;
using MobileDiagnosticApp;
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Core.Models.Enums;
using MobileDiagnosticApp.Core.Services;
using MobileDiagnosticApp.Core.Services.Helpers;
using MobileDiagnosticApp.Droid.BLE;
using MobileDiagnosticApp.Droid.Device;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using MobileDiagnosticApp.Views;
using MobileDiagnosticApp.Views.Popups;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static Pages;

// The app's Bluetooth service (over the Android head's BLEService_Android) on the simulated module
// of stubs/Android, from the scan to live data, then the same through the home page of the app
// behind its licence check. The Realm files (under HOME) go to a temp folder, and MessagingCenter
// and the services are shared: run alone.
[CollectionDefinition("Module", DisableParallelization = true)]
public class ModuleCollection
{
}

[Collection("Module")]
public class ModuleConnectionTests : IDisposable, IPageSetupCompleteResponder
{
    const string Module = @"{ ""name"": ""VVM_TEST01"", ""address"": ""5A:00:00:00:00:07"", ""replyDelayMs"": 5, ""streamPeriodMs"": 200,
      ""module"": { ""serialNumber"": ""SIM0000042"", ""softwareId"": ""VVM-APP-0001"", ""calibrationId"": ""VVM-CAL-0001"", ""radioModel"": ""SIM-RADIO-01"",
                  ""mainAppVersion"": ""1.4.0-12"", ""bootloaderVersion"": ""1.0.0-3"", ""radioVersion"": ""2.1.0-0"", ""hardwareVersion"": ""3.0.0-1"", ""pages"": [[1, 232]] },
      ""general"": { ""Fuel Onboard"": 150 },
      ""engines"": [ { ""position"": 1, ""serialNumber"": ""2B123456"", ""softwareId"": ""SW0123456"", ""calibrationId"": ""CAL12345"", ""hours"": 125.5,
                       ""values"": { ""RPM"": 2400, ""Voltage"": 13.8 } } ] }";

    readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string _oldRoot = Phone.Root;
    readonly TextWriter _oldOut = Console.Out;
    // The app sets its culture (ILocalize.SetLocale) for the whole process.
    readonly (CultureInfo, CultureInfo, CultureInfo) _oldCultures =
        (AppResources.Culture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture);
    readonly string _home = Path.Combine(Path.GetTempPath(), "module-" + Guid.NewGuid().ToString("N"));
    readonly string _file;
    readonly SimulatedModule _module;
    readonly IBLEService _ble;
    // MessagingCenter holds its subscribers weakly.
    readonly List<object> _held = new List<object>();
    HomeViewModel _homePage;

    public ModuleConnectionTests()
    {
        Directory.CreateDirectory(_home);
        Environment.SetEnvironmentVariable("HOME", _home);
        Phone.Root = _home;
        Console.SetOut(TextWriter.Null);
        Forms.Init(new Android.App.Activity(), null);
        // One app at a time, as on a phone: the view models of an earlier app stop listening.
        Application.Current = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
        _file = Path.Combine(_home, "module.json");
        File.WriteAllText(_file, Module);
        _module = SimulatedModule.Load(_file);
        _ble = DependencyService.Get<IBLEService>();

        // As the home page does once the channels are set.
        Action<IEngineService, EngineServiceStates> respond = (sender, state) =>
        {
            if (state == EngineServiceStates.CHANNELSETUPCOMPLETE)
                MessagingCenter.Send<IPageSetupCompleteResponder>(this, PageSetupCompleteResponder.Message);
        };
        _held.Add(respond);
        MessagingCenter.Subscribe(respond, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE, respond);
    }

    public void Dispose()
    {
        if (_ble.IsModuleConnected)
        {
            if (_homePage != null)
                Settle().Wait();
            _ble.Disconnect(false, false).Wait();
        }
        SimulatedModule.Unload();
        _homePage?.UnsubscribeFromMessages();
        _held.Clear();
        Console.SetOut(_oldOut);
        (AppResources.Culture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture) = _oldCultures;
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Phone.Root = _oldRoot;
        Directory.Delete(_home, true);
    }

    /// <summary>The next message of the kind that matches, within 40 s.</summary>
    Task<T> Next<TSender, T>(string message, Func<T, bool> match = null) where TSender : class
    {
        var next = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Action<TSender, T> callback = (sender, arg) =>
        {
            if (match == null || match(arg))
                next.TrySetResult(arg);
        };
        _held.Add(callback);
        MessagingCenter.Subscribe(callback, message, callback);
        return next.Task.WaitAsync(TimeSpan.FromSeconds(40));
    }

    Task<EngineServiceStates> SetUp() =>
        Next<IModuleService, EngineServiceStates>(EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE, s => s == EngineServiceStates.USERVARSCOMPLETE);

    /// <summary>
    /// The home page reads the engines' logs once the module is set up; a link that drops in the
    /// middle holds the module's command lock until the read times out (8 s).
    /// </summary>
    static async Task Settle()
    {
        var modules = DependencyService.Get<IModuleService>();
        for (var i = 0; i < 20 && !modules.ConnectionDataReadComplete; i++)
            await Task.Delay(100);
    }

    async Task<IDeviceInfo> Scan()
    {
        var found = Next<IBLEService, IDeviceInfo>(BLEConstants.BLE_DEVICE_DISCOVERED_RSSI);
        await _ble.StartScanning();
        var device = await found;
        _ble.StopScanning();
        return device;
    }

    /// <summary>As the scan page connects a module it has no profile for: a new boat profile, then the link.</summary>
    async Task<IProfileService> Connect()
    {
        var device = await Scan();
        var profiles = DependencyService.Get<IProfileService>();
        profiles.SetOfflineProfile("");
        profiles.AddNewProfile(DependencyService.Get<IDataObjectFactory>().CreateBoatProfile(device.Address, "Test boat", null, DateTime.UtcNow.Ticks));
        _ble.ConnectToDevice(device.Address);
        return profiles;
    }

    [Fact]
    public async Task ConnectingReadsTheModuleIdentityIntoTheProfile()
    {
        var verified = Next<IModuleService, string>(ModuleConstants.MODULE_VERIFY_ID_COMPLETE);
        var setUp = SetUp();
        var profiles = await Connect();
        Assert.Equal("True", await verified);
        await setUp;

        var module = profiles.CurrentProfile.ModuleData;
        Assert.Equal(("SIM0000042", "3.0.0-1", "1.4.0-12", "1.0.0-3"),
            (module.WirelessModuleSerialNumber, module.WirelessModuleHardwareVersion, module.MainAppVersion, module.BootloaderVersion));
        Assert.Equal(("VVM-APP-0001", "VVM-CAL-0001", "SIM-RADIO-01", "2.1.0-0"),
            (module.WirelessModuleSoftwareID, module.WirelessModuleCalibrationID, module.RadioModel, module.RadioVersion));
        Assert.Equal("5A:00:00:00:00:07", _ble.GetConnectedDeviceInfo().Address);
    }

    [Fact]
    public async Task TheEngineInfoIsReadIntoTheSession()
    {
        var setUp = SetUp();
        var hours = Next<IEngineService, EngineDataEventArgs>(BLEConstants.ENGINE_DATA_CHANGED, e => e.Channel == EngineChannelType.EngineRunTime);
        var profiles = await Connect();
        await setUp;
        await hours;

        var engine = profiles.CurrentSession.GetEngineInfo(1);
        Assert.Equal(("2B123456", "SW0123456", "CAL12345", 125.5), (engine.SerialNumber, engine.SoftwareId, engine.CalibrationId, engine.Runtime));
        // Engine 2 is not on the module: no serial number.
        Assert.Null(profiles.CurrentSession.GetEngineInfo(2).SerialNumber);

        // Read again once the engine's software changed: the new id comes in.
        File.WriteAllText(_file, Module.Replace("SW0123456", "SW0654321"));
        var read = Next<IEngineService, EngineServiceStates>(EngineConstants.ENGINE_SERVICE_STATE_CHANGED, s => s == EngineServiceStates.USERVARSCOMPLETE);
        await DependencyService.Get<IEngineService>().ReadAllUserVars();
        await read;
        Assert.Equal("SW0654321", engine.SoftwareId);
    }

    [Fact]
    public async Task LiveDataArrivesAsTheModuleFileGivesIt()
    {
        var setUp = SetUp();
        var active = Next<IEngineService, ActiveEngines>(BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED);
        var rpm = Next<IEngineService, EngineDataEventArgs>(BLEConstants.ENGINE_DATA_CHANGED, e => e.Channel == EngineChannelType.RPM);
        var voltage = Next<IEngineService, EngineDataEventArgs>(BLEConstants.ENGINE_DATA_CHANGED, e => e.Channel == EngineChannelType.Voltage);
        await Connect();
        await setUp;

        Assert.Equal((true, false, 1), ((await active).Engine1, (await active).Engine2, (await active).Count));
        Assert.Equal(2400, (await rpm).Data[0].RPM);
        Assert.Equal(13.8, (await voltage).Data[0].Voltage, 3);
        // An event for a characteristic no service registered is dropped.
        MessagingCenter.Send(_ble, BLEConstants.BLE_CHARACTERISTIC_CHANGED, new BLECharacteristicData { UUID = "unregistered", Data = new byte[] { 1 } });

        // The file changes while connected: the new value streams in.
        var changed = Next<IEngineService, EngineDataEventArgs>(BLEConstants.ENGINE_DATA_CHANGED, e => e.Channel == EngineChannelType.Voltage && Math.Abs(e.Data[0].Voltage - 12.6) < 0.001);
        File.WriteAllText(_file, Module.Replace("13.8", "12.6"));
        Assert.Equal(0, (await changed).Data[1].Voltage);
    }

    [Fact]
    public async Task AModuleThatGoesAwayAndADisconnectAreReported()
    {
        await Home();
        var setUp = SetUp();
        await Connect();
        await setUp;
        await Settle();

        // Out of range: the link is lost and Home asks for the module; it comes back, the link
        // with it, and the request goes.
        var lost = Next<IBLEService, string>(BLEConstants.MODULE_DISCONNECTED);
        var back = SetUp();
        _module.GoAway();
        Assert.Equal("DISCONNECTED", await lost);
        await Popup<ModalDisconnectedPage>();
        _module.ComeBack();
        await back;
        Assert.True(_ble.IsModuleConnected);
        await Until(() => !PopupNavigation.Instance.PopupStack.OfType<ModalDisconnectedPage>().Any());
        await Settle();

        var disconnected = Next<IBLEService, string>(BLEConstants.MODULE_DISCONNECTED);
        var state = Next<IBLEService, string>(BLEConstants.BLE_STATE_CHANGED, s => s == "DISCONNECTED");
        await _ble.Disconnect(false, true);
        Assert.Equal("DISCONNECTED", await disconnected);
        await state;
        Assert.False(_ble.IsModuleConnected);
        Assert.Null(_ble.GetConnectedDeviceInfo());
        await Task.Delay(500);
        Assert.DoesNotContain(PopupNavigation.Instance.PopupStack, p => p is ModalDisconnectedPage);
    }

    [Fact]
    public async Task TheAndroidServiceKeepsItsScanTimeoutWatchesTheDataAndLetsGoOnADisconnect()
    {
        // A scan set to 1 s times out after 1 s, not the 10 s it starts with.
        var android = (BLEService_Android)DependencyService.Get<IBLEDeviceService>();
        android.SetScanTimeout(1);
        var timedOut = Next<IBLEService, string>(BLEConstants.BLE_STATE_CHANGED, s => s == "TIMEOUT");
        await _ble.StartScanning();
        await timedOut.WaitAsync(TimeSpan.FromSeconds(4));
        android.SetScanTimeout(10);

        // The watchdog's first tick (5 s) finds the data streaming: no reconnect.
        int Ticks() => new CrashHelper_Android().GetSystemLog().Split("elapsed time").Length;
        var setUp = SetUp();
        await Connect();
        await setUp;
        var ticks = Ticks();
        await android.StartWatchdog();
        await Until(() => Ticks() > ticks);
        Assert.DoesNotContain("Try Reconnect", new CrashHelper_Android().GetSystemLog());

        // A disconnect stops the watchdog; a connect to the module out of range, given up, stays down
        // when the module comes back.
        await _ble.Disconnect(false, true);
        ticks = Ticks();
        var period = Task.Delay(5500);
        _module.GoAway();
        _ble.ConnectToDevice("5A:00:00:00:00:07");
        await _ble.Disconnect(false, true);
        _module.ComeBack();
        await period;
        Assert.Equal((ticks, false), (Ticks(), _ble.IsModuleConnected));
    }

    /// <summary>The app once its licence check lets it through: the shell, on its home page.</summary>
    async Task<(AppShell, HomeViewModel)> Home()
    {
        (var shell, _homePage) = await PastTheLicenceCheck();
        return (shell, _homePage);
    }

    [Fact]
    public async Task HomeConnectsANewModuleAfterItsNameAndShowsItsEngines()
    {
        // Two engines, each with its fuel flow, shown in US gallons.
        DependencyService.Get<IUserSettings>().UnitsOfMeasureSelection = UnitsOfMeasure.Imperial;
        File.WriteAllText(_file, Module.Replace("[[1, 232]]", "[[1, 232, 10]]").Replace(@"""Voltage"": 13.8 } }", @"""Voltage"": 13.8, ""Fuel Flow Total"": 12.5 } },
            { ""position"": 2, ""serialNumber"": ""2B654321"", ""softwareId"": ""SW0123456"", ""calibrationId"": ""CAL12345"", ""values"": { ""RPM"": 2380, ""Fuel Flow Total"": 7.5 } }"));
        SimulatedModule.Load(_file);
        var (shell, home) = await Home();
        var setUp = SetUp();
        home.ConnectCommand.Execute("NewProfile");
        await Until(() => shell.Navigation.ModalStack.LastOrDefault() is ScanningPage);
        var scan = (ScanForDeviceViewModel)shell.Navigation.ModalStack.Last().BindingContext;
        await scan.StartScan(); // as the page does when it appears
        await Until(() => scan.Devices.Any());
        // Hidden behind another page and shown again, the page is built again and lists the module.
        var page = (ScanningPage)shell.Navigation.ModalStack.Last();
        page.SendDisappearing();
        page.SendAppearing();
        await Until(() => page.Content != null && scan.Devices.Any());
        Assert.Equal("VVM_TEST01", scan.Devices[0].ProfileBoatName);

        scan.SelectedItem = scan.Devices[0];
        var naming = await Popup<ModalEntryPage>();
        Tree(naming).OfType<Entry>().Single().Text = "Sea Star";
        Press(naming, AppResources.OK);
        await setUp;
        var profiles = DependencyService.Get<IProfileService>();
        Assert.Equal(("Sea Star", "5A:00:00:00:00:07"), (profiles.CurrentProfile.ModuleName, profiles.CurrentProfile.ModuleId));
        Assert.Equal(profiles.CurrentProfile.Id, profiles.CurrentSession.ProfileId);

        // The session is named when Home asks (once the connection popup is gone); the scan page went
        // when the module was named, and popups never stand in the app's navigation.
        await Until(() => DependencyService.Get<IModuleService>().ConnectionDataReadComplete && !PopupNavigation.Instance.PopupStack.OfType<CommunicationPage>().Any());
        var session = PopupNavigation.Instance.PopupStack.OfType<ModalEntryPage>().SingleOrDefault();
        if (session != null)
        {
            Tree(session).OfType<Entry>().Single().Text = "Sea trial";
            Press(session, AppResources.OK);
        }
        Assert.Empty(shell.Navigation.ModalStack);

        // The module data tiles: both engines with their values, their fuel flow added up, and the
        // module named.
        var engines = OnlineViewModel.Instance;
        await Until(() => engines.Engine1.RPM == "2400" && engines.Engine2.RPM == "2380" && home.IsConnectedComplete);
        Assert.Equal((true, true, false), (engines.Engine1.IsActive, engines.Engine2.IsActive, engines.Engine3.IsActive));
        // 12.5 + 7.5 l/h, in the gallons per hour that each engine's fuel flow is shown in.
        await Until(() => engines.TotalFuelFlow == "5.3");
        Assert.Equal(AppResources.Module + " Sea Star", home.LastProfileName);

        // The CAN icon disconnects once the user confirms.
        await Settle();
        home.CanIconTapCommand.Execute(null);
        Press(await Popup<ModalAlertPage>(), AppResources.OK);
        await Until(() => home.IsDisconnected && profiles.CurrentSession == null);
    }

    [Fact]
    public async Task HomeStartsANewSessionAndContinuesTheLastOne()
    {
        var profiles = DependencyService.Get<IProfileService>();
        var profile = DependencyService.Get<IDataObjectFactory>().CreateBoatProfile("5A:00:00:00:00:07", "Sea Star", null, DateTime.UtcNow.Ticks);
        profiles.AddNewProfile(profile);
        var first = profiles.CurrentSession;
        var (_, home) = await Home();

        var setUp = SetUp();
        home.ConnectCommand.Execute("NewSession");
        await setUp;
        await Until(() => profiles.CurrentSession.Id != first.Id);
        Assert.Equal(profile.Id, profiles.CurrentSession.ProfileId);
        await Settle();
        await _ble.Disconnect(false, true);

        setUp = SetUp();
        new DisplaySession(first).ResumeSessionCommand.Execute(null);
        await setUp;
        Assert.Equal((first.Id, true), (profiles.CurrentSession.Id, _ble.IsModuleConnected));
    }
}
