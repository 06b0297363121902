using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MobileDiagnosticApp.Core.Contracts;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Core.Models.BLE;
using GenericDataAccess;
using System.Threading;
using System.Diagnostics;
using MobileDiagnosticApp.Core.Models.Engine;
using Newtonsoft.Json;
using MobileDiagnosticApp.Core.Services.Helpers;
using MobileDiagnosticApp.Core.Models.Enums;
using System.Text;
using Microsoft.AppCenter.Crashes;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.ModuleService))]
namespace MobileDiagnosticApp.Core.Services
{
    /// <summary>
    /// Uses _gattServiceInfo, _initialized and _characteristicDescriptorUUID from its base class;
    /// packets need _gattServiceInfo, which Setup loads.
    /// </summary>
    public class ModuleService : BluetoothGattService, IModuleService
    {
        /// <summary>
        /// InitializeService matches this exactly against each service's Name, and
        /// RegisterWithBroker uses the matched service's name to build its message keys.
        /// </summary>
        private string SERVICE_NAME = "Module Service";

        IBLEService _bleService;
        /// <summary>
        /// Values read from the module in the current ID read. GetModuleIDData replaces it with a
        /// fresh object, and UpdateModuleData(string) fills its properties by reflection.
        /// </summary>
        IModuleData _moduleData;
        /// <summary>
        /// Stored copy from the current profile, or a new blank object when the profile has none.
        /// VerifyRecordData compares it with _moduleData field by field.
        /// </summary>
        IModuleData _moduleDataOld;
        /// <summary>
        /// Step that VerifyModuleIDData runs next. Each step sets the following state and calls
        /// VerifyModuleIDData again: ReadModuleData, ReadModuleRecord, VerifyModuleData,
        /// UpdateModuleData, Completed. Three timeouts on one command jump straight to Completed.
        /// </summary>
        ModuleStates _state;

        /// <summary>
        /// Set by VerifyRecordData when a compared field differs; UpdateModuleData() saves to the
        /// profile only while it is true.
        /// </summary>
        bool _updateData;
        /// <summary>
        /// Result sent as text with MODULE_VERIFY_ID_COMPLETE: true once every command was
        /// answered, false after three timeouts on one command.
        /// </summary>
        bool _moduleDataRead;
        /// <summary>
        /// While true, the next ExecuteModuleCommand or ExecuteDFMCommand only enables
        /// notifications; the packet is then written from OnDescriptorWrite once the descriptor
        /// write reports back. Setup, GetModuleIDData and DownloadLog set it back to true.
        /// </summary>
        bool _setNotificationIndicate = true;
        /// <summary>
        /// Get commands matched to IModuleData properties by BuildCommandList, walked in list order
        /// by ReadNextCommand.
        /// </summary>
        List<ModuleCommands> _commandList;
        /// <summary>
        /// Last command sent. The response handlers dispatch on it, so a reply is always read
        /// against the most recently sent command.
        /// </summary>
        ModuleCommands _currentCommand;
        /// <summary>
        /// Packet for the last command, kept so it can be written after the notification descriptor
        /// write completes.
        /// </summary>
        BLECharacteristicInfo _currentCommandBCI;
        /// <summary>
        /// True while replies are to be processed as answers to sent commands. ExecuteModuleCommand
        /// sets it, and ReadNextCommand clears it when the command list runs out.
        /// </summary>
        bool _readingCommands;
        /// <summary>
        /// Position in _commandList. WaitForCommand also uses it to tell whether the command it
        /// waited on is still the current one.
        /// </summary>
        int _currentCommandIndex;
        /// <summary>
        /// Marks that the command at _currentCommandIndex got its complete answer, so a pending
        /// WaitForCommand does not resend it.
        /// </summary>
        bool _currentCommandSet;
        int _tryCount;
        /// <summary>
        /// True for commands whose answer can span several indications. While it is true,
        /// UpdateCurrentCommand neither matches on the echoed command byte nor advances to the next
        /// command.
        /// </summary>
        bool _commandMultiple;
        /// <summary>
        /// Set once the packet has actually been written. Replies count as command results only
        /// after that, and the sequential read clears it each time it advances.
        /// </summary>
        bool _didWrite;

        /// <summary>
        /// Page range of the last GetDefaultPageConfig request; a _maxPageId of 0 means a single
        /// page was requested.
        /// </summary>
        int _minPageId;
        int _maxPageId;
        /// <summary>
        /// Page the module is on or is being set to. SetCurrentPage writes it before sending so the
        /// SetCurrentPage reply can report it, and a GetCurrentPage reply overwrites it.
        /// </summary>
        int _currentPageId;
        /// <summary>
        /// Cancelled in AddToCommand when a complete answer arrives; a new one is created for each
        /// ID read and each download.
        /// </summary>
        CancellationTokenSource _waitCancelToken;

        /// <summary>
        /// Signalled by the response handlers to release the thread blocked in ExecuteUserCommand.
        /// Only replies to BroadcastData, SetCurrentPage, EraseConfigPage, GetCurrentPage,
        /// ReadPageChannelIDs, SaveAllConfigPages and the three log downloads set it. Other user
        /// commands therefore wait out their timeout and report false.
        /// </summary>
        ManualResetEvent _commandInProgressEvent = new ManualResetEvent(false);
        /// <summary>
        /// Held for the whole of one ExecuteUserCommand call so user commands do not overlap;
        /// DownloadLog also takes it around its call.
        /// </summary>
        readonly object _commandLock = new object();
        /// <summary>
        /// When true, handlers forward each reply's text to MODULE_USER_COMMAND_RESPONSE, and a
        /// reply no longer advances the sequential ID read.
        /// </summary>
        public bool UserSentCommand { get; set; }
        /// <summary>
        /// Cleared by Setup and set by LogDownloadCompleted.
        /// </summary>
        public bool ConnectionDataReadComplete { get; set; }

        /// <summary>
        /// Outcome of the last broadcast-on request, decided from the BroadcastData reply in
        /// OnCharacteristicChanged.
        /// </summary>
        bool _broadcastOnSuccess = false;
        public bool BroadcastOnSuccess => _broadcastOnSuccess;

        bool _broadcastOffSuccess = false;
        public bool BroadcastOffSuccess => _broadcastOffSuccess;

        /// <summary>
        /// Retry counter shared by TurnOnBroadCasting (up to 3 resends) and TurnOffBroadCasting
        /// (while below 1).
        /// </summary>
        int _reBroadcast = 0;
        /// <summary>
        /// Mark which broadcast request is in flight, so OnCharacteristicChanged knows which
        /// success flag the reply decides.
        /// </summary>
        bool _broadcastOn = false;
        bool _broadcastOff = false;

        /// <summary>
        /// Updated from GetApplicationType replies, and copied from NewApplicationType after
        /// SetApplicationType or SetStartupApplicationType replies.
        /// </summary>
        public ModuleApplicationTypeFlags CurrentApplicationType { get; set; }
        public ModuleApplicationTypeFlags NewApplicationType { get; set; }

        /// <summary>
        /// Carried in ModuleSetPageArgs with the SetCurrentPage result; SetupSensorPages passes
        /// true.
        /// </summary>
        bool _isInit = false;

        public IModuleData ConnectedModule { get { return _moduleData; } }

        // A dictionary representing a module pages and associated default sensors.
        public Dictionary<int, List<uint>> DefaultPageItems { get; set; }

        /// <summary>
        /// Does nothing; Setup must run before any command, because every packet reads
        /// _gattServiceInfo, which Setup loads.
        /// </summary>
        public ModuleService()
        {
            
        }

