/*
 * Requests two user variables, active engines and changed engines, over Bluetooth LE and reports
 * each parsed answer through an event. A Check method stores the request in shared fields, asks
 * for notification to be enabled and then waits, retrying on a timer. The descriptor-write
 * callback triggers the actual request write, and only notifications after that write are parsed.
 * Both checks share the same flags, counters, token and stored request, so starting one while the
 * other is pending replaces the earlier request. The seen-engine count is read from the current
 * profile session once, when the helper is built.
 */
namespace MobileDiagnosticApp.Core.Services.Helpers
{
    using MobileDiagnosticApp.Core.Contracts;
    using MobileDiagnosticApp.Core.Models.BLE;
    using MobileDiagnosticApp.Core.Models.Engine;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    /// <summary>
    /// Class to help with reading CAN data.
    /// </summary>
    public class CANDataHelper
    {
        private GATTService _serviceInfo;
        private string _descriptorUUID;

        /// <summary>
        /// The constructor always replaces this: GetEngineCount assigns 0 to 4, or 0 on an
        /// exception.
        /// </summary>
        private int _engineCount = 1; // Default to a single engine

        private IBLEService _BLE;

        private const uint ACTIVE_ENGINES_ID = 10000;
        private const uint ENGINE_CHANGED_ID = 4042;

        /// <summary>
        /// While either flag is set, the callbacks and the retry timer treat a request as pending.
        /// The flags are cleared when a result is parsed or when the last retry times out.
        /// </summary>
        private bool _readingActiveEngines = false;
        private bool _readingEngineChanged = false;

        /// <summary>
        /// _didWrite gates parsing, so notifications that come before the request is written are
        /// ignored; _success stops further retries once a result is parsed.
        /// </summary>
        private bool _didWrite = false;
        private bool _success = false;
        private int _tryCount = 0;
        /// <summary>
        /// While set, it doubles the wait, and the result handlers cancel the token but skip
        /// parsing.
        /// </summary>
        private bool _hasMultiplePackets = false;

        private ActiveEngines _activeEngines;
        private ChangedEngines _changedEngines;
        private int _activeEngineCount;

        private BLECharacteristicInfo _userVarCharacteristicInfo;

        private SmartCraftDataItem _activeEnginesSCDataItem;
        private SmartCraftDataItem _engineChangedSCDataItem;

        private CancellationTokenSource _waitCancelToken;

        public CANDataHelper(GATTService serviceinfo, string descriptor, SmartCraftDataItem activeEngines, SmartCraftDataItem engineChanged)
        {
            _serviceInfo = serviceinfo;
            _descriptorUUID = descriptor;

            _activeEnginesSCDataItem = activeEngines;
            _engineChangedSCDataItem = engineChanged;

            GetEngineCount();

            SetupBLE();
        }

        #region Exposed Methods

        public async Task CheckActiveEngines()
        {
            SystemLog.Instance.Debug("CANHelper Check Active Engines");

            _readingActiveEngines = true;
            _didWrite = false;
            _success = false;
            _tryCount = 0;

            _waitCancelToken = new CancellationTokenSource();

            // Write Active engines UserVar id
            List<byte> listData = new List<byte>();
            // The request is the id as two bytes in machine order followed by a zero length byte;
            // for 10000 (0x2710) a little-endian device sends 10 27 00.
            listData.AddRange(BitConverter.GetBytes((ushort)ACTIVE_ENGINES_ID));
            listData.Add(0); // Zero Length

            BLECharacteristicInfo bci = BluetoothHelper.BuildBCI(_serviceInfo);
            bci.Data = listData.ToArray();
            bci.DescriptorUUID = _descriptorUUID;
            bci.Notify = true;

            // The callbacks match incoming UUIDs against this stored request and write its Data
            // once the descriptor write arrives.
            _userVarCharacteristicInfo = bci;

            // The task completes only when the waits finish: after one full delay even if a reply
            // comes sooner, or after the third timeout.
            await ReadUserVar();
        }

