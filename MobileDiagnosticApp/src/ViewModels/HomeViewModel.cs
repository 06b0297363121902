/*
 * Drives the home screen of a Bluetooth module diagnostic app: it tracks the module link state,
 * shows the most recent profile and session, and starts new or resumed connections. Bluetooth,
 * engine, module, fault and UI messages arrive through MessagingCenter subscriptions made in the
 * constructor and must be dropped through UnsubscribeFromMessages. Setting CurrentState keeps
 * three mutually exclusive view flags in step and copies the state into
 * BaseViewModel.ConnectionStatus. When the module reports its user variables, fault logs and then
 * segment logs are downloaded engine by engine, chained through the
 * ModuleDataHelper.OnLogCompleted event. After the last log, a prompt to clear the fault log may
 * appear if engines have changed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GenericDataAccess;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Faults;
using GenericDataAccess.Profile;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Xamarin.Forms;

using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.Views;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Models.Enums;
using MobileDiagnosticApp.Core.Services;
using MobileDiagnosticApp.Core.Services.Helpers;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Contracts;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using MobileDiagnosticApp.Core.Models.Phone;
using MobileDiagnosticApp.Core.Models.Faults;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Views.Popups;
using MobileDiagnosticApp.Core.AppCenter;

namespace MobileDiagnosticApp.ViewModels
{
    public class HomeViewModel : BasePageViewModel, IPageSetupCompleteResponder
    {
        private ConnectionStatus _currentState;
        private bool _isDisconnected;
        private bool _isConnectedNoEngine;
        private bool _isConnectedComplete;
        private string _lastProfileName;
        private string _lastSessionName;
        private IBLEService _ble;
        private bool _connectionViewIsLoading;
        /// <summary>
        /// Set by the ENGINES_CHANGED message and read only when the log chain finishes, to decide
        /// whether to offer clearing the fault log.
        /// </summary>
        private bool _enginesHaveChanged;
        /// <summary>
        /// Set when a module is forgotten, so the next ViewIsAppearing re-raises the profile and
        /// session bindings.
        /// </summary>
        private bool _modulesHaveChanged;
        private bool _retrievedFaultLogs;

        #region Properties
        /// <summary>
        /// The booleans are updated before the field is stored, so bindings that read
        /// IsDisconnected and the other flags already see the new state.
        /// </summary>
        private ConnectionStatus CurrentState
        {
            get => _currentState;
            set
            {
                SetBoolsFromState(value);
                _currentState = value;
                BaseViewModel.ConnectionStatus = value;
            }
        }
        public bool IsDisconnected
        {
            get => _isDisconnected;
            set
            {
                _isDisconnected = value;
                OnPropertyChanged(nameof(IsDisconnected));
                // HasProfiles is re-announced here so any binding that depends on it re-queries
                // the repository whenever the disconnected state flips.
                OnPropertyChanged(nameof(HasProfiles));
            }
        }
        public bool IsConnectedNoEngine
        {
            get => _isConnectedNoEngine;
            set
            {
                _isConnectedNoEngine = value;
                OnPropertyChanged(nameof(IsConnectedNoEngine));
            }
        }
        public bool IsConnectedComplete
        {
            get => _isConnectedComplete;
            set
            {
                _isConnectedComplete = value;
                OnPropertyChanged(nameof(IsConnectedComplete));
            }
        }

        public string LastProfileName
        {
            get => _lastProfileName;
            set
            {
                _lastProfileName = value;
                OnPropertyChanged(nameof(LastProfileName));
            }
        }
        public string LastSessionName
        {
            get => _lastSessionName;
            set
            {
                _lastSessionName = value;
                OnPropertyChanged(nameof(LastSessionName));
            }
        }

        /// <summary>
        /// Not cached: each read loads every stored profile from the repository, so the value
        /// follows forgets and new scans once a change notification is raised.
        /// </summary>
        public bool HasProfiles => DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IBoatProfile>().Any();

        public OnlineViewModel EngineData { get; set; }

        #endregion
        /// <summary>
        /// The state is set to Disconnected first so the view flags are valid before any message
        /// can arrive; the last profile is shown before subscribing.
        /// </summary>
        public HomeViewModel() : base()
        {
            Title = AppResources.Home.ToUpper();
            CurrentState = ConnectionStatus.Disconnected;
            _ble = DependencyService.Get<IBLEService>();
            EngineData = OnlineViewModel.Instance;
            UpdatePreviousConnection();
            SubscribeToMessages();
        }

        /// <summary>
        /// Shows the profile with the latest LastConnection and that profile's own latest session.
        /// With profiles A (module M1, yesterday) and B (module M2, last week), forgetting M1 shows
        /// B. If no profile is left, it returns early and the names already shown are kept.
        /// </summary>
        private void UpdatePreviousConnection(string forgottenModuleName = "")
        {
            IBoatProfile profile = null;

            // A non-empty forgottenModuleName is the name of a module being forgotten. Profiles for that module
            // are skipped, so the most recent remaining profile is shown instead. The empty
            // default means all profiles are considered.
            if (forgottenModuleName != "")
            {
                _modulesHaveChanged = true;
                profile = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IBoatProfile>().Where(b => b.ModuleName != forgottenModuleName).OrderByDescending(b => b.LastConnection).FirstOrDefault();
            }
            else
            {
                profile = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IBoatProfile>().OrderByDescending(b => b.LastConnection).FirstOrDefault();

            }
            if (profile == null)
                return;

            // If the profile has no sessions, session is null and the format argument is null,
            // which string.Format inserts as an empty string.
            var session = DependencyService.Get<IRepositoryHelper>().GetSessionsForProfile(profile?.Id)?.OrderByDescending(s => s.LastConnection).FirstOrDefault();

            LastProfileName = AppResources.Module + " " + profile?.ModuleName;
            LastSessionName = string.Format(AppResources.PreviousSession, session?.SessionName);
        }

        /// <summary>
        /// Each subscription here has a matching Unsubscribe in UnsubscribeFromMessages with the
        /// same type arguments and message key; a mismatch would leave a handler attached to this
        /// instance.
        /// </summary>
        private void SubscribeToMessages()
        {
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, (sender, arg) =>
            {
                OnBleStateChanged(arg);
            });

            // MessagingCenter matches on the sender type, so the same setup message is subscribed
            // once for IEngineService and once for IModuleService; both lead to
            // ModuleConnectedExecute.
            MessagingCenter.Subscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE, async (sender, arg) =>
            {
                await ModuleConnectedExecute(arg);
            });
            MessagingCenter.Subscribe<IModuleService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE, async (sender, arg) =>
            {
                await ModuleConnectedExecute(arg);
            });
            // A session chosen elsewhere arrives with its session id, which becomes
            // resumeSessionId in OnConnectExecuted.
            MessagingCenter.Subscribe<DisplaySession, string>(this, DisplaySession.Messages.ResumeSession, async (sender, arg) =>
            {
                await OnConnectExecuted("ContinueSession", arg);
            });

            MessagingCenter.Subscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT, (sender, arg) => { SendFaultAlert(arg); });
            MessagingCenter.Subscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED, CheckActiveEngines);
            MessagingCenter.Subscribe<IEngineService>(this, EngineConstants.ENGINES_CHANGED, (sender) => { _enginesHaveChanged = true; });
            // The payload is the module name, so the home card skips that module's profiles.
            MessagingCenter.Subscribe<ModuleBrowserViewModel, string>(this, "FORGET_MODULE", (sender, arg) => { UpdatePreviousConnection(arg); });
        }

        /// <summary>
        /// Zero active engines means the link is up but no engine reports; any positive count
        /// counts as a complete connection.
        /// </summary>
        void CheckActiveEngines(IEngineService sender, ActiveEngines engines)
        {
            if (engines.Count == 0)
            {
                CurrentState = ConnectionStatus.ConnectedNoEngine;
            }
            else if (engines.Count > 0)
            {
                CurrentState = ConnectionStatus.ConnectedComplete;
            }
        }

        public override void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);

            MessagingCenter.Unsubscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE);
            MessagingCenter.Unsubscribe<IModuleService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE);
            MessagingCenter.Unsubscribe<DisplaySession, string>(this, DisplaySession.Messages.ResumeSession);
            MessagingCenter.Unsubscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT);
            MessagingCenter.Unsubscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED);
            MessagingCenter.Unsubscribe<IEngineService>(this, EngineConstants.ENGINES_CHANGED);
            MessagingCenter.Unsubscribe<ModuleBrowserViewModel, string>(this, "FORGET_MODULE");
            // EngineData's own handlers are dropped here as well, then the base class handlers.
            EngineData.UnsubscribeFromMessages();
            BaseUnsubscribe();
        }

        #region Command Handlers

        /// <summary>
        /// The getter builds a new Command on every read. The parameter is "NewProfile" or
        /// "NewSession"; "ContinueSession" only comes through the ResumeSession message with a
        /// session id.
        /// </summary>
        public Command<string> ConnectCommand => new Command<string>(async (arg) => await OnConnectExecuted(arg));

        /// <summary>
        /// The tap lock keeps a second tap from starting a parallel connect while this one awaits;
        /// if the lock is not acquired, the call does nothing.
        /// </summary>
        private async Task OnConnectExecuted(string arg, string resumeSessionId = null)
        {
            if (this.AcquireTapLock())
            {

                // On Android the Location permission is checked, and requested if needed, before
                // any scan is started. If it is still denied, an alert offers the app settings and
                // the method returns after releasing the lock.
                if (Device.RuntimePlatform == Device.Android)
                {
                    var permissionState = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                    if (permissionState != PermissionStatus.Granted)
                    {
                        // RequestPermissionsAsync returns a status per permission, so the Location
                        // entry is read from the result.
                        permissionState = (await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location))[Permission.Location];

                        if (permissionState != PermissionStatus.Granted)
                        {
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Location, AppResources.PermissionDenied, AppResources.Settings, () => { CrossPermissions.Current.OpenAppSettings(); }, AppResources.OK, null));
                            SystemLog.Instance.Info("PERMISSION DENIED! User has denied Location permission. EngineMainNoConnectionViewModel.OnConnectExecuted");
                            this.ReleaseTapLock();
                            return;
                        }
                    }
                }

                if (_ble.IsBluetoothEnabled)
                {
                    var db = DependencyService.Get<IRepositoryHelper>();
                    var profileService = DependencyService.Get<IProfileService>();
                    var result = false;

                    if (arg == "NewProfile")
                    {
                        // The scan page handles its own connecting, so result is set to true and
                        // the "cannot connect" popup is not shown afterwards.
                        ScanningPage scanningPage = await Task.Run(() => { return new ScanningPage(); });
                        await Shell.Current.Navigation.PushModalAsync(scanningPage);
                        result = true;
                        MetricsManager.TrackEvent(eEventCategory.Module, "Scan Available Devices");
                    }
                    else if (arg == "NewSession")
                    {
                        // Uses the profile with the latest LastConnection. If there is none,
                        // result stays false and the "module not found" popup appears.
                        var profile = db.GetAllFromRepository<IBoatProfile>().OrderByDescending(b => b.LastConnection).FirstOrDefault();
                        // Started before the link, as on the scan page, so the module's data goes into it.
                        if (profile != null)
                        {
                            profileService.StartNewSession(profile.ModuleId);
                            result = await TryConnectToModule(profile.ModuleId);
                        }
                    }
                    else if (arg == "ContinueSession")
                    {
                        IProfileSession session;
                        IBoatProfile profile;
                        if (resumeSessionId != null)
                        {
                            session = db.GetByKey<IProfileSession>(resumeSessionId);
                            profile = db.GetByKey<IBoatProfile>(session.ProfileId);
                        }
                        else
                        {
                            throw new ArgumentException("Must have session id to resume.");
                        }

                        var popupComplete = true;
                        var disconnectCanceled = false;
                        // Connected to a different module: the user must confirm a disconnect
                        // first. The button callbacks set the captured popupComplete and
                        // disconnectCanceled locals, which the wait loop below reads.
                        if (_ble.IsModuleConnected && _ble.GetConnectedDeviceInfo().Address != profile.ModuleId)
                        {
                            popupComplete = false;
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                                AppResources.Disconnect,
                                string.Format(AppResources.DisconnectFromModuleDialog, DependencyService.Get<IProfileService>().CurrentProfile.ModuleName),
                                AppResources.OK, async () => { await _ble.Disconnect(true, true); popupComplete = true; },
                                AppResources.Cancel, () => { disconnectCanceled = true; popupComplete = true; }
                                )
                            );
                        }
                        else if (_ble.IsModuleConnected)
                        {
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.ContinuePreviousSession, "Switching session to " + session.SessionName, AppResources.OK, null, false));
                            result = true;
                        }
                        // Polls every 100 ms until one of the disconnect popup's buttons has run;
                        // for the other branches popupComplete is already true and the loop is
                        // skipped.
                        while (!popupComplete)
                        {
                            await Task.Delay(100);
                        }

                        if (disconnectCanceled)
                        {
                            this.ReleaseTapLock();
                            return;
                        }
                        // The session is resumed before connecting, as in NewSession, so data from
                        // the module goes into it. The connect runs only if no module is linked,
                        // for example after the user chose OK above.
                        profileService.ResumePreviousSession(session.Id);
                        if (!_ble.IsModuleConnected) result = await TryConnectToModule(profile.ModuleId);
                    }
                    else
                    {
                        throw new ArgumentException("Bad command parameter: " + arg);
                    }
                    if (!result)
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.CannotConnect, AppResources.ModuleNotFound, AppResources.OK, null, false));
                }
                else
                {
                    // With Bluetooth off, Android offers a shortcut to the Bluetooth settings, iOS
                    // shows only an OK alert, and other platforms show nothing.
                    switch (Device.RuntimePlatform)
                    {
                        case Device.Android:
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.BluetoothRequired, AppResources.BluetoothMustBeEnabled, AppResources.Settings, () => { DependencyService.Get<ISystemSetting>().NavToBlueToothSettings(); }, AppResources.Cancel, null));
                            break;
                        case Device.iOS:
                            await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.BluetoothRequired, AppResources.BluetoothMustBeEnabled, AppResources.OK, null, false));
                            break;
                    }
                }
                this.ReleaseTapLock();
            }
        }

        /// <summary>
        /// The CONNECTING and CONNECTED branches marshal onto the main thread because they touch
        /// the popup stack. DISCONNECTED updates state on the calling thread and only marshals its
        /// popup.
        /// </summary>
        private void OnBleStateChanged(string state)
        {
            if (state == "CONNECTING")
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Only one CommunicationPage is shown, so a repeated CONNECTING does not stack
                    // a second one.
                    if (PopupNavigation.Instance.PopupStack.Any(x => x is CommunicationPage))
                    {
                        return;
                    }
                    // Stays true while the push is awaited, so a CONNECTED message that arrives
                    // during the push does not open a second page on Android.
                    _connectionViewIsLoading = true;

                    SystemLog.Instance.Info("MainNavigationPageViewModel.OnBleStateChanged: CONNECTING - Launching Connection Status page.");
                    CommunicationPage popupPage = new CommunicationPage();
                    MetricsManager.TrackEvent(eEventCategory.Module, "Scan Available Devices");
                    await PopupNavigation.Instance.PushAsync(popupPage, true);
                    _connectionViewIsLoading = false;
                });
            }

            if (state == "CONNECTED")
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Close Please Reconnect Popup
                    if (PopupNavigation.Instance.PopupStack.Any(x => x is ModalDisconnectedPage))
                    {
                        try
                        {
                            // PopAllAsync closes every open popup, not just the disconnected page.
                            if (PopupNavigation.Instance.PopupStack.Count > 0) await PopupNavigation.Instance.PopAllAsync(true);
                        }
                        catch (Exception ex)
                        {
                            SystemLog.Instance.Error("MainNavigationPageViewModel.OnBleStateChanged CONNECTED - Error removing popup windows. msg:" + ex.Message);
                        }
                    }
                    // Stops if a CommunicationPage is open, including one opened by the CONNECTING
                    // branch.
                    if (PopupNavigation.Instance.PopupStack.Any(x => x is CommunicationPage))
                    {
                        return;
                    }

                    MetricsManager.TrackEvent(eEventCategory.Module, "Scan Available Devices");

                    //  Launch Connection status screen after switching engine pages or if app is in foreground
                    if ((Device.RuntimePlatform == Device.Android && !_connectionViewIsLoading) ||
                        (Device.RuntimePlatform == Device.iOS && PhoneStatus.ApplicationState == AppState.Foreground)
                       )
                    {
                        SystemLog.Instance.Info("MainNavigationPageViewModel.OnBleStateChanged: CONNECTED - Launching Connection Status page.");
                        CommunicationPage popupPage = new CommunicationPage();
                        await PopupNavigation.Instance.PushAsync(popupPage, true);
                    }
                });
            }

            if (state == "DISCONNECTED")
            {
                // Resets the view to the disconnected card and refreshes the previous profile and
                // session, since the connection may have updated LastConnection.
                CurrentState = ConnectionStatus.Disconnected;
                EngineData.Disconnect();
                UpdatePreviousConnection();
                // A link lost without the user asking: the reconnect popup, which the CONNECTED
                // branch closes when the module is back.
                if (DependencyService.Get<IBLEDeviceService>().ShowDisconnectAlert)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Only one disconnected popup is kept on the stack even when several
                        // DISCONNECTED messages arrive.
                        if (!PopupNavigation.Instance.PopupStack.Any(x => x is ModalDisconnectedPage))
                            await PopupNavigation.Instance.PushAsync(new ModalDisconnectedPage());
                    });
                }
            }
        }

        //This action gets triggered after engine was initialized and setup is complete.
        private async Task ModuleConnectedExecute(EngineServiceStates state)
        {
            // CHANNELSETUPCOMPLETE marks the connection complete and starts engine data.
            // USERVARSCOMPLETE starts the log downloads. Other states are ignored.
            // ConnectedNoEngine is set only by CheckActiveEngines.
            switch (state)
            {
                case EngineServiceStates.CHANNELSETUPCOMPLETE:
                    CurrentState = ConnectionStatus.ConnectedComplete;
                    UpdatePreviousConnection();
                    EngineData.Connect();
                    // The setup-complete notice goes out on the main thread, with this instance as
                    // the responder.
                    Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<IPageSetupCompleteResponder>(this, PageSetupCompleteResponder.Message); });
                    break;
                case EngineServiceStates.USERVARSCOMPLETE:
                    await RetrieveFaultLogs();
                    break;
                case EngineServiceStates.INITIALIZED:
                    //do nothing
                    break;
            }
        }
        /// <summary>
        /// The first download targets engine 1 if it is active, otherwise the next active engine;
        /// with engines 2 and 4 active it starts at 2. If none is active, GetNextActiveEngine
        /// returns 1 and engine 1 is requested.
        /// </summary>
        private async Task RetrieveFaultLogs()
        {
            // Attaches the chained log reader before the first download, so the completion of the
            // first active engine's fault log is not missed. The chain then goes on from OnLogCompleted.
            // Detached first, so a request that comes before the last chain's end attaches it once.
            ModuleDataHelper.OnLogCompleted -= OnLogCompleted;
            ModuleDataHelper.OnLogCompleted += OnLogCompleted;
            await DependencyService.Get<IModuleService>().DownloadLog(ModuleCommands.DownloadFaultLog, EngineIsActive(1) ? 1 : GetNextActiveEngine(1));
            var profileService = DependencyService.Get<IProfileService>();
            // Asks for a session name only when the session has none and no other popup is open.
            // The entered text is stored through SetSessionName.
            if (String.IsNullOrEmpty(profileService.CurrentSession.SessionName) && PopupNavigation.Instance.PopupStack.Count == 0)
            {
                await PopupNavigation.Instance.PushAsync(new ModalEntryPage(AppResources.NameThisSession, AppResources.SuggestionBoatRegistration, (s) => { profileService.CurrentSession.SetSessionName(s); }));
            }
        }

        /// <summary>
        /// Positions 1 to 4 map to the engine flags of the current active engine set; any other
        /// position counts as inactive, which ends the search in GetNextActiveEngine.
        /// </summary>
        private bool EngineIsActive(int position)
        {
            var engines = DependencyService.Get<IEngineService>().GetCurrentActiveEngines();
            switch (position)
            {
                case 1: return engines.Engine1;
                case 2: return engines.Engine2;
                case 3: return engines.Engine3;
                case 4: return engines.Engine4;
            }
            return false;
        }

        /// <summary>
        /// Returns the first active engine above currEngineNo, or currEngineNo itself when none is
        /// found; callers use "equal to the input" as the end of a pass. From 1 with only engine 3
        /// active: 2 is inactive, the counter moves to 3, which is active, so 3 is returned. With
        /// none active, the counter passes 5 and the input is returned.
        /// </summary>
        private int GetNextActiveEngine(int currEngineNo)
        {
            var nextEngine = currEngineNo + 1;
            var engineActive = EngineIsActive(nextEngine);

            while (!engineActive && nextEngine++ <= 4)
            {
                engineActive = EngineIsActive(nextEngine);
            }

            return engineActive ? nextEngine : currEngineNo;
        }

        /// <summary>
        /// Because this is an async void event handler, its exceptions are not returned to the
        /// download call. With engines 2 and 4 active, the order is fault 2, fault 4, segment 2,
        /// segment 4, then the end-of-chain work.
        /// </summary>
        private async void OnLogCompleted(object source, ModuleDataHelper.LogCompletedEventArgs args)
        {
            if (args.IsFaultLog)
            {
                // The fault pass goes on while a higher engine is active; after the last one the
                // segment log pass starts at the first active engine.
                if (GetNextActiveEngine(args.Engine) != args.Engine)
                {
                    var nextEngine = GetNextActiveEngine(args.Engine);
                    if (nextEngine != args.Engine)
                        await DependencyService.Get<IModuleService>().DownloadLog(ModuleCommands.DownloadFaultLog, nextEngine);
                }
                else
                {
                    await DependencyService.Get<IModuleService>().DownloadLog(ModuleCommands.DownloadRPMBandLog, EngineIsActive(1) ? 1 : GetNextActiveEngine(1));
                }
            }
            else
            {
                //Segment Log read
                if (GetNextActiveEngine(args.Engine) != args.Engine)
                {
                    var nextEngine = GetNextActiveEngine(args.Engine);
                    if (nextEngine != args.Engine)
                        await DependencyService.Get<IModuleService>().DownloadLog(ModuleCommands.DownloadRPMBandLog, nextEngine);
                }
                else
                {
                    // The handler is detached at the end of the segment pass, so later log
                    // completions do not restart the chain until RetrieveFaultLogs attaches it
                    // again.
                    ModuleDataHelper.OnLogCompleted -= OnLogCompleted;
                    DependencyService.Get<IModuleService>().LogDownloadCompleted();

                    if (_enginesHaveChanged)
                    {
                        var sessionId = DependencyService.Get<IProfileService>().CurrentSession.Id;
                        // Only faults of the current session that were read from the module log
                        // count; if there are none, no prompt is shown.
                        var storedFaults = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IStoredFault>().Where(sf => sf.SessionId == sessionId && sf.RetrievedFromLog).ToList();
                        if (storedFaults.Any())
                        {
                            // Waits in 100 ms steps until every popup is closed, for example the
                            // session-name entry, so the prompt is not stacked on top of another
                            // popup.
                            while (PopupNavigation.Instance.PopupStack.Count > 0)
                            {
                                await Task.Delay(100);
                            }

                            ModalActionSheetPage popup = new ModalActionSheetPage("Engines have changed - Clear Fault Log?", new string[] { "Clear", "View First", "More Info" }, "Ignore", null);
                            popup.CompletionEvent += Options_CompletionEvent;

                            await PopupNavigation.Instance.PushAsync(popup);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches itself from the sheet that fired, so each sheet gets exactly one handler.
        /// "Ignore", or any other option, matches no branch and does nothing.
        /// </summary>
        private async void Options_CompletionEvent(object sender, EventArgs e)
        {
            (sender as ModalActionSheetPage).CompletionEvent -= Options_CompletionEvent;

            var result = (e as ModalActionSheetPage.CompletionEventArgs)?.SelectedOption;
            if (result == "Clear")
            {
                DependencyService.Get<IProfileService>().ClearFaultLog();
            }
            else if (result == "View First")
            {
                // Opens the faults page for the current session on the Shell navigation stack
                // instead of as a popup.
                var page = new FaultsPage(DependencyService.Get<IProfileService>().CurrentSession.Id);
                await Shell.Current.Navigation.PushAsync(page);
            }
            else if (result == "More Info")
            {
                await PopupNavigation.Instance.PushAsync(new ModalAlertPage(
                    "Fault Log",
                    "Logged faults are recorded to the VesselView Mobile module while connected to an vessel.\n When you move the module to a new vessel we recommend you clear the fault log so all faults are from the same vessel.",
                    AppResources.OK,
                    async () =>
                    {
                        ModalActionSheetPage popup = new ModalActionSheetPage("Engines have changed - Clear Fault Log?", new string[] { "Clear", "View First", "More Info" }, "Ignore", null);
                        popup.CompletionEvent += Options_CompletionEvent;

                        await PopupNavigation.Instance.PushAsync(popup);
                    },
                    false
                ));
            }
        }

        /// <summary>
        /// Returns true once a device with the given address is seen and ConnectToDevice is called,
        /// not when the link is up. It returns false right away if Bluetooth is off or a module is
        /// already connected.
        /// </summary>
        private async Task<bool> TryConnectToModule(string address)
        {
            if (_ble.IsBluetoothEnabled && !_ble.IsModuleConnected)
            {
                var success = false;
                // Each discovery report is compared with the target address; success is a captured
                // local that the callback sets.
                MessagingCenter.Subscribe<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI, (sender, dinfo) =>
                {
                    if (dinfo.Address == address)
                    {

                        SystemLog.Instance.Info("AutoConnect to module address: " + dinfo.Address);

                        _ble.ConnectToDevice(dinfo.Address);
                        MetricsManager.TrackEvent(eEventCategory.Module, "Auto Connection Complete");
                        success = true;
                    }
                });
                //Attempt connection for 3 seconds
                await _ble.StartScanning();
                // The scan always lasts the full 3 seconds, even if the module is found early; the
                // discovery handler is then removed so it does not outlive this call.
                await Task.Delay(3000);
                _ble.StopScanning();
                MessagingCenter.Unsubscribe<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI);
                return success;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Alerts only for active faults on engines that EngineData reports as active, when the
        /// fault is not ignored for that engine and fault notifications are on.
        /// </summary>
        private void SendFaultAlert(IFault fault)
        {
            var faultService = DependencyService.Get<IFaultService>();
            var notifyService = DependencyService.Get<INotify>();
            int engine = FaultHelper.GetFaultEngineIdByPosition(fault.Position);
            if (fault.IsActive && EngineData.IsEngineActive(engine))
            {
                string faultKey = faultService.GetFaultKey(fault);
                if (!faultService.CheckFaultIgnored(faultKey, engine)
                    && DependencyService.Get<IUserSettings>().FaultNotificationSelection == OnOffToggle.On)
                {
                    notifyService.BuzzPhone();
                    string title = AppResources.NewFault;
                    string message = string.Format(AppResources.NewFaultOnEngine, GetEngineNameById(engine));
                    // The notification id is the engine id cast to NotificationId, so each engine
                    // has its own id.
                    notifyService.SendNotification(title, message, (NotificationId)FaultHelper.GetFaultEngineIdByPosition(fault.Position));
                }
            }
        }

        /// <summary>
        /// For the three known states exactly one flag is true; any other value leaves the flags as
        /// they were.
        /// </summary>
        private void SetBoolsFromState(ConnectionStatus newValue)
        {
            switch (newValue)
            {
                case ConnectionStatus.Disconnected:
                    {
                        IsDisconnected = true;
                        IsConnectedNoEngine = false;
                        IsConnectedComplete = false;
                        break;
                    }
                case ConnectionStatus.ConnectedNoEngine:
                    {
                        IsDisconnected = false;
                        IsConnectedNoEngine = true;
                        IsConnectedComplete = false;
                        break;
                    }
                case ConnectionStatus.ConnectedComplete:
                    {
                        IsDisconnected = false;
                        IsConnectedNoEngine = false;
                        IsConnectedComplete = true;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        private void AskForNotificationPermissions()
        {
            var notifyService = DependencyService.Get<INotify>();
            // The call is skipped when the lookup yields null.
            notifyService?.AskForNotificationPermissions();
        }

        /// <summary>
        /// Asks for notification permissions on every appearance of the page. The bindings are
        /// re-raised only after a module was forgotten, and the flag is cleared first.
        /// </summary>
        public override void ViewIsAppearing()
        {
            base.ViewIsAppearing();
            if (_modulesHaveChanged)
            {
                _modulesHaveChanged = false;
                OnPropertyChanged(nameof(LastProfileName));
                OnPropertyChanged(nameof(LastSessionName));
                OnPropertyChanged(nameof(HasProfiles));
            }
            AskForNotificationPermissions();
        }
    }
}
