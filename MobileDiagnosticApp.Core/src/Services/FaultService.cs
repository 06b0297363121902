/*
 * Turns fault notifications arriving over BLE into a list of active engine faults, decoding each
 * fault from a stored translation or through the cloud and announcing it to the rest of the app. A
 * characteristic change is parsed into a fault. An active fault goes onto a working queue, while
 * an inactive one is removed from the active list and still alerted. The queue is drained one
 * fault at a time: the head stays in place while it is processed, a flag turns away overlapping
 * drains, and each finished fault starts the next. A refresh requeues every active fault with a
 * per-fault flag, so each is decoded again without replaying its alert sound. Active faults are
 * kept unique by fault key and engine position, the pair the removal overloads match on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GenericDataAccess;
using GenericDataAccess.Faults;
using MobileDiagnosticApp.Core.AppCenter;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Cloud;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Core.Models.Faults;
using MobileDiagnosticApp.Core.Services.Helpers;
using MobileDiagnosticApp.Globalization.Resx;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.FaultService))]
namespace MobileDiagnosticApp.Core.Services
{
    /// <summary>
    /// Reads _gattServiceInfo, _initialized and _characteristicDescriptorUUID from its base class.
    /// The constructor resolves dependencies and subscribes to messages, so the instance is working
    /// as soon as DependencyService creates it.
    /// </summary>
    public class FaultService : BluetoothGattService, IFaultService
    {
        #region Fields
        /// <summary>
        /// True while ProcessActiveFault works on the queue head. It is set before the first await,
        /// so a drain started during a cloud decode returns at once and leaves its fault queued for
        /// the chain already running.
        /// </summary>
        private bool _isProcessingFault = false;

        ICloudService _cloud;
        IEngineService _engine;
        IProfileService _profileService;
        /// <summary>
        /// Decoded faults currently active, at most one per fault key and engine position as
        /// enforced in AddActiveFault. GetActiveFaults hands out this same instance.
        /// </summary>
        List<Fault> _activeFaults;
        /// <summary>
        /// First-in, first-out queue of raw faults waiting to be decoded. The head is removed only
        /// after it finishes or fails, so it stays at index 0 while in progress.
        /// </summary>
        List<IFault> _workingList;
        /// <summary>
        /// The queued faults that a refresh staged, so each fault keeps its own flag however the
        /// queue is drained.
        /// </summary>
        List<IFault> _refreshingList = new List<IFault>();
        IDataObjectFactory _dataObjectFactory;
        IRepositoryHelper _helper;

        /// <summary>
        /// Set by the ENGINES_CHANGED message and exposed through ClearLog; nothing in this class
        /// sets it back to false.
        /// </summary>
        bool _enginesHaveChanged;

        /// <summary>
        /// Must equal the Name of a service in the GATT profile for InitializeService to bind this
        /// class to that service.
        /// </summary>
        private string SERVICE_NAME = "Fault Service";
        #endregion Fields

        #region Properties
        /// <summary>
        /// False both when the list is null and when it is empty.
        /// </summary>
        public bool HasActiveFaults
        {
            get
            {
                if (_activeFaults != null && _activeFaults.Count > 0)
                { return true; }

                return false;
            }
        }

        /// <summary>
        /// Only OnFaultServiceStart changes it in this class, and only to true.
        /// </summary>
        public bool IsServiceOn { get; set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public FaultService()
        {
            this.IsServiceOn = false;
            // All collaborators are resolved once here, before Setup subscribes to messages that
            // use them.
            _cloud = DependencyService.Get<ICloudService>();
            _engine = DependencyService.Get<IEngineService>();
            _profileService = DependencyService.Get<IProfileService>();
            _dataObjectFactory = DependencyService.Get<IDataObjectFactory>();
            _helper = DependencyService.Get<IRepositoryHelper>();

            SystemLog.Instance.Debug($"***Fault Service Starting");

            Setup();
        }

        /// <summary>
        /// Subscribe to Messages
        /// Get this services Gatt Profile Data.
        /// </summary>
        private void Setup()
        {
            // Must run first, because RegisterWithBroker reads _gattServiceInfo, which this sets
            // when the named service is found.
            InitializeService();

            // A false payload leaves IsServiceOn unchanged rather than turning it off.
            MessagingCenter.Subscribe<IFaultService, bool>(this,
                FaultConstants.START_FAULT_SERVICE,
                 (sender, args) =>
            {
                OnFaultServiceStart(args);
            });

            MessagingCenter.Subscribe<IEngineService>(this,
                EngineConstants.ENGINES_CHANGED,
                (sender) =>
                {
                    _enginesHaveChanged = true;
                });

            RegisterWithBroker();
            SetupData();
        }

        /// <summary>
        /// Reports whether any ENGINES_CHANGED message has arrived since construction.
        /// </summary>
        public bool ClearLog
        {
            get { return _enginesHaveChanged; }
        }

        public async Task RefreshFaultData()
        {
            // Without an authenticated user nothing is decoded again and the active list is left
            // as it is.
            if(!_cloud.IsUserAuthenticated)
                return;

            // Takes a snapshot because RemoveActiveFault changes _activeFaults during the loop.
            Fault[] faults = _activeFaults.ToArray();

            if (faults.Length > 0)
            {
                foreach (var f in faults)
                {
                    RemoveActiveFault(f);
                    // Each fault leaves the active list, and its Base is then queued with the
                    // refresh flag. If another fault is in progress, the awaited task finishes at
                    // once and the running drain reaches this one later.
                    await StageFault(f.Base,true);
                }
            }

            //Await other faults added while decoding
            await ProcessWorkingFaults();
        }

        /// <summary>
        /// Starts the Fault Service.
        /// </summary>
        /// <param name="args"></param>
        private void OnFaultServiceStart(bool args)
        {
            // Starts the service only on a true payload.
            if (args)
                this.IsServiceOn = true;
        }

        /// <summary>
        /// Find the service in the GATT profile whose name matches this service's name
        /// </summary>
        private void InitializeService()
        {
            var devDataService = DependencyService.Get<IDeviceDataService>();
            var gatt = devDataService.GetGattProfile();
            // FirstOrDefault gives null when no service has this name; _gattServiceInfo and
            // _initialized are then left untouched.
            var service = gatt.Service.Where(s => s.Name == SERVICE_NAME)
                                        .FirstOrDefault();

            if (service != null)
            {
                _gattServiceInfo = service;
                _initialized = true;
            }
        }

        /// <summary>
        /// Registers this service to the broker.
        /// </summary>
        private void RegisterWithBroker()
        {
            var broker = DependencyService.Get<IBLEMessageBroker>();

            if (broker != null)
            {
                // The message key is built from this service's name, so only characteristic
                // changes for this service reach OnCharacteristicChanged.
                broker.RegisterService(this._gattServiceInfo);
                MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(this,
                                                                                    broker.BuildMessageKey(this._gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged),
                                                                                    async (sender, arg) =>
                {
                    await OnCharacteristicChanged(arg);
                });
            }
        }

        /// <summary>
        /// Initialize the fault lists
        /// </summary>
        private void SetupData()
        {
            _activeFaults = new List<Fault>();
            _workingList = new List<IFault>();
        }

        /// <summary>
        /// Action Thread to handle notifications from BLE
        /// </summary>
        /// <param name="bcd"></param>
        /// <returns></returns>
        private async Task OnCharacteristicChanged(BLECharacteristicData bcd)
        {
            SystemLog.Instance.Debug("got fault characteristic ");

            // Payloads that BluetoothHelper.CheckData rejects are dropped without logging.
            if (BluetoothHelper.CheckData(bcd))
            {
                try
                {
                    var fault = FaultFactory.GetFault(bcd.Data);

                    // Stamped with local device time on arrival, overwriting whatever FaultFactory
                    // set.
                    fault.TimeStamp = DateTime.Now;

                    // An active fault goes through the decode queue. An inactive one means the
                    // fault has cleared, so it is removed and an alert still goes out.
                    if (fault.IsActive)
                    {
                        await StageFault(fault);
                    }
                    else
                    {
                        ClearActiveFault(fault);
                    }
                }
                catch (Exception ex)
                {
                    // Parse or queueing failures are logged and the notification is dropped.
                    SystemLog.Instance.Error($"FaultService.OnCharacteristicChanged msg: {ex.Message}");
                }
            }

        }

        /// <summary>
        /// Async call to add fault to queue.
        /// </summary>
        /// <param name="fault"></param>
        private Task StageFault(IFault fault, bool isRefreshing = false)
        {
            // Added at the tail, while processing always takes index 0, so faults are decoded in
            // arrival order.
            _workingList.Add(fault);
            if (isRefreshing)
            {
                _refreshingList.Add(fault);
            }

            // The returned task finishes at once when another fault is already in progress; this
            // fault is then handled by the chain already running.
            return ProcessWorkingFaults();
        }

        private async Task ProcessWorkingFaults()
        {
            if (_isProcessingFault == false && _workingList != null && _workingList.Count > 0) {
                // List.Remove both takes the fault off the refresh list and reports whether it was
                // there, so each refresh staging yields the flag once.
                await ProcessActiveFault(_workingList[0], _refreshingList.Remove(_workingList[0]));
            }
        }

        /// <summary>
        /// Process Active Fault
        /// </summary>
        /// <param name="fault"></param>
        /// <returns>Task object</returns>
        private async Task ProcessActiveFault(IFault fault, bool isRefreshing = false)
        {
            _isProcessingFault = true;

            //Remove if we are refreshing
            Fault tmpFault = new Fault(fault);
            // Clears any active entry with the same key and engine before the fault is decoded
            // again, so AddActiveFault adds the new result instead of skipping it as a duplicate.
            if (isRefreshing)
            {
                //check if is included
                RemoveActiveFault(tmpFault);
            }
            SystemLog.Instance.Debug($"Add Active Fault {fault.FaultId}");

            // Faults for an engine that is not currently active leave the queue without being
            // decoded or alerted.
            if (EngineIsActive(fault.Position))
            {
                try
                {
                    Fault mercuryFault = null;
                    bool bSendFaultRequest = true;

                    // A null session makes the Id read throw, and the catch below turns that into
                    // a logged, dropped fault.
                    var curSession = DependencyService.Get<IProfileService>().CurrentSession;
                    string profileId = curSession.Id;
                    // Looks up a stored row for this profile, key and engine. A completed
                    // translation is reused instead of asking the cloud.
                    IStoredFault faultRow = _helper.GetFault(profileId, tmpFault.FaultKey, tmpFault.EnginePosition, false);
                    if ((faultRow != null)
                        && (faultRow.IsTranslationComplete))
                    {
                        mercuryFault = new Fault(fault, faultRow);
                        // Blocked faults are neither added nor alerted, but they still leave the
                        // queue.
                        if (!faultRow.IsBlocked)
                        {
                            AddActiveFault(mercuryFault);
                            if (!isRefreshing)//Refreshing don't play sound
                            {
                                SendFaultAlert(fault);
                            }
                        }
                    }
                    else
                    {
                        string softwareVersion = string.Empty;
                        // Legacy faults need a software version to be decoded; other types are
                        // sent with an empty version.
                        if (fault.FaultType == FaultType.Legacy)
                        {
                            softwareVersion = FaultHelper.GetSoftwareVersionForFault(fault);
                            // When no version is found, no cloud request is made.
                            bSendFaultRequest = !string.IsNullOrEmpty(softwareVersion);
                        }

                        if (bSendFaultRequest)
                        {
                            // While this await is pending, other notifications can stage faults,
                            // which wait in _workingList.
                            mercuryFault = await _cloud.DecodeFault(fault, softwareVersion);
                        }
                        else
                        {
                            // Use the fault info and create an Unknown Mercury Fault
                            // since there is no software version that we can send in the decode request
                            mercuryFault = new Fault(fault, new DecodeFaultResponse() { ActionDescription = AppResources.InvalidSoftwareVersion }, false);
                            MetricsManager.TrackEvent(eEventCategory.Faults, "Invalid Software Version");
                        }

                        // Faults decoded on this path are added without the IsBlocked check used
                        // on the stored-translation path.
                        AddActiveFault(mercuryFault, isRefreshing);
                        if (!isRefreshing)//Refreshing don't play sound
                        {
                            SendFaultAlert(fault);
                        }
                    }

                    // The flag is cleared before the recursive call below so that call can take
                    // the next head.
                    _isProcessingFault = false;
                    _workingList.Remove(fault);
                }
                catch (Exception ex)
                {
                    // A failure still clears the flag and drops the fault, so one bad fault does
                    // not stall the queue.
                    SystemLog.Instance.Error($"FaultService.ProcessActiveFault msg: {ex.Message}");
                    _isProcessingFault = false;
                    _workingList.Remove(fault);
                }
                // Recurses to take the next queued fault, so the whole queue drains inside the
                // first caller's await.
                await ProcessWorkingFaults();
            }
            else
            {
                _isProcessingFault = false;
                _workingList.Remove(fault);
                await ProcessWorkingFaults();
            }
        }

        private bool EngineIsActive(Engine position)
        {
            var activeEngines = _engine.GetCurrentActiveEngines();
            // Maps the fault's Engine value to the matching flag; any other value counts as
            // inactive.
            if (position == Engine.Engine1)
                return activeEngines.Engine1;
            else if (position == Engine.Engine2)
                return activeEngines.Engine2;
            else if (position == Engine.Engine3)
                return activeEngines.Engine3;
            else if (position == Engine.Engine4)
                return activeEngines.Engine4;

            return false;
        }

        /// <summary>
        /// Remove the fault from the active faults and send an alert for it.
        /// </summary>
        /// <param name="fault"></param>
        private void ClearActiveFault(IFault fault)
        {
            SystemLog.Instance.Debug($"Remove Active Fault {fault.FaultId}");
            RemoveActiveFault(fault);

            // The cleared fault gets the same NEW_FAULT_ALERT message, and the fault-log check in
            // SendFaultAlert still runs for it.
            SendFaultAlert(fault);
        }

        public void ClearActiveFaultsByEngine(int engineId)
        {
            // When the list is null or empty, the notification cancel below is skipped as well.
            if (_activeFaults != null && _activeFaults.Count > 0)
            {
                // ToList copies the matches first because RemoveActiveFault changes _activeFaults.
                foreach (Fault f in _activeFaults.Where(x => x.EnginePosition == engineId).ToList())
                {
                    RemoveActiveFault(f);
                }
                // The engine number is cast straight to NotificationId, which relies on engine ids
                // matching the NotificationId values.
                DependencyService.Get<INotify>().CancelNotification((NotificationId)engineId);
            }
        }

        private void AddActiveFault(Fault fault, bool isRefreshing = false)
	    {
            bool isNew = CheckNewActiveFault(fault);
            // Adds only when no entry shares the key and engine position, with List.Contains
            // checked on top of that.
            if (_activeFaults != null && !_activeFaults.Contains(fault) && isNew)
            {
                _activeFaults.Add(fault);

				SystemLog.Instance.Info($"AddActiveFault Engine[{fault.EnginePosition}] key[{fault.FaultKey}] SWVersion[{fault.SoftwareVersion??string.Empty}] InputDate[{fault.TimeStamp}]");

				// Only newly added faults are passed to the profile service.
				_profileService.AddFault(fault);
			}
        }

        private bool CheckNewActiveFault(Fault fault)
        {
            string key = fault.FaultKey;
            int engId = fault.EnginePosition;
            // Example: with 42-Legacy active on engine 1, another 42-Legacy on engine 1 gives
            // false and is skipped, while the same key on engine 2 gives true.
            return  _activeFaults.Where(x=> x.FaultKey == key && x.EnginePosition == engId).ToList().Count <=0;
        }

        private void RemoveActiveFault(Fault fault)
        {
            int position = fault.EnginePosition;
            if (_activeFaults != null && _activeFaults.Count > 0)
            {
                // Matches are collected first and removed afterwards, since a List cannot change
                // while foreach enumerates it.
                List<Fault> removeFaults = new List<Fault>();
                foreach (var f in _activeFaults)
                {
                    if (f.FaultKey == fault.FaultKey && f.EnginePosition == position)
                    {
                        removeFaults.Add(f);
                    }
                }

                foreach(var f in removeFaults)
                {
                    _activeFaults.Remove(f);
                }
            }
        }

        private void RemoveActiveFault(IFault fault)
        {
            // Both match values are derived from the raw fault: the engine number through
            // FaultHelper and the key through GetFaultKey.
            int position = FaultHelper.GetFaultEngineIdByPosition(fault.Position);
            string faultKey = GetFaultKey(fault);
            if (_activeFaults != null && _activeFaults.Count > 0)
            {
                List<Fault> removeFaults = new List<Fault>();
                foreach (var f in _activeFaults)
                {
                    if (f.FaultKey == faultKey && f.EnginePosition == position)
                    {
                        removeFaults.Add(f);
                    }
                }

                foreach (var f in removeFaults)
                {
                    _activeFaults.Remove(f);
                }
            }
        }

        /// <summary>
        /// Public removal by key and engine number; nothing happens when no entry matches.
        /// </summary>
        public void RemoveActiveFault(string faultKey, int enginePosition)
        {
            if (_activeFaults != null && _activeFaults.Count > 0)
            {
                List<Fault> removeFaults = new List<Fault>();
                foreach (var f in _activeFaults)
                {
                    if (f.FaultKey == faultKey && f.EnginePosition == enginePosition)
                    {
                        removeFaults.Add(f);
                    }
                }

                foreach (var f in removeFaults)
                {
                    _activeFaults.Remove(f);
                }
            }
        }

        public string GetFaultKey(IFault fault)
        {
            // Example: FaultId 42 gives "42-Legacy" for any fault type other than Universal, since
            // the enum name is interpolated; a Universal fault with FailureTypeId 3 gives "42-3".
            string faultKey = $"{fault.FaultId}-{FaultType.Legacy}";
            if (fault.FaultType == FaultType.Universal)
            {
                faultKey = $"{fault.FaultId}-{((UniversalFault)fault).FailureTypeId}";
            }
            return faultKey;
        }

        /// <summary>
        /// Send an alert to the manager for re-alert and sound.
        /// </summary>
        /// <param name="fault"></param>
        private void SendFaultAlert(IFault fault)
        {
            try
            {
                // The message is sent first, so it still goes out if the log check below throws.
                MessagingCenter.Send<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT, fault);

                var isAuth = _cloud.IsUserAuthenticated;

                //Refresh the log requirement
                var session = _profileService.CurrentSession;
                var engine = session.GetEngineInfo(FaultHelper.GetFaultEngineIdByPosition(fault.Position));

                var timeStamp = engine.FaultLogTimestamp;
                // Duration makes the gap absolute, so a timestamp more than a minute in the past
                // or future triggers a download. Example: a log stamped 90 s ago gives 1:30 > 1:00
                // and downloads; one stamped 30 s ago does not.
                TimeSpan refreshTime = (timeStamp - DateTimeOffset.UtcNow).Duration();

                if(refreshTime > new TimeSpan(0,1,0))
                {
                    var moduleService = DependencyService.Get<IModuleService>();
                    // Requests the fault log for the same engine id that was used to read the
                    // session's engine info.
                    moduleService.DownloadLog(ModuleCommands.DownloadFaultLog, FaultHelper.GetFaultEngineIdByPosition(fault.Position));
                }
            }
            catch(Exception ex)
            {
                SystemLog.Instance.Error($"FaultService.SendFaultAlert msg: {ex.Message}");
            }
        }

        /// <summary>
        /// This is used to indicate whether fault notification alerts should be enabled
        /// because we are connected to an OBD.
        /// </summary>
        /// <param name="notify"></param>
        public void EnableFaultAlerts(bool notify)
        {
            var charInfo = new BLECharacteristicInfo();
            // Needs _gattServiceInfo to be set by InitializeService with at least one
            // characteristic; the first characteristic is used.
            charInfo.ServiceUUID = _gattServiceInfo.Uuid;
            charInfo.CharacteristicUUID = _gattServiceInfo.Characteristics[0].Uuid;
            charInfo.DescriptorUUID = _characteristicDescriptorUUID;
            charInfo.Notify = notify;

            var bleService = DependencyService.Get<IBLEService>();
            // The notify value travels inside charInfo; the second argument passed here is always
            // true.
            bleService.SetCharacteristicNotification(charInfo, true);
        }

        public List<Fault> GetActiveFaults()
        {
            // Returns the live list, not a copy, so callers that change it change this service's
            // state.
            return _activeFaults;
        }

        public List<Fault> GetActiveFaultsByEngineId(int enginePosition)
        {
            // Also filters on IsActive and returns a new list.
            return _activeFaults.Where(x => x.EnginePosition == enginePosition && x.IsActive == true).ToList();
        }

        public bool CheckActiveFaultsByEngineId(int enginePosition)
        {
            // A null or empty list falls through to the cancellation below and returns false.
            if (_activeFaults != null && _activeFaults.Count > 0)
            {
                if (_activeFaults.Any(x => x.EnginePosition == enginePosition && x.IsActive == true))
                    return true;
                
            }
            // The notification is cancelled whenever this engine has no active fault, also when
            // other engines still have faults.
            DependencyService.Get<INotify>().CancelNotification((NotificationId)enginePosition);

            return false;
        }

        public bool CheckFaultIgnored(string key, int enginePosition)
        {
            var profile = DependencyService.Get<IProfileService>();
            // With no current session the profile id is null, and it is still passed to the
            // lookup.
            var profileId = profile.CurrentSession?.Id;
            IStoredFault faultRow = _helper.GetFault(profileId, key, enginePosition, false);
            // True only for a stored row marked silenced; a fault with no stored row counts as not
            // ignored.
            return (faultRow != null) && (faultRow.IsSilenced);
        }

		public bool CheckFaultBlocked(string key, int enginePosition)
		{
			var profile = DependencyService.Get<IProfileService>();
			var profileId = profile.CurrentSession?.Id;
			IStoredFault faultRow = _helper.GetFault(profileId, key, enginePosition, false);
			// Same lookup as CheckFaultIgnored, reading IsBlocked instead.
			return (faultRow != null) && (faultRow.IsBlocked);
		}

		public void ClearAllActiveFaults()
        {
            // Only the active list is cleared. Faults still in _workingList go on being processed
            // and can be added again.
            _activeFaults.Clear();

            var notify = DependencyService.Get<INotify>();

            // All four engine notifications are cancelled, whether or not those engines had
            // faults.
            notify.CancelNotification(NotificationId.Eng1Fault);
            notify.CancelNotification(NotificationId.Eng2Fault);
            notify.CancelNotification(NotificationId.Eng3Fault);
            notify.CancelNotification(NotificationId.Eng4Fault);
        }

        #endregion Methods
    }
}