        public delegate void CANDataChecked(object sender, CANDataEventArgs e);
        public event CANDataChecked CANDataCheck;

        public async Task CheckEngineChanged()
        {
            SystemLog.Instance.Debug("CANHelper Check Engine Changed");

            _readingEngineChanged = true;
            _didWrite = false;
            _success = false;
            _tryCount = 0;

            _waitCancelToken = new CancellationTokenSource();

            // Write Engine changed UserVar id
            List<byte> listData = new List<byte>();
            // Same layout as the active-engines request; 4042 gives CA 0F 00 on a little-endian
            // device.
            listData.AddRange(BitConverter.GetBytes((ushort)ENGINE_CHANGED_ID));
            listData.Add(0); // Zero Length

            BLECharacteristicInfo bci = BluetoothHelper.BuildBCI(_serviceInfo);
            bci.Data = listData.ToArray();
            bci.DescriptorUUID = _descriptorUUID;
            bci.Notify = true;

            _userVarCharacteristicInfo = bci;

            await ReadUserVar();
        }

        public delegate void ChangedEnginesChecked(object sender, ChangedEngineEventArgs e);
        public event ChangedEnginesChecked ChangedEnginesCheck;

        #endregion

        #region Private Methods

        private void GetEngineCount()
        {
            try
            {
                IProfileService profile = Xamarin.Forms.DependencyService.Get<IProfileService>();

                // Counts the four Seen flags, so the result ranges from 0 to 4.
                _engineCount =
                (profile.CurrentSession.Engine1Seen ? 1 : 0) +
                (profile.CurrentSession.Engine2Seen ? 1 : 0) +
                (profile.CurrentSession.Engine3Seen ? 1 : 0) +
                (profile.CurrentSession.Engine4Seen ? 1 : 0);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error("CANDataHelper.GetEngineCount Failed to get the number of engines Error: " + ex.Message);
                _engineCount = 0;
            }
        }

        private void SetupBLE()
        {
            // Get BLE Service
            _BLE = Xamarin.Forms.DependencyService.Get<IBLEService>();
        }

        /// <summary>
        /// Each call counts one try and asks for notification to be enabled; the request bytes
        /// themselves are written later, from OnDescriptorWrite.
        /// </summary>
        private async Task ReadUserVar()
        {
            if (!_readingActiveEngines && !_readingEngineChanged)
            {
                return;
            }

            if (!_success)
            {
                _tryCount++;
                _BLE.SetCharacteristicNotification(_userVarCharacteristicInfo, true);

                await WaitForUserVar(_waitCancelToken.Token);
            }
        }

        private async Task WaitForUserVar(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                SystemLog.Instance.Info("UserVar Timeout Cancelled before start");
            }

            // Task.Delay does not take the token, so cancelling from a result handler doesn't
            // shorten the wait; retries stop because _success becomes true or the flags are
            // cleared. The token check above only logs.
            var delay = 3000;
            if (_hasMultiplePackets)
            {
                delay *= 2;
            }

            await Task.Delay(delay);
            if ((_readingActiveEngines || _readingEngineChanged) && !_success)
            {
                // Tries run 1, 2, 3. After the third wait the count is 3, so the helper gives up
                // after about 9 seconds in all and clears both flags without raising either event.
                if (_tryCount < 3)
                {
                    string logMessage = $"***TIMEOUT*** RETRYING ++ ***{_userVarCharacteristicInfo?.Name}***";
                    SystemLog.Instance.Info(logMessage);

                    await ReadUserVar();
                }
                else
                {
                    SystemLog.Instance.Error($"CANDataHelper:{_userVarCharacteristicInfo?.Name} timed out");
                    _readingActiveEngines = false;
                    _readingEngineChanged = false;
                }
            }
        }