        /// <summary>
        /// Setup the module service.
        /// </summary>
        public void Setup()
        {
            // Resets per-connection state: the response event becomes unsignalled, the first write
            // will re-enable notifications, and the service info is reloaded.
            ConnectionDataReadComplete = false;
            _commandInProgressEvent.Reset();
            // Cleared first, so if the profile lacks the service, InitializeService leaves it null
            // and _initialized false.
            _gattServiceInfo = null;
            _initialized = false;
            _setNotificationIndicate = true;
            _broadcastOnSuccess = false;

            InitializeService();
            RegisterWithBroker();

            _commandList = BuildCommandList();
            // The next VerifyModuleIDData call starts a fresh ID read.
            _state = ModuleStates.ReadModuleData;

            // Emptied on each setup. A ReadPageChannelIDs range reply only adds pages whose key is
            // missing, so pages from an earlier connection would otherwise stay.
            DefaultPageItems = new Dictionary<int, List<uint>>();
        }

        /// <summary>
        /// Initialize the service by getting the GattServiceInfo from the IDeviceDataService.
        /// </summary>
        private void InitializeService()
        {
            var deviceDataService = DependencyService.Get<IDeviceDataService>();
            var gattProfile = deviceDataService.GetGattProfile();
            // Takes the first service whose Name equals SERVICE_NAME exactly; if none matches, the
            // fields keep the values Setup gave them.
            var service = gattProfile.Service.Where(s => s.Name == SERVICE_NAME).FirstOrDefault();
            if (service != null)
            {
                _gattServiceInfo = service;
                _initialized = true;
            }
        }

        /// <summary>
        /// Register with the the BLE message broker.
        /// </summary>
        private void RegisterWithBroker()
        {
            IBLEMessageBroker broker = DependencyService.Get<IBLEMessageBroker>();
            // Broker registration and the two broker subscriptions need the broker; the
            // SetupSensorPages subscription below is made either way.
            if (broker != null)
            {
                broker.RegisterService(_gattServiceInfo);

                // Clears the subscriptions from an earlier Setup before subscribing again.
                UnsubscribeFromMessages(broker);

                // Indications from the module land here and are parsed by OnCharacteristicChanged.
                MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(this,
                   broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged), async (sender, arg) =>
                   {
                       await OnCharacteristicChanged(arg);
                   });

                 // Descriptor-write completion is what triggers the first packet write after
                 // notifications are enabled.
                 MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(this,
                       broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.DescriptorWrite), (sender, arg) =>
                       {
                           OnDescriptorWrite(arg);
                       });
            }

