using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using GenericDataAccess;
using GenericDataAccess.ConnectedModules;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.BLE;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.BLEService))]
namespace MobileDiagnosticApp.Core.Services
{
    /// <summary>
    /// The app's Bluetooth service over the platform IBLEDeviceService. It re-sends the platform's
    /// messages as IBLEService with the BLEConstants names (states as their BLEStates names,
    /// devices as IDeviceInfo), so the BLE message broker and the view models receive them, and it
    /// runs the connect sequence: services discovered, then the module identity read, then the
    /// engine service set-up, which starts the fault service when its channels are set.
    /// </summary>
    public class BLEService : IBLEService
    {
        private readonly IBLEDeviceService _device;
        private readonly ConcurrentDictionary<string, IDeviceInfo> _discoveredDevices = new ConcurrentDictionary<string, IDeviceInfo>();
        private IDeviceInfo _connectedDevice;
        private IDeviceInfo _lastConnectedDevice;

        // Each step of the connect sequence runs once per link; both are cleared when it ends.
        private bool _linkUp;
        private bool _moduleSetupStarted;
        private bool _engineSetupStarted;

        public BLEService()
        {
            _device = DependencyService.Get<IBLEDeviceService>();

            MessagingCenter.Subscribe<IBLEDeviceService, BLEStates>(this, BLEDeviceConstants.BLE_STATE_CHANGED, (sender, state) => OnStateChanged(state));
            MessagingCenter.Subscribe<IBLEDeviceService, BLEDeviceInfo>(this, BLEDeviceConstants.BLE_DEVICE_DISCOVERED_RSSI, (sender, info) => OnDeviceDiscovered(info));
            MessagingCenter.Subscribe<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_CHARACTERISTIC_CHANGED,
                (sender, data) => MessagingCenter.Send<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_CHANGED, data));
            MessagingCenter.Subscribe<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_CHARACTERISTIC_WRITE,
                (sender, data) => MessagingCenter.Send<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_WRITE, data));
            MessagingCenter.Subscribe<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_DESCRIPTOR_WRITE,
                (sender, data) => MessagingCenter.Send<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_DESCRIPTOR_WRITE, data));

            // The identity read ends with this message, whether it succeeded or not; the engine
            // service set-up follows it.
            MessagingCenter.Subscribe<IModuleService, string>(this, ModuleConstants.MODULE_VERIFY_ID_COMPLETE, async (sender, result) => await OnModuleVerified());
        }

        public bool IsBluetoothEnabled => _device.IsBluetoothEnabled;

        public bool IsModuleConnected => _device.IsModuleConnected;

        public bool HadPreviousConnection => _lastConnectedDevice != null;

        public IDeviceInfo GetConnectedDeviceInfo()
        {
            return _connectedDevice;
        }

        public async Task StartScanning()
        {
            _discoveredDevices.Clear();
            await _device.BeginScanningForDevices();
        }

        public List<string> GetDiscoveredDevices()
        {
            return _device.GetDiscoveredDevices();
        }

        public void StopScanning()
        {
            _device.StopScanningForDevices(true);
        }

        public void SetLastConnectedDevice()
        {
            _lastConnectedDevice = _connectedDevice;
        }

        /// <summary>
        /// Broadcasting is switched off first, so the module stops streaming before the link
        /// drops.
        /// </summary>
        public async Task Disconnect(bool showAlert = true, bool turnOffBroadcast = true)
        {
            if (turnOffBroadcast && IsModuleConnected)
            {
                await DependencyService.Get<IModuleService>().TurnOffBroadCasting();
            }

            await _device.Disconnect(showAlert);
        }

        public void StartServiceDiscovery()
        {
            _device.DiscoverServices();
        }

        /// <summary>
        /// A device missing from the last scan keeps the previous device, as the platform service
        /// then reconnects the previous target.
        /// </summary>
        public void ConnectToDevice(string deviceAddress)
        {
            if (_discoveredDevices.TryGetValue(deviceAddress, out var device))
            {
                _connectedDevice = device;
            }

            _device.ConnectToDevice(deviceAddress);
        }

        public void WriteCharacteristic(BLECharacteristicInfo bleCharacteristicInfo)
        {
            _device.WriteCharacteristic(bleCharacteristicInfo.ServiceUUID, bleCharacteristicInfo.CharacteristicUUID, bleCharacteristicInfo.Data);
        }

        public void ReadCharacteristic(BLECharacteristicInfo bleCharacteristicInfo)
        {
            _device.ReadCharacteristic(bleCharacteristicInfo.ServiceUUID, bleCharacteristicInfo.CharacteristicUUID);
        }

        /// <summary>
        /// Indications are switched on or off by the characteristic's Notify flag (the fault
        /// service passes its caller's choice there); notifications are always switched on.
        /// </summary>
        public void SetCharacteristicNotification(BLECharacteristicInfo bleCharacteristicInfo, bool indicate)
        {
            if (indicate)
            {
                _device.SetCharacteristicIndicate(bleCharacteristicInfo.ServiceUUID, bleCharacteristicInfo.CharacteristicUUID, bleCharacteristicInfo.DescriptorUUID, bleCharacteristicInfo.Notify);
            }
            else
            {
                _device.SetCharacteristicNotification(bleCharacteristicInfo.ServiceUUID, bleCharacteristicInfo.CharacteristicUUID, bleCharacteristicInfo.DescriptorUUID, true);
            }
        }

        public bool IsDeviceInRange(string deviceAddress)
        {
            return _device.IsDeviceInRange(deviceAddress);
        }

        private void OnDeviceDiscovered(BLEDeviceInfo info)
        {
            var device = DependencyService.Get<IDataObjectFactory>().CreateDeviceInfo(info.Name, info.Address, info.RSSI);
            _discoveredDevices[info.Address] = device;
            MessagingCenter.Send<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI, device);
        }

        /// <summary>
        /// The view models know a scan that was stopped as INACTIVE and a lost link as
        /// DISCONNECTED; every other state keeps its BLEStates name.
        /// </summary>
        private void OnStateChanged(BLEStates state)
        {
            switch (state)
            {
                case BLEStates.STOPPED_SCANNING:
                    SendState(BLEStates.INACTIVE);
                    break;

                case BLEStates.CONNECTED:
                    _linkUp = true;
                    SendState(state);
                    StartServiceDiscovery();
                    break;

                case BLEStates.SERVICES_DISCOVERED:
                    SendState(state);
                    if (!_moduleSetupStarted)
                    {
                        _moduleSetupStarted = true;
                        Task.Run(async () =>
                        {
                            var moduleService = DependencyService.Get<IModuleService>();
                            moduleService.Setup();
                            await moduleService.VerifyModuleIDData();
                        });
                    }
                    break;

                case BLEStates.CONNECTION_LOST:
                case BLEStates.DISCONNECTED:
                    _moduleSetupStarted = false;
                    _engineSetupStarted = false;
                    if (state == BLEStates.DISCONNECTED)
                    {
                        _connectedDevice = null;
                    }
                    SendState(BLEStates.DISCONNECTED);
                    // A link that was up is reported once, whether the module went away or the
                    // user disconnected.
                    if (_linkUp)
                    {
                        _linkUp = false;
                        MessagingCenter.Send<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED, BLEStates.DISCONNECTED.ToString());
                    }
                    break;

                default:
                    SendState(state);
                    break;
            }
        }

        private void SendState(BLEStates state)
        {
            MessagingCenter.Send<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, state.ToString());
        }

        private async Task OnModuleVerified()
        {
            if (!_linkUp || _engineSetupStarted)
            {
                return;
            }

            _engineSetupStarted = true;
            // Made here so its fault characteristic is registered with the broker before the
            // engine service starts it.
            DependencyService.Get<IFaultService>();
            await DependencyService.Get<IEngineService>().Initialize();
        }
    }
}
