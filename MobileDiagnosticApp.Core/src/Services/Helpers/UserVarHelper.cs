using MobileDiagnosticApp.Core.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Core.Services.Helpers;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Core.Services.Helpers
{
    /// <summary>
    /// Drives one setting at a time over a single characteristic: write the request, wait for the
    /// reply, parse it, move to the next index. Reads and the fuel write share _currentUVchar and
    /// _didWrite, so only one operation can be in flight.
    /// </summary>
    public class UserVarHelper
    {
        #region events

        public delegate void UserVarsRead(object sender, EventArgs e);

        public event UserVarsRead FinishedReadingUserVars;

        public delegate void BadDataDetected(object sender, EventArgs e);

        public event BadDataDetected UserVarBadDataDetected;

        #endregion

        #region Members

        private GATTService _serviceInfo = null;
        private EngineServiceConfig _config = null;
        private IProfileService _profileService = null;

        private readonly string _descriptorUUID = null;

        private SmartCraftData _scData = null;
        private List<SmartCraftDataItem> _generalUserVars = null;
        private Dictionary<int, List<SmartCraftDataItem>> _engineUserVars = null;

        private int _EngineCount = 4;
        private List<SmartCraftDataItem> _workingSet = null;

        private IBLEService _BLE = null;

        private EngineUserVarData _userVarData = null;
        private int _currentUserVarIndex;
        private SmartCraftDataItem _currentUserVar = null;
        private CancellationTokenSource _waitCancelToken = null;

        private bool _readingUserVars = false;
        private bool _readingGeneralUserVars = false;

        private bool _currentUserVarSet = false;
        private int _tryCount = 0;

        private bool _hasMultiplePackets = false;

        private BLECharacteristicInfo _currentUVchar = null;

        // Whether or not we have written the user var char currently.
        private bool _didWrite = false;

        // Whether writes are from UI trying to set UserVar.
        private bool _writingUserVars = false;

        // Whether we need to set Indication on the User Var characteristic each time we want to write.
        // This is what lets us know that we need to follow this up with a second write to get the user vars to update.
        private static bool _setNotificationIndicate = true;

        #endregion

        public UserVarHelper(GATTService serviceinfo, EngineServiceConfig config, SmartCraftData scdata, string descriptorUUID)
        {
            _serviceInfo = serviceinfo;
            _config = config;
            _scData = scdata;
            _descriptorUUID = descriptorUUID;

            _profileService = DependencyService.Get<IProfileService>();

            // default 4 engines.
            _EngineCount = 4;

            // remove, then add for long running app usage.
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED);
            // Unsubscribing first keeps a second helper for the same owner from getting two
            // callbacks per disconnect.
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED, (sender, arg) =>
            {
                CleanupOnDisconnect();
            });

            // Order matters: GetUserVars fills the engine buckets that InitUserVarData creates,
            // and clears _config and _scData afterwards.
            InitUserVarData();
            GetUserVars();
            SetupBLE();
        }

        public void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED);
        }

        private void InitUserVarData()
        {
            _generalUserVars = new List<SmartCraftDataItem>();
            _engineUserVars = new Dictionary<int, List<SmartCraftDataItem>>();

            // Keys 1 to 4 must exist before GetUserVars and BuildWorkingSet index into them;
            // _EngineCount above 4 would throw a KeyNotFoundException.
            for (var i = 1; i < 5; i++)
            {
                var table = new List<SmartCraftDataItem>();
                _engineUserVars.Add(i, table);
            }
        }

        private void GetUserVars()
        {
            if (_config != null)
            {
                try
                {
                    var userVars = new List<SmartCraftDataItem>();
                    foreach (var uvconfig in _config.UserVars)
                    {
                        // Config entries with no matching data item are dropped without notice.
                        var item = _scData.DataItems.Where(di => di.UniversalId == uvconfig.UniversalId).FirstOrDefault();
                        if (item != null)
                        {
                            userVars.Add(item);
                        }
                    }

                    foreach (var item in userVars)
                    {
                        bool found = false;

                        for (var i = 1; i < 5; i++)
                        {
                            // The first digit from 1 to 4 found anywhere in the name wins, so a
                            // name holding several digits goes to the lowest one.
                            if (item.Name.Contains(i.ToString()))
                            {
                                // we know it's 1 or 2 or 3 or 4... so add it to the right engine list.
                                _engineUserVars[i].Add(item);
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            // sort it to the general list.
                            _generalUserVars.Add(item);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure here leaves the lists partly filled; reading goes on with whatever
                    // was sorted.
                    SystemLog.Instance.Info(msg: e.Message);
                }
            }
            _userVarData = new EngineUserVarData();

            // reset on next check
            _config = null;
            // After construction the helper works only from its own lists; the config and data
            // item set can be released.
            _scData = null;
        }

        private void SetupBLE()
        {
            _BLE = DependencyService.Get<IBLEService>();
        }

        public async Task ReadGeneralUserVars()
        {
            await PurgeUserVarReadBuffer();
            SystemLog.Instance.Info("ReadGeneralUserVars");

            _waitCancelToken = new CancellationTokenSource();
            _readingGeneralUserVars = true;
            _currentUserVarIndex = 0;
            _setNotificationIndicate = true;

            // With no general settings nothing is read and FinishedReadingUserVars never fires.
            if (_generalUserVars.Any())
            {
                _workingSet = new List<SmartCraftDataItem>();
                _workingSet.AddRange(_generalUserVars);

                await ReadNextUserVar();
            }
        }

        public async Task ReadAllUserVars()
        {
            await PurgeUserVarReadBuffer();
            SystemLog.Instance.Info("ReadAllUserVars");

            _waitCancelToken = new CancellationTokenSource();
            _readingUserVars = true;
            _currentUserVarIndex = 0;
            // Forces the first request to go through an indication setup, so its descriptor write
            // triggers the actual request write.
            _setNotificationIndicate = true;

            BuildWorkingSet();
            await ReadNextUserVar();
        }

        private void BuildWorkingSet()
        {
            _workingSet = new List<SmartCraftDataItem>();
            // Engine settings come first, in engine order, then general ones; the index in
            // _currentUserVarIndex refers to this order.
            for (int i = 1; i <= _EngineCount; i++)
            {
                var enginevars = _engineUserVars[i];
                _workingSet.AddRange(enginevars);
            }

            if (_generalUserVars.Any())
            {
                _workingSet.AddRange(_generalUserVars);
            }
        }

        private async Task PurgeUserVarReadBuffer()
        {
            SystemLog.Instance.Info("PurgeUserVarReadData");

            // A single zero byte is sent with notification enabling; the 500 ms delay gives the
            // resulting descriptor write time to settle before the next request.
            var data = new List<byte> { 0x00 };
            var bci = BluetoothHelper.BuildBCI(_serviceInfo);
            bci.Data = data.ToArray();

            bci.DescriptorUUID = _descriptorUUID;
            bci.Notify = true;
            // set indication...will trigger ondescriptorwrite.
            SetUserVarIndication(bci);

            await Task.Delay(500);
        }

        private async Task ReadNextUserVar()
        {
            if (_readingUserVars || _readingGeneralUserVars)
            {
                if (_currentUserVarIndex < _workingSet.Count)
                {
                    _currentUserVar = _workingSet[_currentUserVarIndex];
                    SystemLog.Instance.Info("UserVarHelper ReadNextUserVar : _currentUserVar=" + _currentUserVar.Name);
                    _currentUserVarSet = false;

                    // Counts attempts for the current setting and is cleared only on success, so
                    // three timeouts in a row lead to a disconnect.
                    _tryCount++;

                    // write what user var you would like to read. - i.e Software Id 1
                    SetToReadCurrentUserVar();

                    // Waits for 3 seconds. If we get there and still have not received the User Var back, we try again.
                    await WaitForUserVar(_currentUserVarIndex, _waitCancelToken.Token);
                }
                else
                {
                    if (_readingUserVars)
                    {
                        _readingUserVars = false;
                        // UpdateBoatProfile always returns true, so the event always fires after a
                        // full read.
                        if (UpdateBoatProfile())
                        {
                            FinishedReadingUserVars(this, new EventArgs());
                        }
                    }
                    else if (_readingGeneralUserVars)
                    {
                        _readingGeneralUserVars = false;
                        FinishedReadingUserVars(this, new EventArgs());
                    }
                }
            }
        }

        private void SetToReadCurrentUserVar()
        {
            if (_currentUserVar != null)
            {
                var data = new List<byte>();
                // mda user var id header
                data.AddRange(BitConverter.GetBytes((UInt16)(_currentUserVar.UniversalId)));

                // add read(0)|write(1) byte in here.
                data.Add(0x00);

                var bci = BluetoothHelper.BuildBCI(_serviceInfo);
                bci.Data = data.ToArray();

                // descritpor UUID is the 'enable/disable notification' int.
                bci.DescriptorUUID = _descriptorUUID;
                bci.Notify = true;
                _currentUVchar = bci;

                // If setting Indicate (changing the notification type)
                if (_setNotificationIndicate)
                {
                    // The request is written later from OnDescriptorWrite once the indication is
                    // set, not here.
                    SetUserVarIndication(bci);
                    _setNotificationIndicate = false;
                }
                else
                {
                    WriteCurrentUserVar();
                }
            }
        }

        private async Task WaitForUserVar(int currentIndex, CancellationToken token)
        {
            // Cancellation is only logged; the timeout wait still runs and the checks after it
            // decide the outcome.
            if (token.IsCancellationRequested)
            {
                SystemLog.Instance.Info("UserVar Timeout Cancelled before start");
            }

            var thisIndex = currentIndex;
            var delay = 3000;
            if (_hasMultiplePackets)
            {
                // 3000 ms for a single packet, 6000 ms while a multi-packet reply is being
                // gathered.
                delay = delay * 2;
            }
            await Task.Delay(delay);

            if (_readingUserVars || _readingGeneralUserVars)
            {
                // Both checks are needed: a reply may have arrived, or the index may have moved on
                // to a later setting whose own wait is running.
                if (!_currentUserVarSet && _currentUserVarIndex == thisIndex)
                {
                    if (_tryCount < 3)
                    {
                        if (_BLE.IsModuleConnected)
                        {
                            var message = "***TIMEOUT*** RETRYING ++ ***" + _currentUserVar.Name + "***";
                            SystemLog.Instance.Info(message);

                            // A retry starts again with an indication so the descriptor write
                            // triggers the request write.
                            _setNotificationIndicate = true;

                            await Task.Delay(500);
                            await PurgeUserVarReadBuffer();
                            await ReadNextUserVar();
                        }
                    }
                    else
                    {
                        var message = "***RETRY COUNT EXCEEDED***  ++ ***" + _currentUserVar.Name + "*** DISCONNECTING!";
                        SystemLog.Instance.Info(message);

                        if (_BLE.IsModuleConnected)
                        {
                            // When the retry limit is hit and the module is already gone, nothing
                            // else happens and the read stays flagged as running until
                            // CleanupOnDisconnect.
                            await _BLE.Disconnect(true, true);
                        }
                    }
                }
            }
        }

        private void SetUserVarIndication(BLECharacteristicInfo bci)
        {
            _BLE.SetCharacteristicNotification(bci, true);
        }

        public void OnDescriptorWrite(BLECharacteristicData bcd)
        {
            // Only listen if this is for us.
            if (_currentUVchar != null && string.Equals(bcd.UUID, _currentUVchar.CharacteristicUUID))
            {
                // Ignores descriptor writes when no read or write is under way, such as the buffer
                // purge outside a read.
                if (_readingUserVars || _readingGeneralUserVars || _writingUserVars)
                {
                    WriteCurrentUserVar();
                }
            }
        }

        private void WriteCurrentUserVar()
        {
            if (_currentUVchar != null)
            {
                SystemLog.Instance.Info("UserVarHelper.WriteCurrentUserVar : name=" + _currentUVchar.Name + " ServiceUUID=" + _currentUVchar.ServiceUUID + " CharacteristicUUID=" + _currentUVchar.CharacteristicUUID + " data=" + BitConverter.ToString(_currentUVchar.Data));

                // Write the Data
                _BLE.WriteCharacteristic(_currentUVchar);

                // flag as written until we get the characteristic change, which should contain the put response.
                _didWrite = true;
            }
        }

        public async Task OnCharacteristicChanged(BLECharacteristicData bcd)
        {
            SystemLog.Instance.Info("UserVarHelper.OnCharacteristicChanged beforeDataCheck : bcd.Data=" + BitConverter.ToString(bcd.Data));

            BluetoothHelper.CheckData(bcd);

            // Only listen if this is for us.
            if (_currentUVchar != null && string.Equals(bcd.UUID, _currentUVchar.CharacteristicUUID))
            {
                if (_readingUserVars || _readingGeneralUserVars)
                {
                    // Replies that come before our own write, such as leftovers from the purge,
                    // are ignored.
                    if (_didWrite)
                    {
                        CheckUserVarLength(bcd.Data);
                        SystemLog.Instance.Info("UserVarHelper.OnCharacteristicChanged : bcd.Status=" + bcd.Status + ", bcd.UUID=" + bcd.UUID + ", bcd.Data=" + BitConverter.ToString(bcd.Data));

                        await UpdateCurrentUserVar(bcd);
                        return;
                    }
                }

                if (_writingUserVars)
                {
                    if (_didWrite)
                    {
                        VerifyUserVarWrite(bcd);
                    }
                }

            }
        }

        // Checks to see if we have another packet to wait on.
        // The data bytes will be 20 bytes long.
        private void CheckUserVarLength(byte[] data)
        {
            // Layout: 2 bytes id, 1 type, 1 offset, 2 length at bytes 4 to 5, then the value; 20
            // bytes is the largest single packet. Example: length 30 gives 36 bytes, so a full
            // 20-byte packet means more will follow.
            if (data.Length > 6)
            {
                // the length of the userval is in bytes 4-5
                var packetLength = BitConverter.ToUInt16(data, 4);

                // uservarid + packetType + PacketLength + PacketOffset +- packetLength
                if (6 + packetLength > 20) // bigger than the single ble packet will hold
                {
                    if (data.Length == 20) // there are more to come. when data length != 20, there should be no more responses.
                    {
                        _hasMultiplePackets = true;
                    }
                }
            }
        }

        private async Task UpdateCurrentUserVar(BLECharacteristicData bcd)
        {
            await AddToEngineUserVar(bcd);

            // While more packets are expected the index stays put, so the next notification is for
            // the same setting.
            if (!_hasMultiplePackets)
            {
                // reset it
                _didWrite = false;

                // increment this for the next run...
                _currentUserVarIndex++;

                // flag from retries.
                _currentUserVarSet = true;

                // reset retry counter
                _tryCount = 0;

                await ReadNextUserVar();
            }
        }

        private async Task AddToEngineUserVar(BLECharacteristicData bcd)
        {
            var parsedUserVar = BluetoothHelper.ParseUserVar(bcd.Data, _workingSet);

            if (string.Equals(parsedUserVar, "more"))
            {
                var msg = "UserVar " + _currentUserVar.Name + " Wait for more packets.";
                SystemLog.Instance.Info(msg);
            }
            else if (string.Equals(parsedUserVar, UserVarResponse.OutofOrder.ToString()))
            {
                BadorMissingDataDetected();
            }
            else if (string.Equals(parsedUserVar, UserVarResponse.WrongSize.ToString()))
            {
                BadorMissingDataDetected();
            }
            else
            {
                // Need to do this here.
                // otherwise we'll interupt the possiblility that multiple ble packets are needed to get the value
                // and on larger user var counts, this can be common....
                _waitCancelToken.Cancel();

                var msg = "UserVar " + _currentUserVar.Name + " ***SUCCESS** = [" + parsedUserVar + "]";
                SystemLog.Instance.Info(msg);

                if (_hasMultiplePackets)
                {
                    _hasMultiplePackets = false;

                    await Task.Delay(100);
                }

                // throw it to the engine data. use reflection to be able to loop
                // through, set properties etc.
                await Task.Delay(100);
                UpdateEngineUserVarData(parsedUserVar);
            }
        }

        /// <summary>
        /// This method is specific to Engine User Vars.
        /// </summary>
        /// <param name="value"></param>
        private void UpdateEngineUserVarData(string value)
        {
            // The name without spaces must match an EngineUserVarData property, e.g. "Fuel
            // Onboard" becomes FuelOnboard; names with no match are read but not stored.
            var prop = _currentUserVar.Name.Replace(" ", "");

            var engineUVProperty = typeof(EngineUserVarData).GetTypeInfo().DeclaredProperties.
                Where(item => item.Name == prop).
                FirstOrDefault();

            if (engineUVProperty != null)
            {
                if (prop.Equals("FuelOnboard"))
                {
                    // Fuel on board is returned as a double, but behaves like an Int32. 
                    if (double.TryParse(value, out double result))
                    {
                        // Convert to int equvilent.
                        engineUVProperty.SetValue(_userVarData, Convert.ChangeType(result, typeof(Int32)));
                    }


                }
                else
                {
                    // An empty software id aborts the whole read and starts over through the
                    // bad-data event.
                    if (prop.Contains("SoftwareId") && value.Length == 0)
                    {
                        BadorMissingDataDetected();
                        return;
                    }

                    engineUVProperty.SetValue(_userVarData, value);
                }
            }
        }

        /// <summary>
        /// In this case we reset current user var index, clear our the EngineUserVarData and pop the error message.
        /// </summary>
        private void BadorMissingDataDetected()
        {
            // Log this, then restart.
            SystemLog.Instance.Error("UserVarHelper.BadDataDetected : Bad or Missing SoftwareID. Starting over. Msg: ");
            // Stopping both flags makes the pending timeout do nothing, so no retry or disconnect
            // follows; the caller must start a new read.
            _readingUserVars = false;
            _readingGeneralUserVars = false;
            _currentUserVarIndex = 0;
            _userVarData = new EngineUserVarData();

            // Throws a NullReferenceException when nobody has subscribed.
            UserVarBadDataDetected(this, new EventArgs());
        }
        private void CleanupOnDisconnect()
        {
            SystemLog.Instance.Info("UserVarHelper.CleanupOnDisconnect : Resetting working state.");

            _readingUserVars = false;
            _readingGeneralUserVars = false;
            // _tryCount and _hasMultiplePackets are not reset here and carry over into the next
            // read.
            _currentUserVarIndex = 0;
        }

        /// <summary>
        /// If this call was issued by service, we want it to update the boat profile.
        /// </summary>
        /// <returns></returns>
        private bool UpdateBoatProfile()
        {
            _profileService.SetSoftwareIds(_userVarData.Engine1SoftwareId, _userVarData.Engine2SoftwareId, _userVarData.Engine3SoftwareId, _userVarData.Engine4SoftwareId);

            // Calibration ID tracking.
            _profileService.SetCalibrationIds(_userVarData.Engine1CalibrationId, _userVarData.Engine2CalibrationId, _userVarData.Engine3CalibrationId, _userVarData.Engine4CalibrationId);
            // The trailing true is passed through to the profile service unchanged; any serial
            // number that fails the check is saved as null.
            _profileService.SetSerialNumbers(SanitizeSerialNumberData(_userVarData.Engine1SerialNumber), SanitizeSerialNumberData(_userVarData.Engine2SerialNumber), SanitizeSerialNumberData(_userVarData.Engine3SerialNumber), SanitizeSerialNumberData(_userVarData.Engine4SerialNumber), true);
            SystemLog.Instance.Debug("Boat Profile updated:SoftwareId");
            SystemLog.Instance.Debug("Boat Profile updated:IsSetupComplete");

            return true;
        }

        private void VerifyUserVarWrite(BLECharacteristicData bcd)
        {
            // reset for next value.
            _didWrite = false;

            // reset it...
            _writingUserVars = false;
        }

        public void WriteToFuelOnBoard(decimal data)
        {
            // Only general settings are searched; when none is named "Fuel Onboard", item is null
            // and no write is sent.
            var item = GetUserVar("Fuel Onboard");

            // we currently dont support concurrent read in the write section...
            _currentUserVar = item;
            _writingUserVars = true;
            // The fuel write goes straight to the characteristic, with no indication setup first.
            _setNotificationIndicate = false;

            SetToWriteCurrentUserVar(data.ToString(), item, DataType.Decimal);
        }

        private SmartCraftDataItem GetUserVar(string name)
        {
            foreach (var item in _generalUserVars)
            {
                if (string.Equals(item.Name, name))
                {
                    return item;
                }
            }

            return null;
        }


        private void SetToWriteCurrentUserVar(string towrite, SmartCraftDataItem item, DataType type)
        {
            if (_currentUserVar != null)
            {
                var data = new List<byte>();
                // uservar id header
                data.AddRange(BitConverter.GetBytes((UInt16)(_currentUserVar.UniversalId)));

                // add read(0)|write(1) byte in here.
                data.Add(0x01);

                // assumes the value put in is numeric
                data.AddRange(BluetoothHelper.ParseUserVarEntry(item, towrite, type));

                var bci = BluetoothHelper.BuildBCI(_serviceInfo);
                bci.Data = data.ToArray();

                // descritpor UUID is the 'enable/disable notification' int.
                bci.DescriptorUUID = _descriptorUUID;
                bci.Notify = true;
                _currentUVchar = bci;

                // If setting Indicate (changing the notification type)
                if (_setNotificationIndicate)
                {
                    SetUserVarIndication(bci);
                    _setNotificationIndicate = false;
                }
                else
                {
                    WriteCurrentUserVar();
                }
            }
        }

        public void TestUserVar()
        {
        }

        public void ReadUserVar(string uservar)
        {
        }

        private string SanitizeSerialNumberData(string serialNumber)
        {
            // Accepts a letter or digit, then a letter or digit, then six digits, e.g. "1A123456",
            // while rejecting six zeros after the first two characters.
            var rgx = @"(\A([0-9]|[A-Z])(([0-9]|[A-Z])(?!000000))(\d{6}\Z))";
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                return null;
            }
            // Removes NUL padding from fixed-length fields before matching. A timeout throws
            // RegexMatchTimeoutException, which is not caught here.
            var sanitized = serialNumber?.Replace("\0", "")?.Trim();

            // the timeout guards against a regex DoS attack
            var match = System.Text.RegularExpressions.Regex.IsMatch(sanitized, rgx, System.Text.RegularExpressions.RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));

            // we don't match the regex then return null.
            if (!match)
            {
                return null;
            }

            return sanitized;
        }
    }
}