            // Sent by the engine service. SetupSensorPages unsubscribes itself when it runs, so it
            // runs once per Setup.
            MessagingCenter.Subscribe<IEngineService>(this, "SetupSensorPages", async (sender) => {
                await SetupSensorPages();
            });
        }

        // Unsubscribe from the message broker.
        private void UnsubscribeFromMessages(IBLEMessageBroker broker)
        {
            // Keys are built the same way as in RegisterWithBroker, so they match the earlier
            // subscriptions.
            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(this,
                 broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged));

            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(this,
                broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.DescriptorWrite));

            MessagingCenter.Unsubscribe<IEngineService>(this, "SetupSensorPages");
        }

        /// <summary>
        /// Create a List<> of all the commands that need to be issued to the module.
        /// </summary>
        /// <returns></returns>
        private List<ModuleCommands> BuildCommandList()
        {
            List<ModuleCommands> commands = new List<ModuleCommands>();

            // Pairs each IModuleData property with the command named "Get" plus the property name;
            // for example, property RadioModel gives GetRadioModel. Properties with no such member
            // are skipped, and the list follows the order in which reflection returns the
            // properties.
            foreach (PropertyInfo p in typeof(IModuleData).GetTypeInfo().DeclaredProperties)
            {
                string commandName = "Get" + p.Name;
                foreach (ModuleCommands command in Enum.GetValues(typeof(ModuleCommands)))
                {
                    if (string.Equals(commandName, command.ToString()))
                    {
                        commands.Add(command);
                        break;
                    }
                }
            }
            return commands;
        }

        /// <summary>
        /// Method for veriying and updating data to and from the module.
        /// </summary>
        /// <returns></returns>
        public async Task VerifyModuleIDData()
        {
            // Each state handler sets the next state and calls this method again. ReadModuleData
            // only sends the first command; the chain continues from reply and timeout callbacks
            // until Completed.
            switch (_state)
            {
                case ModuleStates.ReadModuleData:
                    await GetModuleIDData();
                    break;
                case ModuleStates.ReadModuleRecord:
                    await ReadDBRecord();
                    break;
                case ModuleStates.VerifyModuleData:
                    await VerifyRecordData();
                    break;
                case ModuleStates.UpdateModuleData:
                    await UpdateModuleData();
                    break;
                case ModuleStates.Completed:
                    SendCompleteMessage();
                    break;
            }
        }

        /// <summary>
        /// Start the process of running the different commands.
        /// </summary>
        /// <returns></returns>
        public async Task GetModuleIDData()
        {
            // Fresh object, so values from an earlier read do not carry over.
            _moduleData = DependencyService.Get<IDataObjectFactory>().CreateModuleData();

            // New token for this read; AddToCommand cancels it when a complete answer arrives.
            _waitCancelToken = new CancellationTokenSource();

            _readingCommands = true;
            _currentCommandIndex = 0;
            _tryCount = 0;
            // Makes the first command enable notifications and wait for the descriptor write
            // before its packet is sent.
            _setNotificationIndicate = true;

            await ReadNextCommand();
        }

        /// <summary>
        /// Read the next command or cycle through the commands again if required.
        /// </summary>
        /// <returns></returns>
        private async Task ReadNextCommand()
        {
            // The index only advances in UpdateCurrentCommand after a complete reply, so reaching
            // Count means every command was answered.
            if (_currentCommandIndex < _commandList.Count())
            {
                _currentCommand = _commandList[_currentCommandIndex];
                // Cleared before sending, so the waiter below treats this command as unanswered
                // until a reply sets it.
                _currentCommandSet = false;

                CheckForMultipleMessage();

                // The count is never reset when the command changes, only after a successful
                // response in UpdateCurrentCommand and when a read starts. It therefore counts
                // attempts at the current command: 3 timeouts in a row end the read as failed.
                _tryCount++;
                SetToReadCurrentCommand();

                // A retry or a failure continues from inside WaitForCommand.
                await WaitForCommand(_currentCommandIndex, _waitCancelToken.Token);
            }
            else
            {
                // All commands answered: replies stop counting as ID data, and the read moves on
                // to loading the stored record.
                _readingCommands = false;
                _moduleDataRead = true;
                _state = ModuleStates.ReadModuleRecord;
                await VerifyModuleIDData();
            }
        }

        /// <summary>
        /// Marks commands whose reply may come in several pieces: the ID strings, radio model,
        /// serial number, log downloads and page channel ids. UpdateCurrentCommand calls this again
        /// on every reply, so when AddToCommand clears the flag, that holds only until the next
        /// reply.
        /// </summary>
        private void CheckForMultipleMessage()
        {
            switch (_currentCommand)
            {
                case ModuleCommands.GetWirelessModuleSoftwareID:
                case ModuleCommands.GetWirelessModuleCalibrationID:
                case ModuleCommands.GetRadioModel:
                case ModuleCommands.DownloadFaultLog:
                case ModuleCommands.DownloadStartLog:
                case ModuleCommands.DownloadTripLogA:
                case ModuleCommands.DownloadTripLogB:
                case ModuleCommands.GetWirelessModuleSerialNumber:
                case ModuleCommands.DownloadRPMBandLog:
                case ModuleCommands.ReadPageChannelIDs:
                    _commandMultiple = true;
                    break;
                default:
                    _commandMultiple = false;
                    break;
            }
        }

        /// <summary>
        /// Execute the command to read the current command.
        /// </summary>
        private void SetToReadCurrentCommand()
        {
            // No arguments, so the packet is the single command byte.
            ExecuteModuleCommand(_currentCommand, null, null);
        }

        /// <summary>
        /// Wait for the module command to respond with info.
        /// </summary>
        /// <param name="currentIndex"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task WaitForCommand(int currentIndex, CancellationToken token)
        {
            // Trace: the first send makes _tryCount 1, and a timeout resends with 2, then 3. After
            // the third timeout, 3 < 3 is false and the read ends at Completed with
            // _moduleDataRead false.
            await Task.Delay(TimeSpan.FromSeconds(3));
            // The index check stops a waiter for an already answered command from acting on the
            // command now being read; _readingCommands covers the read having ended.
            if (_readingCommands && !_currentCommandSet && _currentCommandIndex == currentIndex)
            {
                if (_tryCount < 3)
                {
                    SystemLog.Instance.Info("***TIMEOUT*** RETRYING ++ " + $"***{_currentCommand.ToString()}***");
                    await ReadNextCommand();
                }
                else
                {
                    // Goes straight to Completed, so the partly read data is neither compared nor
                    // saved.
                    _moduleDataRead = false;
                    _state = ModuleStates.Completed;
                    await VerifyModuleIDData();
                }
            }
        }

        /// <summary>
        /// Routes every indication. BroadcastData replies come first. Get and sequential replies go
        /// to UpdateCurrentCommand, and replies to the write-style commands (page set, application
        /// type, reboot, erase) are handled inline here. Data[1] is read as the echoed command byte
        /// and Data[2] as the status.
        /// </summary>
        private async Task OnCharacteristicChanged(BLECharacteristicData bcd)
        {
            // Handled whatever _readingCommands or _didWrite are. It releases ExecuteUserCommand
            // first, then decides success.
            if (_currentCommand == ModuleCommands.BroadcastData)
            {
                _commandInProgressEvent.Set();
                if (_broadcastOn)
                {
                    // Success needs exactly three bytes with the third equal to 0x01. For example,
                    // [x, y, 0x01] during a turn-on makes on-success true and off-success false.
                    _broadcastOnSuccess = bcd.Data != null && bcd.Data.Length == 3 && bcd.Data[2] == 0x01;
                    _broadcastOffSuccess = !_broadcastOnSuccess;
                }
                if (_broadcastOff)
                {
                    _broadcastOffSuccess = bcd.Data != null && bcd.Data.Length == 3 && bcd.Data[2] == 0x01;
                    _broadcastOnSuccess = !_broadcastOffSuccess;
                }

                if (UserSentCommand)
                {
                    // Reports whichever flag matches the request in flight.
                    MessagingCenter.Send<ModuleService, string>(this, ModuleConstants.MODULE_USER_COMMAND_RESPONSE, (_broadcastOff ? _broadcastOffSuccess : _broadcastOnSuccess).ToString());
                }
                if (bcd?.Data?.Length > 2)
                {
                    SystemLog.Instance.Info($"bcd.Data[0]: [{bcd.Data[0]}] bcd.Data[1]: [{bcd.Data[1]}] bcd.Data[2]: [{bcd.Data[2]}] CurrentCommand{(int)_currentCommand}");
                }
                else
                {
                    SystemLog.Instance.Info($"bcd.Data[0]: [{bcd.Data[0]}] bcd.Data[1]: [{bcd.Data[1]}] CurrentCommand{(int)_currentCommand}");
                }
                return;
            }

            // The commands excluded here answer with a status rather than data, so they go to the
            // branch below instead of UpdateCurrentCommand.
            if (_readingCommands && _didWrite && _currentCommand != ModuleCommands.BroadcastData && _currentCommand != ModuleCommands.TripLogAReset &&
                _currentCommand != ModuleCommands.SetApplicationType && _currentCommand != ModuleCommands.SetStartupApplicationType &&
                _currentCommand != ModuleCommands.EraseConfigPage && _currentCommand != ModuleCommands.SetCurrentPage)
            {
                await UpdateCurrentCommand(bcd);
            }
            else
            {
                // Stays empty for commands that none of the blocks below handle, and that empty
                // text is what a user command then receives.
                string response = string.Empty;
                if (bcd?.Data?.Length > 2)
                {
                    SystemLog.Instance.Info($"bcd.Data[0]: [{bcd.Data[0]}] bcd.Data[1]: [{bcd.Data[1]}] bcd.Data[2]: [{bcd.Data[2]}] CurrentCommand{(int)_currentCommand}");
                }
                else
                {
                    SystemLog.Instance.Info($"bcd.Data[0]: [{bcd.Data[0]}] bcd.Data[1]: [{bcd.Data[1]}] CurrentCommand{(int)_currentCommand}");
                }

                // Special case for the SetCurrentPage command response.
                if (_readingCommands && _didWrite && _currentCommand == ModuleCommands.SetCurrentPage && bcd.Data[1] == (byte)_currentCommand)
                {
                    // Sets the event before reporting. The args carry the page id stored by
                    // SetCurrentPage on success and -1 on failure, and the early return skips the
                    // shared user response below.
                    _commandInProgressEvent.Set();
                    response = bcd.Data[2] == 0x01 ? "Success" : "Failure";

                    SystemLog.Instance.Info($"SetCurrentPage response - {response}");

                    MessagingCenter.Send<IModuleService, ModuleSetPageArgs>(this, ModuleConstants.MODULE_SET_PAGE_COMPLETE, new ModuleSetPageArgs(bcd.Data[2] == 0x01 ? _currentPageId : -1, _isInit));

                    if (UserSentCommand)
                    {
                        MessagingCenter.Send<ModuleService, string>(this, ModuleConstants.MODULE_USER_COMMAND_RESPONSE, response);
                    }
                    return;
                }

                if (_readingCommands && _didWrite && _currentCommand == ModuleCommands.SetStartupApplicationType)
                {
                    // The status byte is not checked here. The module is rebooted so it
                    // re-authenticates, and the new type is recorded after the reboot command is
                    // sent.
                    response = "Success. Rebooting module to re-authenticate to the engine.";
                    SystemLog.Instance.Info("Startup Application Type changed. Rebooting Module...");
                    await RebootModule();
                    CurrentApplicationType = NewApplicationType;
                }

                if (_readingCommands && _didWrite && _currentCommand == ModuleCommands.SetApplicationType)
                {
                    response = "Success";
                    // Only the response text depends on Automotive being the old or new type; the
                    // type is recorded either way.
                    if (CurrentApplicationType == ModuleApplicationTypeFlags.Automotive || NewApplicationType == ModuleApplicationTypeFlags.Automotive)
                    {
                        response = "Success. Switching to or from Automotive needs to reboot to authenticate with the engine for channel data. Use the SetStartupApplicationType command instead.";
                    }
                    else
                    {
                        response = "Success";
                    }

                    SystemLog.Instance.Info($"Application Type changed.");
                    CurrentApplicationType = NewApplicationType;
                }

                if (_readingCommands && _didWrite && _currentCommand == ModuleCommands.RebootModule)
                {
                    // A second byte of 0x31 with status 0x00 counts as a failed reboot, and the
                    // reboot is sent again; each further reply like that repeats this.
                    if (bcd.Data[1] == 0x31 && bcd.Data[2] == 0x00)
                    {
                        SystemLog.Instance.Warn("Reboot Module failed. Trying again...");
                        response = "Failure, sending command again.";
                        await RebootModule();
                    }
                    else
                    {
                        response = "Success";
                    }
                }

                if (_readingCommands && _didWrite && _currentCommand == ModuleCommands.EraseConfigPage)
                {
                    // Same pattern with echo byte 0x22, but a failure is only reported. The event
                    // is set in both cases.
                    if (bcd.Data[1] == 0x22 && bcd.Data[2] == 0x00)
                    {
                        SystemLog.Instance.Debug("EraseConfigPage Failed");
                        response = "Failure";
                    }
                    else
                    {
                        SystemLog.Instance.Debug("EraseConfigPage Success");
                        response = "Success";
                    }

                    SystemLog.Instance.Debug("*** _commandInProgressEvent Set in EraseConfigPage****");
                    _commandInProgressEvent.Set();
                }

                // One reply text for whichever block ran.
                if (UserSentCommand)
                {
                    MessagingCenter.Send<ModuleService, string>(this, ModuleConstants.MODULE_USER_COMMAND_RESPONSE, response);
                }
            }
        }



        /// <summary>
        /// Update the current command with the appropriate info.
        /// </summary>
        /// <param name="bcd"></param>
        /// <returns></returns>
        private async Task UpdateCurrentCommand(BLECharacteristicData bcd)
        {
            // Dispatches a reply either by the echoed command byte in Data[1], used only when the
            // current command is single-message, or by _currentCommand. Replies that no branch
            // claims go to AddToCommand as ID data. Afterwards the read advances only for complete
            // answers outside a user command.
            if (bcd.Data?.Length > 2)
            {
                SystemLog.Instance.Info($"bcd.Data[0]: [{bcd.Data[0]}] bcd.Data[1]: [{bcd.Data[1]}] bcd.Data[2]: [{bcd.Data[2]}] CurrentCommand{(int)_currentCommand}");
            }
            else
            {
                SystemLog.Instance.Info($"bcd.Data[0]: [{bcd.Data[0]}] bcd.Data[1]: [{bcd.Data[1]}] CurrentCommand{(int)_currentCommand}");
            }

            // Recomputed per reply, because AddToCommand may have cleared the flag after the
            // previous complete message.
            CheckForMultipleMessage();

            // Process result only on complete message
            if ((bcd.Data[1] == (byte)ModuleCommands.SetStartupPage && !_commandMultiple) ||
                _currentCommand == ModuleCommands.SetStartupPage)
            {
                // Status only. This branch does not set the event, so a user call for
                // SetStartupPage waits out its timeout.
                var response = bcd.Data[2] == 0x01 ? "Success" : "Failure";
                if (UserSentCommand)
                {
                    MessagingCenter.Send<ModuleService, string>(this, ModuleConstants.MODULE_USER_COMMAND_RESPONSE, response);
                }
                return;
            }
            else if ((bcd.Data[1] == (byte)ModuleCommands.GetCurrentPage && !_commandMultiple) ||
                    _currentCommand == ModuleCommands.GetCurrentPage)
            {
                // Taken straight from byte 2, so the page id is always 0 to 255.
                _currentPageId = bcd.Data[2];

                if (UserSentCommand)
                {
                    MessagingCenter.Send<ModuleService, string>(this, ModuleConstants.MODULE_USER_COMMAND_RESPONSE, _currentPageId.ToString());
                }
                SystemLog.Instance.Debug("*** _commandInProgressEvent Set in GetCurrentpage ****");
                _commandInProgressEvent.Set();
                return;
            }
            else if ((bcd.Data[1] == (byte)ModuleCommands.GetStartupPage && !_commandMultiple) ||
                _currentCommand == ModuleCommands.GetStartupPage)
            {
                int response = bcd.Data[2];
                if (UserSentCommand)
                {
                    MessagingCenter.Send<ModuleService, string>(this, ModuleConstants.MODULE_USER_COMMAND_RESPONSE, response.ToString());
                }
                return;
            }
            else if ((bcd.Data[1] == (byte)ModuleCommands.GetApplicationType && !_commandMultiple) ||
                _currentCommand == ModuleCommands.GetApplicationType)
            {
                // The raw byte is sent first, then cast to ModuleApplicationTypeFlags; the user
                // reply is whatever ToString renders for the cast value.
                MessagingCenter.Send<IModuleService, int>(this, ModuleConstants.MODULE_GET_APPLICATION_TYPE, bcd.Data[2]);
                ModuleApplicationTypeFlags appType = (ModuleApplicationTypeFlags)bcd.Data[2];
                CurrentApplicationType = appType;
                if (UserSentCommand)
                {
                    MessagingCenter.Send<ModuleService, string>(this, ModuleConstants.MODULE_USER_COMMAND_RESPONSE, appType.ToString());
                }
                return;
            }
            else if ((bcd.Data[1] == (byte)ModuleCommands.ReadPageChannelIDs && !_commandMultiple) ||
                _currentCommand == ModuleCommands.ReadPageChannelIDs)
            {
                // Parses the packed page and channel data. A null result skips everything below,
                // and the wait is then not released.
                Dictionary<int, List<uint>> pageItems = ModuleDataHelper.GetDefaultPageData(bcd.Data);

                if (pageItems != null)
                {
                    // *** Write Page Items to log
                    string pageDetails = string.Empty;
                    // Builds text such as "Page [0] [12, 34, ]Page [1] [...]". It is logged and
                    // always sent as a user response, even outside a user command.
                    foreach (var item in pageItems)
                    {
                        pageDetails += $"Page [{item.Key}] [";
                        foreach (var channelId in item.Value)
                        {
                            pageDetails += $"{channelId}, ";
                        }
                        pageDetails += "]";
                    }
                    SystemLog.Instance.Debug(pageDetails);
                    SystemLog.Instance.Debug("*** _commandInProgressEvent Set in ReadPageChannelIDs ****");
                    _commandInProgressEvent.Set();
                    MessagingCenter.Send<ModuleService, string>(this, ModuleConstants.MODULE_USER_COMMAND_RESPONSE, pageDetails);
                    // *** End Write Page Items to log

                    if (_maxPageId != 0)
                    {
                        // For a range request, copies pages 0 to pageItems.Count - 1 that are not
                        // present yet. It reads pageItems[i] for each i, so it expects the parsed
                        // keys to run from 0 without gaps.
                        for (int i = 0; i < pageItems.Count; i++)
                        {
                            if (!DefaultPageItems.ContainsKey(i))
                            {
                                DefaultPageItems.Add(i, new List<uint>(pageItems[i]));
                            }
                        }
                    }
                    else if (pageItems.ContainsKey(0))
                    {
                        // A reply that holds no page leaves the defaults as they are.
                        DefaultPageItems[_minPageId] = pageItems[0];
                    }


                    // Stored profile pages win: if the session already has active sensors, they
                    // are checked against the module's defaults. Otherwise the defaults become the
                    // session's active sensors.
                    List<SensorPage> sensorPages = new List<SensorPage>();
                    if (!string.IsNullOrEmpty(DependencyService.Get<IProfileService>()?.CurrentSession?.ActiveSensors))
                    {
                        try
                        {
                            // On a parse failure the list stays empty, so the comparison below
                            // does nothing and only the completion message is sent.
                            sensorPages = (List<SensorPage>)JsonConvert.DeserializeObject(DependencyService.Get<IProfileService>().CurrentSession.ActiveSensors, typeof(List<SensorPage>));
                        }
                        catch (Exception e)
                        {
                            SystemLog.Instance.Error("ModuleService UpdateCurrentCommand ModuleCommands.ReadDefaultPageConfig failure to parse active sensor [" + DependencyService.Get<IProfileService>().CurrentSession.ActiveSensors + "] error: " + e.Message);
                        }
                    }
                    else
                    {
                        // Builds one SensorPage per default page in key order and stops at the
                        // first empty page; for example, defaults {0:[a,b], 1:[], 2:[c]} give only
                        // page 0. Pages are added without gaps, so sensorPages[i] is page i.
                        for (int i = 0; i < DefaultPageItems.Count; i++)
                        {
                            if (DefaultPageItems[i].Count <= 0)
                            {
                                break;
                            }

                            var page = new SensorPage(i);
                            sensorPages.Add(page);
                            foreach (var channelId in DefaultPageItems[i])
                            {
                                // Channels 6000, 10000 and 150 are not stored as active sensors;
                                // every other id is cast to OptionalSensors.
                                switch (channelId)
                                {
                                    // Special case for engine on/off channel
                                    case 6000:
                                        break;
                                    case 10000:
                                        break;
                                    // Special case handler for 'No Channel' (value 150).
                                    case 150:
                                        break;
                                    default:
                                        sensorPages[i].ActiveSensors.Add((OptionalSensors)channelId);
                                        break;
                                }
                            }
                        }

                        // Stored as JSON on the session, the same format GetProfileSensorPages and
                        // the branch above read back.
                        DependencyService.Get<IProfileService>().CurrentSession.SetActiveSensors(JsonConvert.SerializeObject(sensorPages));

                        // Signals setup completion and returns, skipping the comparison below.
                        MessagingCenter.Send<IModuleService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE, EngineServiceStates.USERVARSCOMPLETE);

                        return;
                    }

                    try
                    {
                        // For each stored page, the first channel missing from that page's
                        // defaults causes one rewrite of the whole page and a save to the module,
                        // then the loop moves to the next page. Stored pages beyond
                        // DefaultPageItems.Count are skipped.
                        for (var i = 0; i < sensorPages.Count; i++)
                        {
                            SensorPage page = sensorPages[i];

                            foreach (OptionalSensors channel in page.ActiveSensors)
                            {
                                if (DefaultPageItems.Count > i && !DefaultPageItems[i].Contains((uint)channel))
                                {
                                    await DependencyService.Get<IEngineService>().EditPageChannelConfigs(i, new List<OptionalSensors>(), page.ActiveSensors);

                                    // Save the page changes
                                    await SavePageConfig();

                                    await Task.Delay(20);
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors from editing or saving are only logged; setup completion is still
                        // sent.
                        SystemLog.Instance.Info(string.Format("ERROR: ModuleService.UpdateCurrentCommand: ModuleCommands.ReadDefaultPageConfig Comparing DefaultPageItems. DefaultPageItems.Count: {0} msg: {1}", DefaultPageItems.Count, e.Message));
                    }

                    MessagingCenter.Send<IModuleService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE, EngineServiceStates.USERVARSCOMPLETE);
                }
                return;
            }
            else if ((_currentCommand == ModuleCommands.SaveAllConfigPages) ||
                    (bcd.Data[1] == (byte)ModuleCommands.SaveAllConfigPages && !_commandMultiple))
            {
                // Status byte 0x00 gives Failed and 0x01 Success, and any length other than three
                // is logged as an error. The event is set in every case, so a waiting save returns
                // true even when the module reports failure.
                var result = string.Empty;
                if (bcd.Data.Length == 3)
                {
                    switch (bcd.Data[0x02])
                    {
                        case 0x00:
                            result = "Failed";
                            break;
                        case 0x01:
                            result = "Success";
                            break;
                        default:
                            result = $"Unknown result {bcd.Data[0x02]}";
                            break;
                    }
                }
                else
                {
                    result = $"Indication size wrong. C4";
                    SystemLog.Instance.Error($"Indication size wrong. C4");
                }
                SystemLog.Instance.Info($"SaveAllConfigPages - {result}");
                SystemLog.Instance.Debug("*** _commandInProgressEvent Set in SaveAllConfigPages ****");
                _commandInProgressEvent.Set();
                return;
            }
            else if ((bcd.Data[1] == (byte)ModuleCommands.ResetFaultLog && !_commandMultiple) ||
                     _currentCommand == ModuleCommands.ResetFaultLog)
            {
                // The result is only logged; there is no user response and no event.
                string response = ModuleDataHelper.ProcessCommand(bcd);
                SystemLog.Instance.Info("ModuleService ResetFaultLog = [" + response + "]");
                return;
            }
            else if ((bcd.Data[1] == 0x29 && !_commandMultiple))
            {
                // Module Self Test Response
                var response = string.Empty;
                // Only six-byte replies are decoded, from bytes 4 and 5; any other length or an
                // unmatched pair leaves the response empty.
                if (bcd.Data.Length == 6)
                {
                    // Request Response, success
                    if ((bcd.Data[4] == 0x00) && (bcd.Data[5] == 0x10))
                    {
                        response = "In Progress.";
                    }
                    // KAM test in progress. Req success, Test success, Func Success, Percent Complete $00 - $64
                    else if ((bcd.Data[4] == 0x11))
                    {
                        // For example, byte 5 of 0x32 gives "Percent Complete: 50", and any value
                        // of 100 or more gives "Complete".
                        UInt16 percent = bcd.Data[5];
                        if (percent < 100)
                        {
                            response = $"Percent Complete: {percent}";
                        }
                        else
                        {
                            response = "Complete";
                        }
                    }
                    // Req Failed
                    else if ((bcd.Data[4] == 0x00) && (bcd.Data[5] == 0x01))
                    {
                        response = $"Req Failed";
                    }
                    // Test Failed
                    else if ((bcd.Data[4] == 0x00) && (bcd.Data[5] == 0x02))
                    {
                        response = $"TST Failed";
                    }
                    // Test Passed
                    else if ((bcd.Data[4] == 0x00) && (bcd.Data[5] == 0x20))
                    {
                        response = $"Successful";
                    }
                    // Data Returned
                    else if ((bcd.Data[4] == 0x00) && (bcd.Data[5] == 0x40))
                    {
                        response = $"Data Returned";
                    }
                    // Func Failed
                    else if ((bcd.Data[4] == 0x00) && (bcd.Data[5] == 0x80))
                    {
                        response = $"Func Failed";
                    }
                }
                if (UserSentCommand)
                {
                    MessagingCenter.Send<ModuleService, string>(this, ModuleConstants.MODULE_USER_COMMAND_RESPONSE, response);
                }
                return;
            }

            // Any other reply is taken as ID or log data.
            await AddToCommand(bcd);

            // Advances only when the answer is complete and this is the sequential read rather
            // than a user command. AddToCommand clears _commandMultiple after the last piece of a
            // multi-part Get; download logs keep it set, so they never advance the read.
            if (!_commandMultiple && !UserSentCommand)
            {
                // Cleared so that replies are not taken as data until the next packet is written.
                _didWrite = false;
                _currentCommandIndex++;
                _currentCommandSet = true;
                _tryCount = 0;
                await ReadNextCommand();
            }
        }

        /// <summary>
        /// Add the data contents to the info string building the whole message from multiple.
        /// </summary>
        /// <param name="bcd"></param>
        /// <returns></returns>
        private async Task AddToCommand(BLECharacteristicData bcd)
        {
            // ProcessCommand gives "more" while a multi-part message is still arriving,
            // "commanderror" for an error reply, and otherwise the text to store. Only the last
            // kind has any effect beyond logging.
            string infoAdd = ModuleDataHelper.ProcessCommand(bcd);

            if (!string.Equals(infoAdd, "more"))
            {
                if (string.Equals(infoAdd, "commanderror"))
                {
                    SystemLog.Instance.Error("ModuleService " + _currentCommand.ToString() + " = [" + infoAdd + "]");
                }
                else
                {
                    // Cancels the read's token; the ID-read timeout itself is decided in
                    // WaitForCommand by _currentCommandSet and the index.
                    _waitCancelToken?.Cancel();
                    SystemLog.Instance.Info("ModuleService " + _currentCommand.ToString() + " = [" + infoAdd + "]");
                    if (_commandMultiple)
                    {// commandmultiple is true for faults, startup, triplogs, gets SN, software calibration ids
                        // Download logs finish here. Completion is sent with the text, and the
                        // engine number is taken as its second space-separated word: a text whose
                        // second word is "2" updates engine 2's fault log timestamp to now.
                        if (_currentCommand == ModuleCommands.DownloadFaultLog ||
                            _currentCommand == ModuleCommands.DownloadStartLog ||
                            _currentCommand == ModuleCommands.DownloadRPMBandLog)
                        {
                            try
                            {
                                MessagingCenter.Send<IModuleService, string>(this, ModuleConstants.MODULE_DOWNLOAD_FAULTS_COMPLETE, infoAdd);
                                var profile = DependencyService.Get<IProfileService>();
                                var engineNumStr = infoAdd.Split(' ')[1];
                                profile.CurrentSession.GetEngineInfo(int.Parse(engineNumStr.Trim())).SetFaultLogTimestamp(DateTimeOffset.UtcNow);
                                _commandMultiple = true;
                                DownloadInProgress = false;
                                SystemLog.Instance.Debug("**** download log set event ***");
                                _commandInProgressEvent.Set();
                            }
                            catch (Exception e)
                            {
                                // A text with fewer than two words or a non-numeric second word
                                // ends up here. The event is then not set and DownloadInProgress
                                // stays true, so the download wait times out.
                                SystemLog.Instance.Debug("**** Error in download log set event ***" + e.Message);
                            }
                        }
                        else
                        {
                            // Other multi-part commands are complete once a full text arrives,
                            // which lets UpdateCurrentCommand advance.
                            _commandMultiple = false;
                        }
                        await Task.Delay(100);
                    }

                    if (_currentCommand != ModuleCommands.DownloadFaultLog &&
                        _currentCommand != ModuleCommands.DownloadRPMBandLog &&
                        _currentCommand != ModuleCommands.DownloadStartLog)
                    {
                        // Do not cache download logs as we do not need to.
                        UpdateModuleData(infoAdd);
                    }

                    if (_currentCommand == ModuleCommands.GetWirelessModuleSerialNumber)
                    {
                        var profile = DependencyService.Get<IProfileService>();
                        var currentProfile = profile.CurrentProfile;
                    }

                    // User commands receive the final text, not the pieces.
                    if (UserSentCommand)
                    {
                        MessagingCenter.Send<ModuleService, string>(this, ModuleConstants.MODULE_USER_COMMAND_RESPONSE, infoAdd);
                    }
                }
            }
        }

        /// <summary>
        /// Update the module data with the info for the current command.
        /// </summary>
        /// <param name="data"></param>
        private void UpdateModuleData(string data)
        {
            // Maps the command to a property by dropping "Get", so GetWirelessModuleSerialNumber
            // sets WirelessModuleSerialNumber. Replace removes every occurrence, and a command
            // with no matching property changes nothing.
            var name = _currentCommand.ToString();
            name = name.Replace("Get", "");
            var info = typeof(IModuleData).GetTypeInfo().DeclaredProperties.Where(item => item.Name == name).FirstOrDefault();

            if (info != null)
            {
                // Stores the raw text, so a matching property must accept a string.
                info.SetValue(_moduleData, data);
            }
        }

        /// <summary>
        /// Called when a descriptor write has completed.
        /// </summary>
        /// <param name="bcd"></param>
        private void OnDescriptorWrite(BLECharacteristicData bcd)
        {
            // Only a descriptor write on the current command's characteristic, while commands are
            // being read, sends the pending packet.
            if (_currentCommandBCI != null)
            {
                if (string.Equals(bcd.UUID, _currentCommandBCI.CharacteristicUUID) && _readingCommands)
                {
                    WriteCurrentCommand();
                }
            }
        }

        /// <summary>
        /// Write a characteristic in the current command string.
        /// </summary>
        private void WriteCurrentCommand()
        {
            // _bleService is assigned when notifications are first enabled, which always happens
            // before any write through this method.
            if (_currentCommandBCI != null)
            {
                _bleService.WriteCharacteristic(_currentCommandBCI);
                // Replies from now on are treated as answers to this packet.
                _didWrite = true;
            }
        }


        /// <summary>
        /// Read the info from the database for the current profile if available.
        /// </summary>
        /// <returns></returns>
        private async Task ReadDBRecord()
        {
            // Falls back to a new blank object, so VerifyRecordData always has something to
            // compare against.
            _moduleDataOld = DependencyService.Get<IProfileService>().CurrentProfile.ModuleData;
            if (_moduleDataOld == null)
            {
                _moduleDataOld = DependencyService.Get<IDataObjectFactory>().CreateModuleData();
            }

            _state = ModuleStates.VerifyModuleData;
            await VerifyModuleIDData();
        }

        /// <summary>
        /// Verify the current info with what is in the database
        /// and set ot flag if we need to update.
        /// </summary>
        /// <returns></returns>
        private async Task VerifyRecordData()
        {
            // Each check runs only while no difference has been found, so the first mismatch among
            // the eight fields decides; for example, a new MainAppVersion marks the data for
            // saving and the later fields are not compared.
            if (_moduleDataOld != null)
            {
                if (!_updateData && _moduleData.WirelessModuleSerialNumber != _moduleDataOld.WirelessModuleSerialNumber)
                {
                    _updateData = true;
                }

                if (!_updateData && _moduleData.WirelessModuleHardwareVersion != _moduleDataOld.WirelessModuleHardwareVersion)
                {
                    _updateData = true;
                }

                if (!_updateData && _moduleData.MainAppVersion != _moduleDataOld.MainAppVersion)
                {
                    _updateData = true;
                }

                if (!_updateData && _moduleData.BootloaderVersion != _moduleDataOld.BootloaderVersion)
                {
                    _updateData = true;
                }

                if (!_updateData && _moduleData.WirelessModuleSoftwareID != _moduleDataOld.WirelessModuleSoftwareID)
                {
                    _updateData = true;
                }

                if (!_updateData && _moduleData.WirelessModuleCalibrationID != _moduleDataOld.WirelessModuleCalibrationID)
                {
                    _updateData = true;
                }

                if (!_updateData && _moduleData.RadioModel != _moduleDataOld.RadioModel)
                {
                    _updateData = true;
                }

                if (!_updateData && _moduleData.RadioVersion != _moduleDataOld.RadioVersion)
                {
                    _updateData = true;
                }
            }
            else
            {
                _updateData = true;
            }

            _state = ModuleStates.UpdateModuleData;

            await VerifyModuleIDData();
        }

        /// <summary>
        /// Update the module data in the database if needed.
        /// </summary>
        /// <returns></returns>
        private async Task UpdateModuleData()
        {
            // A failed save is only logged and the read still completes; the reported result comes
            // from _moduleDataRead, not from the save.
            if (_updateData)
            {
                try
                {
                    DependencyService.Get<IProfileService>().SetModuleData(_moduleData);
                    SystemLog.Instance.Info("ModuleData Updated");
                }
                catch (Exception e)
                {
                    SystemLog.Instance.Error($"{nameof(ModuleService)}.{nameof(UpdateModuleData)} : {e.Message}");
                }
            }
            _state = ModuleStates.Completed;

            await VerifyModuleIDData();
        }

        /// <summary>
        /// Send the completion message of the read of the module info.
        /// </summary>
        private void SendCompleteMessage()
        {
            // Payload is "True" or "False" from bool.ToString.
            MessagingCenter.Send<IModuleService, string>(this, ModuleConstants.MODULE_VERIFY_ID_COMPLETE, _moduleDataRead.ToString());
        }

        //-------------------------------------------
        #region Public Module Commands
        public bool ExecuteUserCommand(ModuleCommands command, byte? c1, byte? c2, byte? c4 = null, uint? c5 = null, int responseTime = 1000)
        {
            // Runs one command and blocks the calling thread until a handler sets the event or
            // responseTime ms pass, returning true only in the first case. The zero-wait TryEnter
            // rejects a second caller at once with false instead of queueing it. Monitor is
            // reentrant, so a thread that already holds the lock, as in DownloadLog, gets in.
            var lockTaken = false;
            var processCompleted = false;

            try
            {
                Monitor.TryEnter(_commandLock, 0, ref lockTaken);
                 
                if (!lockTaken)
                {
                    //Command is in progress, reject the incoming metric request
                    SystemLog.Instance.Debug("**** Waiting on Current Command failed: ****" + _currentCommand.ToString());
                    processCompleted = false;
                  
                }
                else
                {
                    // Reset before sending, so a signal left over from an earlier reply cannot end
                    // this wait early.
                    _commandInProgressEvent.Reset();

                    ExecuteModuleCommand(command, c1, c2, c4, c5);

                    SystemLog.Instance.Debug("**** Current Command in execution : ****" + _currentCommand.ToString());

                    // A reply that sets the event before WaitOne starts is still seen, because a
                    // ManualResetEvent stays signalled.
                    var signalled = _commandInProgressEvent.WaitOne(responseTime, false);

                    if (!signalled)
                    {
                        SystemLog.Instance.Debug("**** Current Command failed to respond: ****" + _currentCommand.ToString());
                    }
                    else
                    {
                        processCompleted = true;
                    }
                }

                return processCompleted;

               
            }
            catch (Exception e)
            {
                SystemLog.Instance.Debug("Exception in usercommandExecution :  " + e.Message);
                processCompleted = false;
                return processCompleted;
            }
            
            finally
            {
             
                // Released only if taken, so a rejected caller never exits a lock it does not
                // hold.
                if (lockTaken)
                {
                    Monitor.Exit(_commandLock);
                }

            }
        }

        /// <summary>
        /// Execute a bluetooth command.
        ///
        /// Send the command packet to the module.
        /// 
        /// </summary>
        /// <param name="command"></param>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <param name="c4"></param>
        /// <param name="c5"></param>
        public void ExecuteModuleCommand(ModuleCommands command, byte? c1, byte? c2, byte? c4 = null, uint? c5 = null)
        {
            // The packet is the command byte followed by each non-null argument in order, so
            // positions shift when one is left out: BroadcastData with c1 null and c2 0x01 gives
            // [command, 0x01]. c5 adds four bytes in BitConverter's platform byte order; for
            // example, c1 5 and c5 1 give [command, 5, 1, 0, 0, 0] on a little-endian device.
            List<byte> bytes = new List<byte>();

            bytes.Add(Convert.ToByte(command));
            if (c1 != null)
            {
                bytes.Add((byte)c1);
            }
            if (c2 != null)
            {
                bytes.Add((byte)c2);
            }
            if (c4 != null)
            {
                bytes.Add((byte)c4);
            }
            if (c5 != null)
            {
                bytes.AddRange(BitConverter.GetBytes((uint)c5));
            }

            BLECharacteristicInfo bci = new BLECharacteristicInfo();

            bci.ServiceUUID = _gattServiceInfo.Uuid;
            // Always the first characteristic of the service.
            bci.CharacteristicUUID = _gattServiceInfo.Characteristics[0].Uuid;
            bci.DescriptorUUID = _characteristicDescriptorUUID;
            bci.Data = bytes.ToArray();
            bci.Notify = true;
            // Set before the write, so any reply is matched to this command.
            _currentCommand = command;
            _currentCommandBCI = bci;
            _readingCommands = true;

            // Only set the notification indication once.
            if (_setNotificationIndicate)
            {
                // The first command after a reset only enables notifications. Its packet is
                // written from OnDescriptorWrite, which needs _readingCommands, set just above.
                _bleService = DependencyService.Get<IBLEService>();
                _bleService.SetCharacteristicNotification(bci, true);
                _setNotificationIndicate = false;
            }
            else
            {
                WriteCurrentCommand();
            }
        }

        /// <summary>
        /// Execute the DFM commands (PRND, Rated Speed, Rated Temp, Rated Throttle).
        /// </summary>
        /// <param name="command"></param>
        /// <param name="engine"></param>
        /// <param name="request"></param>
        /// <param name="function"></param>
        /// <param name="lsb"></param>
        /// <param name="msb"></param>
        public void ExecuteDFMCommand(ModuleCommands command, byte engine, byte request, byte function, byte lsb, byte msb)
        {
            // Same send path with a fixed six-byte packet: command, engine, request, function,
            // then the value's low and high bytes, e.g. 0x1234 as lsb 0x34 and msb 0x12.
            List<byte> bytes = new List<byte>();
            bytes.Add(Convert.ToByte(command));
            bytes.Add(engine);
            bytes.Add(request);
            bytes.Add(function);
            bytes.Add(lsb);
            bytes.Add(msb);

            BLECharacteristicInfo bci = new BLECharacteristicInfo();

            bci.ServiceUUID = _gattServiceInfo.Uuid;
            bci.CharacteristicUUID = _gattServiceInfo.Characteristics[0].Uuid;
            bci.DescriptorUUID = _characteristicDescriptorUUID;
            bci.Data = bytes.ToArray();
            bci.Notify = true;
            _currentCommand = command;
            _currentCommandBCI = bci;
            _readingCommands = true;

            // Only set the notification indication once
            if (_setNotificationIndicate)
            {
                _bleService = DependencyService.Get<IBLEService>();
                _bleService.SetCharacteristicNotification(bci, true);
                _setNotificationIndicate = false;
            }
            else
            {
                WriteCurrentCommand();
            }
        }

        // Turn on the broadcasting if supported by module.
        public async Task TurnOnBroadCasting()
        {
            // Sends [BroadcastData, 0x01] and, on failure, retries after 500 ms up to three times
            // by recursion, so four sends in all. After the fourth failure the counter resets, the
            // error goes to App Center Crashes and the BLE link is disconnected.
            _broadcastOn = true;
            _broadcastOnSuccess = false;
            SystemLog.Instance.Debug("Turn On broadcasting");
            var success = ExecuteUserCommand(ModuleCommands.BroadcastData, null, 0x01);
            if (!success)
            {
                await Task.Delay(500);
                SystemLog.Instance.Debug("Turn On broadcasting FAILED, **** Send BROADCAST ON again");

                if (_reBroadcast < 3)
                {
                    _reBroadcast++;
                    await TurnOnBroadCasting();
                }
                else
                {
                    _reBroadcast = 0;
                    Crashes.TrackError(new Exception("TurnOn broadcasting FAILED after 3 retries, Disconnect and try again"));
                    await _bleService.Disconnect(false, false);
                }

            }
            else
                _reBroadcast = 0;

            // Each level of the recursion clears it after its inner call returns.
            _broadcastOn = false;
        }

        // Turn off the broadcasting if supported by module.
        public async Task TurnOffBroadCasting()
        {
            // Sends [BroadcastData, 0x00]. A failure retries only while _reBroadcast is below 1,
            // and there is no disconnect.
            _broadcastOff = true;
            _broadcastOffSuccess = false;
            SystemLog.Instance.Debug("Turn Off broadcasting");
            var success = ExecuteUserCommand(ModuleCommands.BroadcastData, null, 0x00);
            if (!success)
            {
                await Task.Delay(500);

                SystemLog.Instance.Debug("Turn Off broadcasting FAILED, **** Send BROADCAST OFF again");

                if (_reBroadcast < 1)
                {
                    _reBroadcast++;
                    await TurnOffBroadCasting();
                }

            }
            else
                _reBroadcast = 0;

            _broadcastOff = false;
        }

        // Get the current page.
        public async Task GetCurrentPage()
        {
            // The reply updates _currentPageId in UpdateCurrentCommand. One retry follows after
            // 500 ms, and the retry's result is not checked.
            SystemLog.Instance.Debug("*************Get Current Page :**********");
            ModuleCommands command = ModuleCommands.GetCurrentPage;
            var success = ExecuteUserCommand(command, null, null, null, null);
            if (!success)
            {
                await Task.Delay(500);
                ExecuteUserCommand(command, null, null, null, null);
            }
            await Task.Delay(10);
        }

        // Set the module current page.
        public async Task<bool> SetCurrentPage(int pageId, bool isInit = false)
        {
            SystemLog.Instance.Debug("*************Set Current Page :**********" + pageId.ToString());
            ModuleCommands command = ModuleCommands.SetCurrentPage;
            // Stored before sending for the reply handler. The byte cast keeps only the low 8
            // bits, so 256 would be sent as 0.
            _currentPageId = pageId;
            _isInit = isInit;
            var success = ExecuteUserCommand(command, (byte)pageId, null, null, null);
            if (!success)
            {
                await Task.Delay(500);
                // Returns the first attempt's result, or the retry's after 500 ms.
                return ExecuteUserCommand(command, (byte)pageId, null, null, null);
            }
            return success;
        }

        // Save the page configuration
        public async Task SavePageConfig()
        {
            SystemLog.Instance.Debug("*************Save Page Config :**********");
            ModuleCommands command = ModuleCommands.SaveAllConfigPages;
            // Sends SaveAllConfigPages with argument 0x01 and always pauses 500 ms afterwards,
            // success or not.
            var success = ExecuteUserCommand(command, 0x01, null, null, null);
            if (!success)
            {
                await Task.Delay(500);
                ExecuteUserCommand(command, 0x01, null, null, null);
            }
            await Task.Delay(500);
        }

        // Get default page configs.
        public async Task GetDefaultPageConfig(int minPageId, int maxPageId = 0)
        {
            SystemLog.Instance.Debug("*************Read Default Page Config :**********" + minPageId.ToString());
            // Stores the range for the reply handler. It then sends [ReadPageChannelIDs, min, 1]
            // for one page with a 2.5 s wait, or [ReadPageChannelIDs, min, max, 1] for a range
            // with 2.7 s, each retried once. SetupSensorPages asks for 0 to 5.
            _minPageId = minPageId;
            _maxPageId = maxPageId;
            ModuleCommands command = ModuleCommands.ReadPageChannelIDs;

            if (maxPageId == 0)
            {
                if (!ExecuteUserCommand(command, (byte)minPageId, 1, null, null, responseTime: 2500))
                {
                    ExecuteUserCommand(command, (byte)minPageId, 0x01, null, null, responseTime: 2500);
                }
            }
            else
            {
                var success = ExecuteUserCommand(command, (byte)minPageId, (byte)maxPageId, 0x01, responseTime: 2700);
                if (!success)
                {
                    ExecuteUserCommand(command, (byte)minPageId, (byte)maxPageId, 0x01, responseTime: 2700);
                }
            }

            await Task.Delay(10);
        }


        /// <summary>
        /// Execute a module reboot command.
        /// </summary>
        /// <returns></returns>
        public async Task RebootModule()
        {
            // Goes around ExecuteUserCommand: no lock and no wait for a reply, just a 100 ms pause
            // after sending.
            ExecuteModuleCommand(ModuleCommands.RebootModule, 0x01, null, null, null);
            await Task.Delay(100);
        }

        private List<SensorPage> GetProfileSensorPages()
        {
            // Returns an empty list when the session has no active sensors or the JSON fails to
            // parse.
            List<SensorPage> sensorPages = new List<SensorPage>();

            if (!string.IsNullOrEmpty(DependencyService.Get<IProfileService>()?.CurrentSession?.ActiveSensors))
            {
                try
                {
                    sensorPages = (List<SensorPage>)JsonConvert.DeserializeObject(DependencyService.Get<IProfileService>().CurrentSession.ActiveSensors, typeof(List<SensorPage>));
                }
                catch (Exception e)
                {
                    SystemLog.Instance.Error("ModuleService.GetProfileSensorPages failure to parse active sensor [" + DependencyService.Get<IProfileService>().CurrentSession.ActiveSensors + "] error: " + e.Message);
                }
            }

            return sensorPages;
        }


        public void LogDownloadCompleted()
        {
            // Setup clears this flag again.
            ConnectionDataReadComplete = true;
            MessagingCenter.Send<IModuleService>(this, ModuleConstants.MODULE_DOWNLOAD_RPMBANDS_COMPLETE);
        }

        /// <summary>
        /// Query the module for pages and sensors and validate the database. Send a command to setup the pages on the HUD.
        /// </summary>
        /// <returns></returns>
        private async Task SetupSensorPages()
        {
            // Unsubscribed first, so the message triggers this only once per Setup.
            MessagingCenter.Unsubscribe<IEngineService>(this, "SetupSensorPages");
            List<SensorPage> sensorPages = GetProfileSensorPages();

            // With stored pages, the module's page is read and compared with the first stored
            // page: a difference adopts the stored page id, while a match reports
            // MODULE_SET_PAGE_COMPLETE at once. Without stored pages, page 0 is used. In both
            // cases the page is then set on the module and the defaults for pages 0 to 5 are read.
            if (sensorPages.Any())
            {
                // restore the current page config on connection/reconnection
                await GetCurrentPage();
                await Task.Delay(10);

                // Falls back to 0 when there is no first page.
                var storedPageId = sensorPages?.FirstOrDefault()?.PageId ?? 0;
                if (_currentPageId != storedPageId)
                {
                    _currentPageId = storedPageId;
                }
                else
                {
                    MessagingCenter.Send<IModuleService, ModuleSetPageArgs>(this, ModuleConstants.MODULE_SET_PAGE_COMPLETE, new ModuleSetPageArgs(_currentPageId, true));
                }
            }
            else
            {
                _currentPageId = 0;
            }

            if (_currentPageId != -1)
            {
                await SetCurrentPage(_currentPageId, true);
                await Task.Delay(10);
            }

            await GetDefaultPageConfig(0, 5);
            await Task.Delay(10);
        }

        /// <summary>
        /// Set at the start of DownloadLog and cleared in AddToCommand when a log text completes.
        /// </summary>
        public bool DownloadInProgress { get; set; } = false;
        public async Task DownloadLog(ModuleCommands command, int engine)
        {
            DownloadInProgress = true;
            MessagingCenter.Send<IModuleService>(this, ModuleConstants.MODULE_DOWNLOAD_IN_PROGRESS);

            SystemLog.Instance.Debug("*************Download :**********" + command.ToString());

            // New token for this download, cancelled in AddToCommand on completion.
            _waitCancelToken = new CancellationTokenSource();

            // The result is true when a response released the wait in time. False means the
            // 8-second wait expired, and completion is then sent with the constant
            // itself as the payload. The wait runs off the caller's thread: callers on the BLE
            // callback thread would otherwise hold back the very replies it waits for. A download
            // chained from the end of the previous one (OnLogCompleted) waits for that one to let
            // go of the command lock instead of being turned away.
            var responded = await Task.Run(() => { lock (_commandLock) { return ExecuteUserCommand(command, (byte)FaultHelper.GetFaultEnginePosition(engine), 0x01, null, null, responseTime: 8000); } });

            if (!responded)
            {
                MessagingCenter.Send<IModuleService, string>(this, ModuleConstants.MODULE_DOWNLOAD_FAULTS_COMPLETE, ModuleConstants.MODULE_DOWNLOAD_FAULTS_COMPLETE);
            }

            // Resets _commandMultiple from whatever _currentCommand holds now.
            CheckForMultipleMessage();

            // The next command re-enables notifications and waits for the descriptor write before
            // sending.
            _setNotificationIndicate = true;

            await Task.Delay(10);
        }



        #endregion
    }
}
