/*
 * Android side of the app's Bluetooth LE device service, registered with the Xamarin.Forms
 * DependencyService and reporting to the shared code through MessagingCenter. A scan uses the
 * legacy LE scan callback. It collects named devices once per address, announces the matching
 * ones, and ends when a one-shot timer fires. Connecting opens a GATT handle with autoConnect. The
 * GattCallback then forwards connection, service and characteristic events back here, where they
 * become BLEStates updates and messages. Once StartWatchdog runs, a repeating timer compares the
 * time of the last notification with a timeout and calls Reconnect. Reconnect tries the existing
 * handle twice, then does a hard reconnect: it disconnects, closes the handle and connects again.
 */
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.OS;
using Android.Runtime;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Services;
using MobileDiagnosticApp.Droid.BLE;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Timer = System.Timers.Timer;

[assembly: Dependency(typeof(BLEService_Android))]
namespace MobileDiagnosticApp.Droid.BLE
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class BLEService_Android : Java.Lang.Object, IBLEDeviceService, BluetoothAdapter.ILeScanCallback
    {
        /// <summary>
        /// Static, so every instance shares one system handle; the constructor fetches them only
        /// while _manager is still null.
        /// </summary>
        protected static BluetoothAdapter _adapter;
        protected static BluetoothManager _manager;
        /// <summary>
        /// Receives the GATT events for the current connection; Disconnect sets it to null and
        /// ConnectToDevice creates a new one.
        /// </summary>
        protected GattCallback _gattCallback;

        /// <summary>
        /// Both lists are replaced at the start of each scan, so they stay null until
        /// BeginScanningForDevices has run; the connect-by-address and range checks enumerate this
        /// one.
        /// </summary>
        protected List<BluetoothDevice> _discoveredDevices;
        /// <summary>
        /// Names kept in the same order as _discoveredDevices; GetDiscoveredDevices hands out this
        /// list itself.
        /// </summary>
        protected List<string> _deviceNames;
        protected BluetoothDevice _targetDevice;
        protected BluetoothGatt _targetGatt;

        /// <summary>
        /// Copied from the device when the link comes up; IsModuleConnected matches both against
        /// the system's list of connected GATT devices.
        /// </summary>
        protected string _targetName;
        protected string _targetAddress;
        protected bool _isScanning;

        /// <summary>
        /// Set back to false when the static manager is first obtained.
        /// </summary>
        private static bool _hadPreviousConnection;

        /// <summary>
        /// CheckForDevice accepts this exact name as well as any name starting with _devicePrefix,
        /// but only while the prefix is not empty.
        /// </summary>
        protected string _deviceFilter = "VesselView Mobile";
        protected string _devicePrefix = "VVM_";
        protected bool _showDisconnectAlert = true;

        /// <summary>
        /// In milliseconds; SetScanTimeout takes seconds and converts.
        /// </summary>
        protected int _scanTimeout = 10000;

        /// <summary>
        /// Stays null until services have been discovered and one of them matches in TestServices.
        /// </summary>
        protected string _genericGattServiceUUID;

        /// <summary>
        /// Last state passed to UpdateBLEState; the scan timer relies on the enum order when it
        /// compares this with CONNECTING.
        /// </summary>
        protected BLEStates _state;

        private bool _reconnecting;
        /// <summary>
        /// True only during a hard reconnect. While set, Disconnect connects again instead of
        /// reporting DISCONNECTED, and a Connected event starts service discovery;
        /// OnServicesDiscovered clears it.
        /// </summary>
        private bool _longReconnect;
        /// <summary>
        /// Counts reuses of the existing handle; when it reaches 2, Reconnect resets it and
        /// escalates to a hard reconnect.
        /// </summary>
        private int _softReconnectCount;

        protected const string BLUETOOTH_SYSTEM_SERVICE = "bluetooth";

        private Timer _scanTimer;
        private Timer _watchdogTimer;
        /// <summary>
        /// Used both as the watchdog interval and as the stale-data threshold.
        /// </summary>
        protected int _watchdogTimeout = 5; //seconds
        /// <summary>
        /// Refreshed by every characteristic notification and by each soft reconnect; the watchdog
        /// measures from here.
        /// </summary>
        private DateTime _lastDataReceived;
        private bool _watchingData;

        /// <summary>
        /// Only the first instance fetches the static manager and creates a callback; later
        /// instances leave _gattCallback null until ConnectToDevice creates one. Each instance
        /// builds its own timers.
        /// </summary>
        public BLEService_Android()
        {
            // Verify our system bluetooth connections are established
            if (_manager == null)
            {
                _hadPreviousConnection = false;
                _manager = (BluetoothManager)Android.App.Application.Context.GetSystemService(BLUETOOTH_SYSTEM_SERVICE);
                _adapter = _manager.Adapter;
                _gattCallback = new GattCallback(this);
            }

            SetTimers();
        }

        /// <summary>
        /// The scan timer fires once per scan and ResetScanTimer restarts it. The watchdog repeats
        /// every _watchdogTimeout seconds until StopWatchdog. Both intervals are read here, so
        /// later changes to the fields need explicit updates, as SetScanTimeout does.
        /// </summary>
        private void SetTimers()
        {
            _scanTimer = new Timer(_scanTimeout) { AutoReset = false };
            _scanTimer.Elapsed += ScanTimer_Elapsed;

            _watchdogTimer = new Timer(_watchdogTimeout * 1000) { AutoReset = true };
            _watchdogTimer.Elapsed += _watchdogTimer_Elapsed;
        }

        /// <summary>
        /// Runs on a timer thread. With a 5 s timeout and the last data 7.2 s ago, 7.2 &gt; 5
        /// triggers Reconnect. Because the tick interval equals the threshold, a stall is noticed
        /// roughly one to two intervals after the last data. If no notification has ever arrived,
        /// _lastDataReceived is DateTime.MinValue, so the first tick already exceeds the limit.
        /// </summary>
        private async void _watchdogTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            var elapsed_seconds = (DateTime.Now - _lastDataReceived).TotalSeconds;

            SystemLog.Instance.Debug("***elapsed time = ***" + elapsed_seconds.ToString());

            if (elapsed_seconds > _watchdogTimeout)
            {
                SystemLog.Instance.Debug("***No Data in received!!! Try Reconnect***");
                await Reconnect();
            }
        }

        private void ScanTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer fires off the main thread, so the stop and the state change are marshalled
            // to it. TIMEOUT is reported only while a scan is still running and no connection has
            // started; a CONNECTING or later state is left as it is.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // A half assed stop scanning here because we dont want to stop state entirely
                // since that flag/state is checked in BluetoothConnectionPopup to see if we are still
                // searching or not
                if (_isScanning)
                {
                    StopScanningForDevices(false);

                    if (_state < BLEStates.CONNECTING)
                    {
                        UpdateBLEState(BLEStates.TIMEOUT);
                    }
                }
            });
        }

        #region scan callbacks

        /// <summary>
        /// Android calls this for every advertisement, so the same device repeats and is filtered
        /// out by address. An unnamed device is not stored, so it can still be taken in later once
        /// it shows a name. Every named device is listed, but only those passing CheckForDevice are
        /// announced.
        /// </summary>
        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            if (!DeviceExistsInDiscoveredList(device))
            {
                //Hide Devices with empty names
                if (!string.IsNullOrEmpty(device.Name))
                {
                    _discoveredDevices.Add(device);
                    _deviceNames.Add(device.Name);

                    if (CheckForDevice(device))
                    {
                        SendDeviceDiscoveredwithRSSI(device.Name, device.Address, rssi);
                    }
                }
            }
        }

        /// <summary>
        /// Same bookkeeping as OnLeScan, but it announces every named device without the name
        /// check.
        /// </summary>
        public void OnScanResult(ScanResult result)
        {
            if (!DeviceExistsInDiscoveredList(result.Device))
            {
                //hide devices with empty names
                if (!string.IsNullOrEmpty(result.Device.Name))
                {
                    _discoveredDevices.Add(result.Device);
                    _deviceNames.Add(result.Device.Name);

                    SendDeviceDiscoveredwithRSSI(result.Device.Name, result.Device.Address, result.Rssi);
                }
            }
        }

        private void SendDeviceDiscovered(string device)
        {
            MessagingCenter.Send(this as IBLEDeviceService, BLEDeviceConstants.BLE_DEVICE_DISCOVERED,
                device);
        }

        /// <summary>
        /// Bundles name, address and signal strength into one BLEDeviceInfo for subscribers of the
        /// RSSI discovery message.
        /// </summary>
        private void SendDeviceDiscoveredwithRSSI(string device, string address, int rssi)
        {
            var deviceinfo = new BLEDeviceInfo(device, address, rssi);
            MessagingCenter.Send(this as IBLEDeviceService, BLEDeviceConstants.BLE_DEVICE_DISCOVERED_RSSI,
                deviceinfo);
        }

        /// <summary>
        /// Linear search by address; it needs the list created by BeginScanningForDevices.
        /// </summary>
        protected bool DeviceExistsInDiscoveredList(BluetoothDevice device)
        {
            foreach (var d in _discoveredDevices)
            {
                if (device.Address == d.Address)
                    return true;
            }

            return false;
        }

        #endregion scan callbacks

        /// <summary>
        /// A device matches when its name starts with the prefix or equals the fixed name exactly.
        /// With an empty prefix, no device matches, so nothing is announced.
        /// </summary>
        private bool CheckForDevice(BluetoothDevice device)
        {
            if (!string.IsNullOrEmpty(_devicePrefix))
            {
                if (device.Name.StartsWith(_devicePrefix) || device.Name.Equals(_deviceFilter))
                {
                    return true;
                }
            }

            return false;
        }

        public void Dispose()
        {
        }

        #region gatt callbacks

        /// <summary>
        /// Maps Android profile states onto BLEStates and broadcasts them; status is not inspected.
        /// A drop is reported as CONNECTION_LOST, and DISCONNECTED comes only from Disconnect. On
        /// Connected, the gatt becomes the current target. Service discovery starts here, after 100
        /// ms, only during a hard reconnect; otherwise callers call DiscoverServices.
        /// </summary>
        public async Task OnGattStateChanged(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            switch (newState)
            {
                case ProfileState.Disconnected:
                    UpdateBLEState(BLEStates.CONNECTION_LOST);
                    break;

                case ProfileState.Connecting:
                    UpdateBLEState(BLEStates.CONNECTING);
                    break;

                case ProfileState.Connected:
                    SetConnectedDevice(gatt);
                    UpdateBLEState(BLEStates.CONNECTED);

                    if(_longReconnect)
                    {
                        await Task.Delay(100);
                        DiscoverServices();
                    }
                    break;

                case ProfileState.Disconnecting:
                    UpdateBLEState(BLEStates.DISCONNECTING);
                    break;
            }
        }

        /// <summary>
        /// Keeps the target in step with the link that actually connected, which IsModuleConnected
        /// and GetConnectedBLEDevice read.
        /// </summary>
        private void SetConnectedDevice(BluetoothGatt gatt)
        {
            _targetDevice = gatt.Device;
            _targetGatt = gatt;
            _targetName = _targetDevice.Name;
            _targetAddress = _targetDevice.Address;
        }

        /// <summary>
        /// Reports SERVICES_DISCOVERED whatever the status, and ends a hard reconnect cycle by
        /// clearing its flag.
        /// </summary>
        public void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            TestServices();
            if(_longReconnect)
            {
                _longReconnect = false;
            }
           
            // send message that the services were discovered for any other callers
            UpdateBLEState(BLEStates.SERVICES_DISCOVERED);
        }

        /// <summary>
        /// Matches the 16-bit UUID 0x1800 expanded into the Bluetooth base UUID. If several match,
        /// the last wins; if none match, the previous value is kept.
        /// </summary>
        private void TestServices()
        {
                foreach (var service in _targetGatt.Services)
                {
                    var uuid = service.Uuid.ToString();
                    if (uuid.StartsWith("00001800"))
                    {
                        _genericGattServiceUUID = uuid;
                    }
                }
        }

        /// <summary>
        /// Stamping the time first is what keeps the watchdog from reconnecting while data flows.
        /// The value is read from the characteristic at the moment of the callback.
        /// </summary>
        public void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            _lastDataReceived = DateTime.Now;

            var characteristicData = new BLECharacteristicData
            {
                UUID = characteristic.Uuid.ToString(),
                Data = characteristic.GetValue()
            };
            MessagingCenter.Send(this as IBLEDeviceService, BLEDeviceConstants.BLE_CHARACTERISTIC_CHANGED, characteristicData);
        }

        /// <summary>
        /// Subscribers learn the outcome from Status, carried as the enum's text.
        /// </summary>
        public void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            var characteristicData = new BLECharacteristicData
            {
                UUID = characteristic.Uuid.ToString(),
                Data = characteristic.GetValue(),
                Status = status.ToString()
            };
            MessagingCenter.Send(this as IBLEDeviceService, BLEDeviceConstants.BLE_CHARACTERISTIC_WRITE, characteristicData);
        }

        /// <summary>
        /// Carries the UUID and value of the descriptor's characteristic, not the descriptor's own.
        /// </summary>
        public void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            var characteristicData = new BLECharacteristicData
            {
                UUID = descriptor.Characteristic.Uuid.ToString(),
                Data = descriptor.Characteristic.GetValue(),
                Status = status.ToString()
            };
            
            MessagingCenter.Send(this as IBLEDeviceService, BLEDeviceConstants.BLE_DESCRIPTOR_WRITE, characteristicData);
        }

        public void ReadRemoteRssi(BluetoothGatt gatt, int rssi, [GeneratedEnum] GattStatus status)
        {
        }

        #endregion gatt callbacks

        #region BleService Public Methods

        public bool HadPreviousConnection
        {
            get { return _hadPreviousConnection; }
        }

        /// <summary>
        /// False only while a Disconnect(false) call runs, so state subscribers see the caller's
        /// choice during that disconnect.
        /// </summary>
        public bool ShowDisconnectAlert
        {
            get { return _showDisconnectAlert; }
        }

        public bool IsBluetoothEnabled
        {
            get
            {
                return _adapter != null && _adapter.IsEnabled;
            }
        }

        /// <summary>
        /// True only if the system lists a connected GATT device whose name and address both equal
        /// those stored on connect.
        /// </summary>
        public bool IsModuleConnected
        {
            get
            {
                if (_adapter != null)
                {
                    var devices = _manager.GetConnectedDevices(ProfileType.Gatt);

                    if (devices.Count > 0)
                    {
                        foreach (var device in devices)
                        {
                            if (string.Equals(_targetName, device.Name) && string.Equals(_targetAddress, device.Address))
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }

                return false;
            }
        }

        public string GenericGATTServiceUUID
        {
            get { return _genericGattServiceUUID; }
        }

        /// <summary>
        /// Fresh lists drop earlier results, so a connect by address only finds devices from this
        /// scan. SCANNING is broadcast before the radio starts, and the timer then bounds the scan.
        /// </summary>
        public async Task BeginScanningForDevices()
        {
            _discoveredDevices = new List<BluetoothDevice>();
            _deviceNames = new List<string>();

            _isScanning = true;
            UpdateBLEState(BLEStates.SCANNING);

            _adapter.StartLeScan(this);
            ResetScanTimer();
        }

        /// <summary>
        /// Stop then Start restarts the full interval rather than continuing an earlier one.
        /// </summary>
        private void ResetScanTimer()
        {
            _scanTimer.Stop();
            _scanTimer.Start();
        }

        /// <summary>
        /// Returns the live list that scanning keeps appending to, or null before the first scan.
        /// </summary>
        public List<string> GetDiscoveredDevices()
        {
            return _deviceNames;
        }

        /// <summary>
        /// Does nothing but reset the alert flag when there is no handle. Otherwise it disconnects,
        /// waits 500 ms for the link to drop, closes the handle and drops the callback. With
        /// showAlert false, the flag is lowered and the user-initiated event is sent as true for
        /// the length of the call. On the hard-reconnect path the watchdog keeps running.
        /// </summary>
        public async Task Disconnect(bool showAlert = true)
        {
            _showDisconnectAlert = showAlert;

            if (_targetGatt != null)
            {                
                if(!showAlert)
                {
                    MessagingCenter.Send(this as IBLEDeviceService, BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT, true);
                }

                UpdateBLEState(BLEStates.DISCONNECTING);

                _targetGatt.Disconnect();

                await Task.Delay(500);

                _targetGatt.Close();

                CleanUpOnDisconnect();

                // During a hard reconnect, the device is connected again instead of reporting
                // Disconnected; otherwise the watchdog stops with the link.
                if(_longReconnect)
                {
                    await Task.Delay(500);
                    ConnectToDevice();
                }
                else
                {
                    StopWatchdog();
                    UpdateBLEState(BLEStates.DISCONNECTED);
                }
            }
            _showDisconnectAlert = true;
        }
        /// <summary>
        /// Forces the next ConnectToDevice to build a fresh callback.
        /// </summary>
        private void CleanUpOnDisconnect()
        {
            _gattCallback = null;
        }

        /// <summary>
        /// No-op when no device has been chosen yet.
        /// </summary>
        public void ConnectToDevice()
        {
            if (_targetDevice != null)
            {
                ConnectToDevice(_targetDevice);
            }
        }

        /// <summary>
        /// If no scanned address matches, _targetDevice keeps its earlier value, so the earlier
        /// target is connected again, if there is one.
        /// </summary>
        public void ConnectToDevice(string deviceAddress)
        {
            foreach (var device in _discoveredDevices)
            {
                if (string.Equals(device.Address, deviceAddress))
                {
                    _targetDevice = device;
                    break;
                }
            }

            ConnectToDevice();
        }

        public bool IsDeviceInRange(string deviceAddress)
        {
            return _discoveredDevices.Any(d => d.Address == deviceAddress);
        }

        /// <summary>
        /// Connect to a device with a given address
        /// </summary>
        /// <param name="device"></param>
        public void ConnectToDevice(BluetoothDevice device)
        {
            // Connecting sends the user-initiated event as false, whereas Disconnect(false) sends
            // it as true.
            MessagingCenter.Send(this as IBLEDeviceService, BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT, false);

			if (_gattCallback == null)
			{
                _gattCallback = new GattCallback(this);
			}

			// With autoConnect set to true, Android keeps trying in the background until the
			// device comes into range. The handle is kept so that a disconnect, or the next
			// connect, closes it.
			_targetGatt?.Close();
			_targetGatt = device.ConnectGatt(Android.App.Application.Context, true, _gattCallback);

            // A bonded device produces BONDED and then CONNECTING, so subscribers see both and
            // _state ends as CONNECTING.
            if(device.BondState == Bond.Bonded)
            {
                UpdateBLEState(BLEStates.BONDED);
            }
            UpdateBLEState(BLEStates.CONNECTING);
        }

        /// <summary>
        /// Called to find out what services a device offers, which typically includes external versions
        /// </summary>
        public void DiscoverServices()
        {
            // Results arrive later through OnServicesDiscovered.
            if (_targetGatt != null)
            {
              _targetGatt.DiscoverServices();
            }
        }

        /// <summary>
        /// Silently does nothing unless the service, characteristic and descriptor are all found.
        /// The outcome of the descriptor write comes back through OnDescriptorWrite.
        /// </summary>
        public void SetCharacteristicNotification(string serviceuuid, string charuuid, string descriptoruuid, bool notify)
        {
            if (_targetGatt != null)
            {
                var characteristic = GetCharacteristic(serviceuuid, charuuid);
                
                if (characteristic != null)
                {
                    var descriptor = GetCharacteristicDescriptor(characteristic, descriptoruuid);

                    if(descriptor != null)
                    {
                        _targetGatt.SetCharacteristicNotification(characteristic, true);

                        byte[] data;
                        if(notify)
                        {
                            // The platform values are a byte collection, so they are copied into a
                            // new array for SetValue.
                            data = new byte[BluetoothGattDescriptor.EnableNotificationValue.Count];
                            BluetoothGattDescriptor.EnableNotificationValue.CopyTo(data, 0);
                        }
                        else
                        {
                            data = new byte[BluetoothGattDescriptor.DisableNotificationValue.Count];
                            BluetoothGattDescriptor.DisableNotificationValue.CopyTo(data, 0);
                        }
                        
                        descriptor.SetValue(data);
                        _targetGatt.WriteDescriptor(descriptor);
                    }
                }
            }
        }

        /// <summary>
        /// Exact string comparison, so the UUID must be given in the lowercase form Java's UUID
        /// produces.
        /// </summary>
        private BluetoothGattDescriptor GetCharacteristicDescriptor(BluetoothGattCharacteristic characteristic, string descriptoruuid)
        {
            if(characteristic != null)
            {
                foreach (var d in characteristic.Descriptors)
                {
                    if(d.Uuid.ToString().Equals(descriptoruuid))
                    {
                        return d;
                    }
                }
            }
            return null;
        }

        //read - https://medium.com/over-engineering/working-with-bluetooth-low-energy-on-android-9dfcf4364767
        //https://learn.adafruit.com/add-sensing-to-ble-projects-with-circuitpython-and-x-nucleo-kits/step-4-connect-to-discovered-gatt-server
        public void SetCharacteristicIndicate(string serviceuuid, string charuuid, string descriptoruuid, bool indicate)
        {
            if (_targetGatt != null)
            {
                // Unlike SetCharacteristicNotification, this passes the flag itself to
                // SetCharacteristicNotification and looks up the descriptor by parsed UUID.
                var characteristic = GetCharacteristic(serviceuuid, charuuid);

                if (characteristic != null)
                {
                    _targetGatt.SetCharacteristicNotification(characteristic, indicate);

                    var descriptor = characteristic.GetDescriptor(Java.Util.UUID.FromString(descriptoruuid));

                    byte[] data;
                    if (indicate)
                    {
                        data = new byte[BluetoothGattDescriptor.EnableIndicationValue.Count];
                        BluetoothGattDescriptor.EnableIndicationValue.CopyTo(data, 0);
                    }
                    else
                    {
                        data = new byte[BluetoothGattDescriptor.DisableNotificationValue.Count];
                        BluetoothGattDescriptor.DisableNotificationValue.CopyTo(data, 0);
                    }                  

                    descriptor.SetValue(data);
                    _targetGatt.WriteDescriptor(descriptor);
                }
            }
        }

        /// <summary>
        /// Returns the characteristic from the first service with matching UUID text that holds it;
        /// before discovery there are no services, so the result is null.
        /// </summary>
        private BluetoothGattCharacteristic GetCharacteristic(string serviceuuid, string uuid)
        {
            foreach (var service in _targetGatt.Services)
            {

                if (service.Uuid.ToString().Equals(serviceuuid))
                {
                    var characteristic = service.GetCharacteristic(Java.Util.UUID.FromString(uuid));
                    if (characteristic != null)
                    {
                        return characteristic;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Matching is done only through the prefix and fixed name in CheckForDevice.
        /// </summary>
        public void SetDeviceFilter(string filter)
        {
            throw new NotImplementedException("filter currently disabled in favor of prefix");
        }

        public void SetScanTimeout(int timeout)
        {
            // Takes seconds; the scan timer takes the new interval too.
            _scanTimeout = timeout * 1000;
            // For example, 15 seconds becomes 15000 ms on both the field and the timer.
            _scanTimer.Interval = _scanTimeout;
        }

        /// <summary>
        /// Stopping the timer first keeps it from firing after a manual stop; the scan timer itself
        /// passes false.
        /// </summary>
        public void StopScanningForDevices(bool sendmessage)
        {
            _isScanning = false;
            _scanTimer.Stop();
            _adapter.StopLeScan(this);

            // This needs to be optional for the backup state - since that's a quick scan
            // we don't want to send that message as we don't want to change state
            if(sendmessage)
            UpdateBLEState(BLEStates.STOPPED_SCANNING);
        }

        /// <summary>
        /// Needs a current GATT handle. Only the first service with matching UUID is searched, and
        /// the loop stops there even if the characteristic is missing. The Default write type asks
        /// for a response, which arrives through OnCharacteristicWrite.
        /// </summary>
        public void WriteCharacteristic(string serviceuuid, string charuuid, byte[] data)
        {
            foreach (var service in _targetGatt.Services)
            {

                if (service.Uuid.ToString().Equals(serviceuuid))
                {
                    var characteristic = service.GetCharacteristic(Java.Util.UUID.FromString(charuuid));
                    if (characteristic != null)
                    {
                        characteristic.WriteType = GattWriteType.Default;
                        characteristic.SetValue(data);
                        _targetGatt.WriteCharacteristic(characteristic);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Like WriteCharacteristic, it needs a handle and searches only the first matching
        /// service.
        /// </summary>
        public void ReadCharacteristic(string serviceuuid, string charuuid)
        {
            foreach (var service in _targetGatt.Services)
            {

                if (service.Uuid.ToString().Equals(serviceuuid))
                {
                    var characteristic = service.GetCharacteristic(Java.Util.UUID.FromString(charuuid));
                    if (characteristic != null)
                    {
                        _targetGatt.ReadCharacteristic(characteristic);
                    }
                    break;
                }
            }
        }

        public BLEDeviceInfo GetConnectedBLEDevice()
        {
            if (!IsModuleConnected)
                return null;

            // RSSI is reported as 0 because it is not measured here.
            return new BLEDeviceInfo(_targetDevice.Name, _targetDevice.Address, 0);
        }

        private void PollRSSI()
        {
            if (_targetGatt != null)
            {
                _targetGatt.ReadRemoteRssi();
            }
        }

        /// <summary>
        /// Escalation traced: the first stall calls Connect with count 0 and leaves it at 1; the
        /// second leaves it at 2; the third finds 2, resets it and does a hard reconnect. Without a
        /// handle the count never rises, so no escalation happens.
        /// </summary>
        public async Task Reconnect()
        {
            _reconnecting = true;
            if (_softReconnectCount == 2)
            {
                _softReconnectCount = 0;
                _reconnecting = false;
                await LongReconnect();
                return;
            }

            // Restamping the data time gives each soft attempt a full timeout before the watchdog
            // counts it as failed.
            if (_targetGatt != null)
            {
                _targetGatt.Connect();

                // Prevent bouncing
                _lastDataReceived = DateTime.Now;
                _softReconnectCount++;
            }
        }

        /// <summary>
        /// The flag must be set before Disconnect(false), which reads it to reconnect; the
        /// Connected handler then rediscovers services.
        /// </summary>
        private async Task LongReconnect()
        {
            SystemLog.Instance.Debug("***Soft Reconnect failed.  Doing HardReconnect***");
            _longReconnect = true;
            await Disconnect(false);
        }

        /// <summary>
        /// Restarting the repeating timer puts the first check a full interval away.
        /// </summary>
        public async Task StartWatchdog()
        {
            _watchdogTimer.Stop();
            _watchdogTimer.Start();

            _watchingData = true;
        }

        /// <summary>
        /// Called only from the ordinary disconnect path, so a hard reconnect keeps the watchdog
        /// running.
        /// </summary>
        private void StopWatchdog()
        {
            _watchdogTimer.Stop();
            _watchingData = false;
        }

        #endregion BleService Public Methods
        /// <summary>
        /// Stores and broadcasts on whatever thread calls it: a GATT callback, a timer or the main
        /// thread.
        /// </summary>
        private void UpdateBLEState(BLEStates state)
        {
            _state = state;

            MessagingCenter.Send(this as IBLEDeviceService, BLEDeviceConstants.BLE_STATE_CHANGED, _state);
        }
    }

    /// <summary>
    /// Bridges Android's GATT callback to the service. Each override calls the base and then
    /// forwards to the parent, except the RSSI result, which is not forwarded.
    /// </summary>
    public class GattCallback : BluetoothGattCallback
    {
        private BLEService_Android _parent;

        public GattCallback(BLEService_Android parent)
        {
            _parent = parent;
        }
        
        /// <summary>
        /// The Android override returns void, so this is async void and the awaited work, such as
        /// the 100 ms delay, finishes after Android's callback has returned.
        /// </summary>
        public override async void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            base.OnConnectionStateChange(gatt, status, newState);
            await _parent.OnGattStateChanged(gatt, status, newState);
        }

        public override void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, [GeneratedEnum] GattStatus status)
        {
            base.OnReadRemoteRssi(gatt, rssi, status);
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            base.OnServicesDiscovered(gatt, status);
            _parent.OnServicesDiscovered(gatt, status);
        }

        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            base.OnCharacteristicChanged(gatt, characteristic);
            _parent.OnCharacteristicChanged(gatt, characteristic);
        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            base.OnCharacteristicWrite(gatt, characteristic, status);
            _parent.OnCharacteristicWrite(gatt, characteristic, status);
        }

        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            base.OnDescriptorWrite(gatt, descriptor, status);
            _parent.OnDescriptorWrite(gatt, descriptor, status);
        }
    }
}