        /// <summary>
        /// Method to handle the descriptor write post processing.
        /// </summary>
        /// <param name="bcd">The characteristic data from the descriptor write event.</param>
        public void OnDescriptorWrite(BLECharacteristicData bcd)
        {
            if (!_readingActiveEngines && !_readingEngineChanged)
            {
                return;
            }

            // Only the descriptor write for the stored characteristic, while a check is pending,
            // triggers the request write.
            if (!string.Equals(bcd.UUID, _userVarCharacteristicInfo.CharacteristicUUID))
            {
                return;
            }

            _BLE.WriteCharacteristic(_userVarCharacteristicInfo);
            _didWrite = true;
        }

        public void OnCharacteristicChanged(BLECharacteristicData bcd)
        {
            // The active-engines check takes precedence: when both flags are set, notifications
            // reach only its handler.
            if (_readingActiveEngines)
            {
                if (!string.Equals(bcd.UUID, _userVarCharacteristicInfo.CharacteristicUUID))
                {
                    return;
                }

                if (_readingActiveEngines && _didWrite)
                {
                    GetActiveEnginesResult(bcd);
                }

                return;
            }

            if (_readingEngineChanged)
            {
                if (!string.Equals(bcd.UUID, _userVarCharacteristicInfo.CharacteristicUUID))
                {
                    return;
                }

                if (_readingEngineChanged && _didWrite)
                {
                    GetEngineChangedResult(bcd);
                }
            }
        }

        private void GetActiveEnginesResult(BLECharacteristicData bcd)
        {
            // Cancelling only signals the token; the pending wait still runs until its delay ends.
            _waitCancelToken.Cancel();

            if (!_hasMultiplePackets)
            {
                _readingActiveEngines = false;
                _didWrite = false;

                List<SmartCraftDataItem> userVars = new List<SmartCraftDataItem> { _activeEnginesSCDataItem };

                // ParseUserVar receives a list holding only this item, so a reply carrying any
                // other id finds no matching item.
                string active = BluetoothHelper.ParseUserVar(bcd.Data, userVars);
                _activeEngines = EngineDataHelper.GetActiveEngineCount(active);
                _activeEngineCount = _activeEngines.Count;

                SystemLog.Instance.Debug("*Active Engines = [" + active + "]");

                _tryCount = 0;
                // With _success set, the wait that is still running ends without a retry.
                _success = true;

                CANDataEventArgs e = new CANDataEventArgs
                {
                    NumberOfEngines = _engineCount,
                    ActiveEngineCount = _activeEngineCount,
                    ActiveEngines = _activeEngines
                };
                // Handlers receive the profile's seen-engine count alongside the parsed active
                // engines.
                CANDataCheck?.Invoke(this, e);
            }
        }

        private void GetEngineChangedResult(BLECharacteristicData bcd)
        {
            _waitCancelToken.Cancel();

            if (!_hasMultiplePackets)
            {
                _readingEngineChanged = false;
                _didWrite = false;

                List<SmartCraftDataItem> userVars = new List<SmartCraftDataItem> { _engineChangedSCDataItem };
                string changed = BluetoothHelper.ParseUserVar(bcd.Data, userVars);
                _changedEngines = EngineDataHelper.GetChangedEngines(changed);

                SystemLog.Instance.Debug("*Changed Engines = [" + changed + "]");

                _tryCount = 0;
                _success = true;

                ChangedEngineEventArgs e = new ChangedEngineEventArgs
                {
                    ChangedEngines = _changedEngines
                };

                ChangedEnginesCheck?.Invoke(this, e);
            }
        }
        #endregion
    }

    /// <summary>
    /// Payload of CANDataCheck: NumberOfEngines comes from the profile's seen flags, and the other
    /// two properties come from the parsed reply.
    /// </summary>
    public class CANDataEventArgs
    {
        public int NumberOfEngines { get; set; }
        public int ActiveEngineCount { get; set; }
        public ActiveEngines ActiveEngines { get; set; }
    }

    public class ChangedEngineEventArgs
    {
        public ChangedEngines ChangedEngines { get; set; }
    }
}
