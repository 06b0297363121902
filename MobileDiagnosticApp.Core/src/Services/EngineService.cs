/*
 * Runs the engine side of a module connection over BLE. It finds the GATT service named "Engine
 * Data Service", builds one data channel per configured engine channel, and creates four helpers
 * for engine data, CAN checks, user variables and channel setup. Setup is a chain of steps: the
 * active-engine check, then the engine-change check, then user-variable reads, then channel
 * configuration, then page setup and broadcasting. Each step starts the next from the previous
 * helper's event. A set of phase flags decides which helper gets each incoming broker message.
 * Results and state changes go out through MessagingCenter, and Initialize must complete before
 * any other public method, because it creates the helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MobileDiagnosticApp.Core.AppCenter;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Core.Models.Enums;
using MobileDiagnosticApp.Core.Models.Faults;
using MobileDiagnosticApp.Core.Services.Helpers;
using static MobileDiagnosticApp.Core.Models.BLE.BLEConstants;
using static MobileDiagnosticApp.Core.Models.Faults.FaultConstants;
using static MobileDiagnosticApp.Core.Models.Engine.EngineConstants;
using ServiceState = MobileDiagnosticApp.Core.Models.Enums.EngineServiceStates;
using EngineSCData = MobileDiagnosticApp.Core.Models.Engine.SmartCraftData;
using EngineSCDataItem = MobileDiagnosticApp.Core.Models.Engine.SmartCraftDataItem;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.EngineService))]
namespace MobileDiagnosticApp.Core.Services
{
    /// <summary>
    /// Registered with the Xamarin.Forms DependencyService by the assembly attribute above, so
    /// callers get it through DependencyService rather than by constructing it.
    /// </summary>
    public class EngineService : BluetoothGattService, IEngineService
    {
        #region Private EngineService Properties

        /// <summary>
        /// Engine channel configuration from the device data service. It supplies the channel list
        /// for BuildEngineDataChannels and ChannelHelper, and it is also handed to UserVarHelper.
        /// InitializeService sets it back to null.
        /// </summary>
        EngineServiceConfig _config;
        /// <summary>
        /// Universal data item table. It is only needed while channels and helpers are being built;
        /// InitialCleanup clears it afterwards, so GetSmartCraftDataItem returns null from then on.
        /// </summary>
        EngineSCData _scData;

        private IBLEService _bleService;

        private EngineDataHelper _engineDataHelper;

        private CANDataHelper _canHelper;
        private UserVarHelper _userVarHelper;

        private ChannelHelper _channelHelper;
        /// <summary>
        /// One entry per configured channel, in config order, including channels that have no
        /// matching data item.
        /// </summary>
        private List<BLECharacteristicInfo> _channels;
        /// <summary>
        /// Only holds data items that were found, so it can be shorter than _channels and need not
        /// line up with it by index.
        /// </summary>
        private List<EngineSCDataItem> _channelDataItems;

        /// <summary>
        /// Phase flags read by OnCharacteristicChanged and OnDescriptorWrite to route each BLE
        /// message. Each one is set just before its helper starts a request and cleared by that
        /// helper's completion or error handler.
        /// </summary>
        private bool _settingChannels;
        private bool _checkingCAN;
        private bool _readingUserVars;
        private bool _watchingChannels;
        private bool _userSentUserVar;

        #endregion

        #region Public EngineService Properties

        /// <summary>
        /// Set true by SubscribeToMessages and false by UnsubscribeFromMessages.
        /// </summary>
        public bool IsSubscribed;
        public int ActiveEngineCount { get; private set; }
        public ActiveEngines ActiveEngines { get; private set; }
        public ChangedEngines ChangedEngines { get; private set; }

        /// <summary>
        /// Service name used for the last subscription, kept so that UnsubscribeFromMessages can
        /// still build matching keys if the current name is blank.
        /// </summary>
        private string _previousGattName;

        #endregion

        #region Init

        /* This creates / setups the EngineService object only it does not setup the BLE channels or get data */
        public EngineService()
        {
        }

        private const string SERVICE_NAME = "Engine Data Service";
        private int pageCount = 3;

        /// <summary>
        /// Runs the whole setup on a thread-pool task, and the order matters. The GATT service must
        /// be found before the broker registration and the channel build. The config must be loaded
        /// before channels are built. Old helpers are detached before new ones are attached.
        /// _scData must still be present while the helpers are created.
        /// </summary>
        public Task Initialize()
        {
            return Task.Run(async () =>
            {
                // Clears all phase flags and channel lists, so a repeated Initialize starts with
                // no message routing active.
                InitializeService();

                await GetBLEConfigurations();

                RegisterWithBroker();

                BuildEngineDataChannels();

                SetupBLE();

                // Unhooks the previous helpers' events first, so that re-initializing does not
                // leave two sets of handlers raising the same callbacks.
                CleanupDataHelpers();

                await SetupDataHelpers();

                // Sends INITIALIZED before the CAN check begins, and drops _scData because the
                // helpers already hold what they need.
                InitialCleanup();

                // Starts the chain. The result comes back later through the CANDataCheck event,
                // not from this await.
                await CheckCANData();
            });
        }

        void InitializeService()
        {
            // Takes the first service with the exact name. If none is found, _gattServiceInfo and
            // _initialized keep whatever values they already had.
            var service = Xamarin.Forms.DependencyService.Get<IDeviceDataService>().GetGattProfile().Service
                .Where(s => s.Name == SERVICE_NAME)
                .FirstOrDefault();

            if (service != null)
            {
                _gattServiceInfo = service;

                _initialized = true;
            }

            _settingChannels = false;
            _checkingCAN = false;
            _readingUserVars = false;
            _watchingChannels = false;
            _userSentUserVar = false;

            _channelDataItems = null;
            _channels = null;

            _config = null;
        }

        /// <summary>
        /// Both the engine config and the data item table come from IDeviceDataService; either can
        /// be null, and later steps check for that.
        /// </summary>
        async Task GetBLEConfigurations()
        {
            var dataservice = DependencyService.Get<IDeviceDataService>();

            _config = await dataservice.GetEngineServiceConfig();
            _scData = await dataservice.GetUniversalDataItems();
        }

        void RegisterWithBroker()
        {
            var broker = DependencyService.Get<IBLEMessageBroker>();

            if (broker != null)
            {
                broker.RegisterService(_gattServiceInfo);
            }
        }

        /// <summary>
        /// Does nothing when _config is null, which leaves _channels null for the helpers built
        /// afterwards.
        /// </summary>
        void BuildEngineDataChannels()
        {
            if (_config != null)
            {
                // clear old data...
                try
                {
                    _channels = new List<BLECharacteristicInfo>();
                    _channelDataItems = new List<EngineSCDataItem>();

                    // Index into the service's characteristics, offset by one, so characteristic 0
                    // is never given to a channel. It runs 0 to 11 and then wraps to 0, so
                    // channels reuse characteristics 1 to 12 in turn. For example, channel 0 gets
                    // characteristic 1, channel 11 gets 12, and channel 12 gets 1 again.
                    int subscribedChIndex = 0;
                    for (int i = 0; i < _config.Channels.Count; i++)
                    {
                        BLECharacteristicInfo channel = new BLECharacteristicInfo();
                        channel.ID = _config.Channels[i].UniversalId;
                        channel.ServiceUUID = _gattServiceInfo.Uuid;
                        // Throws if the service has fewer characteristics than the index needs.
                        // The catch below then leaves the lists holding only the channels built so
                        // far.
                        channel.CharacteristicUUID = _gattServiceInfo.Characteristics[subscribedChIndex + 1].Uuid;
                        channel.DescriptorUUID = _characteristicDescriptorUUID;

                        channel.Data = ChannelConfigBuilder.BuildConfigBytes(_config.Channels[i], 4);
                        ChannelConfigBuilder.BuildConfigHexString(_config.Channels[i], 4);

                        var dataItem = GetSmartCraftDataItem(channel.ID);

                        // A channel with no matching data item is still added, but it gets no Name
                        // and no entry in _channelDataItems.
                        if (dataItem != null)
                        {
                            channel.Name = dataItem.Name;
                            _channelDataItems.Add(dataItem);
                        }

                        _channels.Add(channel);

                        if (subscribedChIndex > 10)
                        {
                            subscribedChIndex = 0;
                        }
                        else
                        {
                            subscribedChIndex += 1;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged; the exception does not reach Initialize.
                    SystemLog.Instance.Info(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the first item whose UniversalId matches, or null when there is no table or no
        /// match.
        /// </summary>
        EngineSCDataItem GetSmartCraftDataItem(uint id)
        {
            if (_scData != null)
            {
                return _scData.DataItems.Where(sc => sc.UniversalId == id).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// Requires _config and _scData to still be set, and must run before InitialCleanup. The
        /// data items with ids 10000 and 4042 are looked up here and passed to the CAN helper as
        /// activeEnginesSCI and chStatusSCI.
        /// </summary>
        async Task SetupDataHelpers()
        {
            _engineDataHelper = new EngineDataHelper(_channels, _channelDataItems);
            _engineDataHelper.NewEngineData += EngineDataHelper_NewEngineData;

            var activeEnginesSCI = await EngineDataHelper.GetSCItemByID(_scData, 10000);
            var chStatusSCI = await EngineDataHelper.GetSCItemByID(_scData, 4042);

            _canHelper = new CANDataHelper(_gattServiceInfo, _characteristicDescriptorUUID, activeEnginesSCI, chStatusSCI);

            _canHelper.CANDataCheck += CANHelper_CANDataCheck;
            _canHelper.ChangedEnginesCheck += CANHelper_ChangedEnginesCheck;

            _userVarHelper = new UserVarHelper(_gattServiceInfo, _config, _scData, _characteristicDescriptorUUID);

            _userVarHelper.FinishedReadingUserVars += _userVarHelper_FinishedReadingUserVars;

            _userVarHelper.UserVarBadDataDetected += _userVarHelper_UserVarBadDataDetected;

            // Dereferences _config, so a missing engine config causes this step to throw.
            _channelHelper = new ChannelHelper(_channels, _config.Channels);
            _channelHelper.DataChannelNotified += _channelHelper_DataChannelNotified;
            _channelHelper.DataChannelSetupCompleted += _channelHelper_DataChannelSetupCompleted;
            _channelHelper.ErrorInChannelSetup += _channelHelper_ErrorInChannelSetup;
        }

        /// <summary>
        /// Detaches every event handler and drops each helper, so old helpers can no longer call
        /// back into this service. Any exception is logged rather than thrown, so Initialize
        /// carries on.
        /// </summary>
        void CleanupDataHelpers()
        {
            try
            {
                if (_engineDataHelper != null)
                {
                    _engineDataHelper.NewEngineData -= EngineDataHelper_NewEngineData;

                    _engineDataHelper?.UnsubscribeFromMessages();

                    _engineDataHelper = null;
                }

                if (_canHelper != null)
                {
                    _canHelper.CANDataCheck -= CANHelper_CANDataCheck;
                    _canHelper.ChangedEnginesCheck -= CANHelper_ChangedEnginesCheck;

                    _canHelper = null;
                }

                if (_userVarHelper != null)
                {
                    _userVarHelper.FinishedReadingUserVars -= _userVarHelper_FinishedReadingUserVars;

                    _userVarHelper.UserVarBadDataDetected -= _userVarHelper_UserVarBadDataDetected;

                    _userVarHelper?.UnsubscribeFromMessages();

                    _userVarHelper = null;
                }

                if (_channelHelper != null)
                {
                    _channelHelper.DataChannelNotified -= _channelHelper_DataChannelNotified;
                    _channelHelper.DataChannelSetupCompleted -= _channelHelper_DataChannelSetupCompleted;
                    _channelHelper.ErrorInChannelSetup -= _channelHelper_ErrorInChannelSetup;

                    _channelHelper = null;
                }
            }
            catch (Exception e)
            {
                SystemLog.Instance.Error($"EngineService.CleanupDataHelpers Error resetting data helpers. Most likely due to multiple threads trying to do the same thing. Msg: {e.Message}");
            }
        }

        /// <summary>
        /// Clearing the flag stops further BLE messages from going to UserVarHelper, unless
        /// _userSentUserVar is set. The chain stops here and does not move on to channel setup.
        /// </summary>
        void _userVarHelper_UserVarBadDataDetected(object sender, EventArgs e)
        {
            _readingUserVars = false;
            MessagingCenter.Send(this as IEngineService, ENGINE_SERVICE_BAD_DATA_READ, ServiceState.USERVARERROR);
        }

        /// <summary>
        /// Clears both the channel and user-variable flags, so no more messages go to those helpers
        /// after a setup failure.
        /// </summary>
        void _channelHelper_ErrorInChannelSetup(object sender, EventArgs e)
        {
            _settingChannels = false;
            _readingUserVars = false;
            MessagingCenter.Send(this as IEngineService, ENGINE_SERVICE_CHANNEL_CONFIG_ERROR, ServiceState.CHANNELCONFIGERROR);
        }

        void _channelHelper_DataChannelNotified(object sender, DataChannelEventArgs e)
        {
            MessagingCenter.Send(this as IEngineService, ENGINE_SERVICE_CHANNEL_CONFIGURED, e.ChannelName);
        }

        /// <summary>
        /// Subscribes to a one-shot page-setup reply before announcing CHANNELSETUPCOMPLETE.
        /// MessagingCenter delivers synchronously, so a responder that replies during that Send is
        /// still caught.
        /// </summary>
        void _channelHelper_DataChannelSetupCompleted(object sender, EventArgs e)
        {
            Xamarin.Forms.MessagingCenter.Subscribe<IPageSetupCompleteResponder>(this, PageSetupCompleteResponder.Message, async (sender2) =>
            {
                // Unsubscribes at once so that the remaining steps run only once for each
                // completed channel setup.
                Xamarin.Forms.MessagingCenter.Unsubscribe<IPageSetupCompleteResponder>(this, PageSetupCompleteResponder.Message);

                // Turns on _watchingChannels, so from now on characteristic changes go to
                // EngineDataHelper as live engine data.
                SetChannelsComplete();

                SaveConnectedModule();

                await TurnOnBroadcasting();

                var faultService = DependencyService.Get<IFaultService>();

                MessagingCenter.Send<IFaultService, bool>(faultService, FaultConstants.START_FAULT_SERVICE, true);

                MetricsManager.TrackEvent(eEventCategory.Module, "Module Connected");
                _bleService.SetLastConnectedDevice();

                MessagingCenter.Send(this as IEngineService, "SetupSensorPages");
            }, null);

            MessagingCenter.Send(this as IEngineService, ENGINE_SERVICE_SETUP_COMPLETE, ServiceState.CHANNELSETUPCOMPLETE);
        }

        /// <summary>
        /// Stops routing write messages to ChannelHelper and starts routing characteristic changes
        /// to the engine data handler.
        /// </summary>
        void SetChannelsComplete()
        {
            _settingChannels = false;
            MessagingCenter.Send(this as IEngineService, ENGINE_SERVICE_STATE_CHANGED, ServiceState.CHANNELSETUPCOMPLETE);

            _watchingChannels = true;
        }

        /// <summary>
        /// Follows either user-variable read with channel configuration, the next step of the
        /// chain.
        /// </summary>
        async void _userVarHelper_FinishedReadingUserVars(object sender, EventArgs e)
        {
            _readingUserVars = false;
            MessagingCenter.Send(this as IEngineService, ENGINE_SERVICE_STATE_CHANGED, ServiceState.USERVARSCOMPLETE);

            await SetChannelConfigs();
        }

        /// <summary>
        /// Second result of the CAN helper, raised after CheckEngineChanged. A null ChangedEngines
        /// counts as changed.
        /// </summary>
        async void CANHelper_ChangedEnginesCheck(object sender, ChangedEngineEventArgs e)
        {
            _checkingCAN = false;
            ChangedEngines = e.ChangedEngines;

            // A full user-variable read happens when a profile exists or the engines changed. For
            // example, with no profile and Changed false, only the general variables are read, and
            // channel configuration starts straight away.
            if (DependencyService.Get<IProfileService>().CurrentProfile != null || (ChangedEngines?.Changed ?? true))
            {
                // We need to reset to get all FUEL information back from the engine.
                SystemLog.Instance.Info("Engine parameters have changed! Read all engine data.");

                // Only send this if the engines have really changed.
                //  NOTE: this can no longer be in ReadUserVarsComplete, as that gets called when we only read general user vars
                // Sent before the read: ReadAllUserVars returns once the first setting's 3 s wait
                // is over, by when the whole set-up and the log reads may be done.
                if ((ChangedEngines?.Changed ?? true))
                {
                    MessagingCenter.Send(this as IEngineService, ENGINES_CHANGED);
                }

                try
                {
                    await ReadAllUserVars();
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error($"EngineService.CANHelper_ChangedEnginesCheck 1 msg: {ex.Message}");
                    throw;
                }
            }
            else
            {
                // In this branch SetChannelConfigs is awaited here directly, after the general
                // read returns.
                SystemLog.Instance.Info($"Engines have not changed. Skip reading UserVars.");

                try
                {
                    await ReadGeneralUserVars();
                    await SetChannelConfigs();
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error($"EngineService.CANHelper_ChangedEnginesCheck 2 msg: {ex.Message}");
                    throw;
                }
            }
        }

        /// <summary>
        /// First CAN result, from CheckActiveEngines. It stores the active engines, publishes them,
        /// and then decides the next step.
        /// </summary>
        async void CANHelper_CANDataCheck(object sender, CANDataEventArgs e)
        {
            _checkingCAN = false;

            ActiveEngineCount = e.ActiveEngineCount;
            ActiveEngines = e.ActiveEngines;

            var activeEngineData = new ActiveEngineData
            {
                NumberOfEngines = e.NumberOfEngines,
                ActiveEngines = e.ActiveEngines
            };

            MessagingCenter.Send(this as IEngineService, ENGINE_SERVICE_ACTIVE_ENGINE_COUNT, activeEngineData);

            await ProcessCANCheckMessageAsync(activeEngineData);
        }

        /// <summary>
        /// When fewer engines are active than expected, the engine-change check is skipped. For
        /// example, with NumberOfEngines 2 and one active engine, a device with a current profile
        /// is disconnected, while one without a profile goes straight to channel configuration.
        /// When all engines are active, CheckEngineChanged runs and its reply comes back through
        /// CANHelper_ChangedEnginesCheck.
        /// </summary>
        async Task ProcessCANCheckMessageAsync(ActiveEngineData activeEngineData)
        {
            if (activeEngineData.ActiveEngines.Count < activeEngineData.NumberOfEngines)
            {
                if (DependencyService.Get<IProfileService>().CurrentProfile != null)
                {
                    SystemLog.Instance.Info($"EngineService.ProcessCANCheckMessageAsync : Profile setup is not complete! Disconnect BLE to allow user time to turn on all engines.");
                    await _bleService.Disconnect(false, true);
                }
                else
                {
                    try
                    {
                        await SetChannelConfigs();
                    }
                    catch (Exception ex)
                    {
                        SystemLog.Instance.Error($"EngineService.ProcessCANCheckMessage 1 msg: {ex.Message}");
                        throw;
                    }
                }
            }
            else
            {
                try
                {
                    // The flag is set again before the request so that the CAN helper receives the
                    // replies.
                    _checkingCAN = true;
                    await _canHelper.CheckEngineChanged();
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error($"EngineService.ProcessCANCheckMessage 3 msg: {ex.Message}");
                    throw;
                }
            }
        }

        /// <summary>
        /// The try only covers queuing the work. The lambda runs later on the main thread, outside
        /// this catch.
        /// </summary>
        void SaveConnectedModule()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var connectedDevice = _bleService.GetConnectedDeviceInfo();
                    connectedDevice?.Save();
                });
            }
            catch (Exception e)
            {
                SystemLog.Instance.Error($"ERROR! EngineService.OnEngineStartupComplete:CHANNELSETUPCOMPLETE saving connected module msg: {e.Message}");
            }
        }

        /// <summary>
        /// Waits a fixed 500 ms after the module service call. If no module service is registered,
        /// it does nothing.
        /// </summary>
        async Task TurnOffBroadcasting()
        {
            var service = DependencyService.Get<IModuleService>();

            if (service != null)
            {
                await service.TurnOffBroadCasting();
                await Task.Delay(500);
            }
        }

        async Task TurnOnBroadcasting()
        {
            var service = DependencyService.Get<IModuleService>();

            if (service != null)
            {
                await service.TurnOnBroadCasting();
            }
        }

        /// <summary>
        /// Sets up the bleservice reference for the engine service to use
        /// </summary>
        void SetupBLE()
        {
            // Must run after InitializeService, because SubscribeToMessages returns early without
            // subscribing when _gattServiceInfo is null.
            _bleService = DependencyService.Get<IBLEService>();

            SubscribeToMessages();
        }
        #endregion

        /// <summary>
        /// Clears the data item table, so channels can no longer be named from it until Initialize
        /// runs again.
        /// </summary>
        void InitialCleanup()
        {
            _scData = null;

            // the setup / init is complete send off the message
            MessagingCenter.Send(this as IEngineService, ENGINE_SERVICE_STATE_CHANGED, ServiceState.INITIALIZED);
        }

        #region IEngineService Methods

        /// <summary>
        /// Subscribes to messages send from the BLE broker
        /// NOTE: The engine service messages are phased out. The BLEService is the only one that sends these messages now.
        /// </summary>
        public void SubscribeToMessages()
        {
            // Leaves IsSubscribed unchanged and subscribes to nothing when no GATT service was
            // found.
            if (_gattServiceInfo == null)
            {
                //  I don't think this should happen, but if it does then that is not good.
                return;
            }

            _previousGattName = _gattServiceInfo?.Name;

            var broker = DependencyService.Get<IBLEMessageBroker>();

            // Removing earlier subscriptions first means a repeated call does not deliver each
            // message twice.
            UnsubscribeFromMessages(broker);
            IsSubscribed = true;

            // Keys are built from the service name and message type, so this service receives only
            // messages for its own GATT service.
            MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>
                (this, broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged),
                async (sender, arg) =>
                {
                    await OnCharacteristicChanged(arg);
                });

            MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>
                (this, broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicWrite),
                (sender, arg) =>
                {
                    OnCharacteristicWrite(arg);
                });

            MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>
                (this, broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.DescriptorWrite),
                (sender, arg) =>
                {
                    OnDescriptorWrite(arg);
                });

            // Lets the BLE service restart channel configuration on its own.
            MessagingCenter.Subscribe<IBLEService, string>
                (this, RESET_DATA_CHANNELS,
                async (sender, args) =>
                {
                    await SetChannelConfigs();
                });
        }

        /// <summary>
        /// Unsubscribe from BLEbroker messages.
        /// NOTE: The engine service messages are phased out. The BLEService is the only one that sends these messages now.
        /// </summary>
        /// <param name="broker">Broker.</param>
        public void UnsubscribeFromMessages(IBLEMessageBroker broker)
        {
            IsSubscribed = false;

            // Reads _gattServiceInfo.Name directly, so it relies on a service having been found.
            var gatt_name = _gattServiceInfo.Name;

            // Falls back to the name saved at subscribe time, so the keys match the ones that were
            // subscribed.
            if (string.IsNullOrWhiteSpace(gatt_name))
            {
                gatt_name = _previousGattName;
            }

            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(this, broker.BuildMessageKey(gatt_name, BLEMessageTypes.CharacteristicChanged));
            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(this, broker.BuildMessageKey(gatt_name, BLEMessageTypes.CharacteristicWrite));
            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(this, broker.BuildMessageKey(gatt_name, BLEMessageTypes.DescriptorWrite));

            MessagingCenter.Unsubscribe<IBLEService, string>(this, RESET_DATA_CHANNELS);
        }

        /// <summary>
        /// Raises the characteristic changed event.
        /// </summary>
        /// <param name="bcd">BCD.</param>
        async Task OnCharacteristicChanged(BLECharacteristicData bcd)
        {
            if (_checkingCAN && _canHelper != null)
            {
                SystemLog.Instance.Debug($"Forward to CANHelper");
                _canHelper.OnCharacteristicChanged(bcd);
            }

            if (_readingUserVars || _userSentUserVar)
            {
                if (_userVarHelper != null)
                {
                    SystemLog.Instance.Debug($"Forward to uservarhelper");
                    await _userVarHelper.OnCharacteristicChanged(bcd);
                }
            }

            if (_watchingChannels)
            {
                await OnNewChannelData(bcd);
            }
        }

        /// <summary>
        /// Raises the new channel data event.
        /// </summary>
        /// <returns>The new channel data.</returns>
        /// <param name="bcd">BCD.</param>
        async Task OnNewChannelData(BLECharacteristicData bcd)
        {
            try
            {
                await _engineDataHelper.UpdateEngineData(bcd);
            }
            catch (Exception e)
            {
                SystemLog.Instance.Error($"EngineService.OnNewChannelData Update Engine Data msg: {e.Message}");
            }
        }

        /// <summary>
        /// Raises the characteristic write event.
        /// </summary>
        /// <param name="bcd">BCD.</param>
        void OnCharacteristicWrite(BLECharacteristicData bcd)
        {
            if (_settingChannels)
            {
                _channelHelper.OnCharacteristicWrite(bcd);
            }
        }

        /// <summary>
        /// Raises the descriptor write event.
        /// </summary>
        /// <param name="bcd">BCD.</param>
        void OnDescriptorWrite(BLECharacteristicData bcd)
        {
            if (_checkingCAN && _canHelper != null)
            {
                _canHelper.OnDescriptorWrite(bcd);
            }

            if (_readingUserVars || _userSentUserVar)
            {
                if (_userVarHelper != null)
                {
                    _userVarHelper.OnDescriptorWrite(bcd);
                }
            }

            if (_settingChannels)
            {
                _channelHelper.OnDescriptorWrite(bcd);
            }
        }

        /// <summary>
        /// Every update is first published in full under ENGINE_DATA_CHANGED, then only its Data is
        /// published under the key for that channel. A channel type without a case below gets only
        /// the general message.
        /// </summary>
        void EngineDataHelper_NewEngineData(object sender, EngineDataEventArgs e)
        {
            MessagingCenter.Send(this as IEngineService, ENGINE_DATA_CHANGED, e);

            switch (e.Channel)
            {
                case EngineChannelType.RPM:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_RPM_CHANGED, e.Data);
                    break;
                case EngineChannelType.Voltage:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_VOLTAGE_CHANGED, e.Data);
                    break;
                case EngineChannelType.StarboardCoolantTemp:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_TEMP_CHANGED, e.Data);
                    break;
                case EngineChannelType.EngineRunTime:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_RUNTIME_CHANGED, e.Data);
                    break;
                case EngineChannelType.FuelLevel1:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_FUEL_CHANGED, e.Data);
                    break;
                // The live channel also keeps ActiveEngineCount and ActiveEngines current, taking
                // over from the one-off CAN check values.
                case EngineChannelType.ActiveEngines:
                    ActiveEngineCount = e.ActiveEngines.Count;
                    ActiveEngines = e.ActiveEngines;
                    // Override Active Engine Count Messagingcenter since the channel will always be on getting data!
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_ACTIVE_ENGINES_CHANGED, e.ActiveEngines);
                    break;
                case EngineChannelType.OilPressure:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_OIL_PRESS_CHANGED, e.Data);
                    break;
                case EngineChannelType.OilTemperature:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_OIL_TEMP_CHANGED, e.Data);
                    break;
                case EngineChannelType.BlockPressure:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_BLOCK_PRESS_CHANGED, e.Data);
                    break;
                case EngineChannelType.SeawaterTemperature:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_SEAWATER_TEMPERATURE_CHANGED, e.Data);
                    break;
                case EngineChannelType.ActualGear:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_ACTUAL_GEAR_CHANGED, e.Data);
                    break;
                case EngineChannelType.ManifoldPressure:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_MANIFOLD_PRESSURE_CHANGED, e.Data);
                    break;

                case EngineChannelType.FuelFlowTotal:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_FUEL_FLOW_TOTAL_CHANGED, e.Data);
                    break;
                case EngineChannelType.FuelPressure:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_FUEL_PRESSURE_CHANGED, e.Data);
                    break;
                case EngineChannelType.ManifoldVacuum:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_MANIFOLD_VACUUM_CHANGED, e.Data);
                    break;
                case EngineChannelType.PitotSpeed:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_PITOT_SPEED_CHANGED, e.Data);
                    break;
                case EngineChannelType.PaddleSpeed:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_PADDLE_SPEED_CHANGED, e.Data);
                    break;
                case EngineChannelType.TrimPosition:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_TRIM_POSITION_CHANGED, e.Data);
                    break;
                case EngineChannelType.SteeringPosition:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_STEERING_POSITION_CHANGED, e.Data);
                    break;
                case EngineChannelType.ThrottlePosition:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_THROTTLE_POSITION_CHANGED, e.Data);
                    break;
                case EngineChannelType.PercentLoad:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_PERCENT_LOAD_CHANGED, e.Data);
                    break;
                case EngineChannelType.Guardian:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_GUARDIAN_CHANGED, e.Data);
                    break;
                case EngineChannelType.HornOn:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_HORN_ON_CHANGED, e.Data);
                    break;
                case EngineChannelType.MIL:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_MIL_CHANGED, e.Data);
                    break;

                case EngineChannelType.EngineState:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_ENGINE_STATE_CHANGED, e.Data);
                    break;
                case EngineChannelType.PowerSetPoint:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_POWER_SET_POINT_CHANGED, e.Data);
                    break;
                case EngineChannelType.GearPressure:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_GEAR_PRESSURE_CHANGED, e.Data);
                    break;
                case EngineChannelType.GearTemperature:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_GEAR_TEMP_CHANGED, e.Data);
                    break;
                case EngineChannelType.ManifoldTemp:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_MANIFOLD_TEMP_CHANGED, e.Data);
                    break;
                case EngineChannelType.BreakInTimeReq:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_BREAK_IN_TIME_CHANGED, e.Data);
                    break;
                case EngineChannelType.AccumBreakInTime:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_ACCUM_BREAK_IN_CHANGED, e.Data);
                    break;
                case EngineChannelType.FuelLevel2:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_FUEL_LEVEL_2_CHANGED, e.Data);
                    break;
                case EngineChannelType.OilLevel:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_OIL_LEVEL_CHANGED, e.Data);
                    break;
                case EngineChannelType.PortCoolantTemp:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_PORT_COOLANT_TEMP_CHANGED, e.Data);
                    break;
                case EngineChannelType.StbdEMCT:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_STBD_EMCT_CHANGED, e.Data);
                    break;
                case EngineChannelType.PortEMCT:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_PORT_EMCT_CHANGED, e.Data);
                    break;
                case EngineChannelType.BaroPress:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_BARO_PRESSURE_CHANGED, e.Data);
                    break;
                case EngineChannelType.SeaWaterTemp:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_SEAWATER_TEMP_CHANGED, e.Data);
                    break;
                case EngineChannelType.RevLimit:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_REV_LIMIT_CHANGED, e.Data);
                    break;
                case EngineChannelType.Depth:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_DEPTH_CHANGED, e.Data);
                    break;
                case EngineChannelType.EngineRunTimePerm:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_ENGINE_RUNTIME_PERM_CHANGED, e.Data);
                    break;
                case EngineChannelType.FuelRemaining:
                    MessagingCenter.Send(this as IEngineService, ENGINE_DATA_FUEL_REMAINING_CHANGED, e.Data);
                    break;
            }
        }

        public ActiveEngines GetCurrentActiveEngines()
        {
            return ActiveEngines;
        }

        /// <summary>
        /// The flag is set before the request so that the replies reach the CAN helper. Calling
        /// this before Initialize, when _canHelper is null, throws.
        /// </summary>
        public async Task CheckCANData()
        {
            _checkingCAN = true;
            await _canHelper.CheckActiveEngines();
        }

        /// <summary>
        /// The flag stays set until ChannelHelper raises completion or error.
        /// </summary>
        public async Task SetChannelConfigs()
        {
            _settingChannels = true;
            await _channelHelper.SetupDataChannels();
        }

        /// <summary>
        /// Does nothing when there is no helper. The flag is cleared by FinishedReadingUserVars or
        /// by bad-data detection.
        /// </summary>
        public async Task ReadAllUserVars()
        {
            if (_userVarHelper != null)
            {
                _readingUserVars = true;
                await _userVarHelper.ReadAllUserVars();
            }
        }

        public async Task ReadGeneralUserVars()
        {
            if (_userVarHelper != null)
            {
                _readingUserVars = true;
                await _userVarHelper.ReadGeneralUserVars();
            }
        }

        public void WriteToFuelOnBoard(decimal data)
        {
            _userVarHelper?.WriteToFuelOnBoard(data);
        }

        /// <summary>
        /// The null-conditional returns null when there is no helper. An id outside the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public EngineData GetCurrentEngineData(int id) { return _engineDataHelper?.GetCurrentEngineData()[id]; }

        public List<EngineData> GetCurrentEngineData() { return _engineDataHelper?.GetCurrentEngineData(); }

        /// <summary>
        /// Three module steps, each one gated on the one before: erase the page, select it, then
        /// write the channel configs. If SetCurrentPage fails, the page stays erased and no configs
        /// are written.
        /// </summary>
        public async Task EditPageChannelConfigs(int pageId, List<OptionalSensors> currChannelId, List<OptionalSensors> overwriteChannels)
        {
            // The page id is cast to a byte, so values above 255 wrap, for example 256 becomes 0.
            // A failed delete is retried once after 200 ms. If the delete still fails, the page is
            // left unchanged. The first wait runs off the caller's thread, as the module service
            // calls this from its BLE reply handler, whose thread must deliver the replies.
            var success = await Task.Run(() => DependencyService.Get<IModuleService>().ExecuteUserCommand(ModuleCommands.EraseConfigPage, (byte)pageId, null)); // Clear page channel configs
            if (!success)
            {
                await Task.Delay(200);
                success = DependencyService.Get<IModuleService>().ExecuteUserCommand(ModuleCommands.EraseConfigPage, (byte)pageId, null); // Clear page channel configs
            }

            if (success)
            {
                success = await DependencyService.Get<IModuleService>().SetCurrentPage(pageId, false); // Set current EMMA page on the module
                // Fixed pauses separate the module commands.
                await Task.Delay(100);

                if (success)
                {
                    await _channelHelper.OverwriteChannelConfigs(currChannelId, overwriteChannels);
                    await Task.Delay(200);
                }
            }
        }

        /// <summary>
        /// Erases the page without checking the result, on the caller's thread.
        /// </summary>
        public async Task RemovePageChannelConfig(int pageId)
        {
            DependencyService.Get<IModuleService>().ExecuteUserCommand(ModuleCommands.EraseConfigPage, (byte)pageId, null); // Clear page channel configs
            await Task.Delay(100);
        }


        /// <summary>
        /// Does nothing before Initialize has created the engine data helper.
        /// </summary>
        public async Task ResetTotalFuelBurned()
        {
            if (_engineDataHelper != null)
            {
                await _engineDataHelper.ResetFuelBurned();
            }
        }

        #endregion
    }
}
