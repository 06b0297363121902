/*
 * Higher-level Bluetooth contract that passes BLECharacteristicInfo objects where
 * IBLEDeviceService takes raw UUID strings, and returns the connected device as IDeviceInfo. It
 * adds remembering the last connected device and a second disconnect flag for broadcasting.
 */
using GenericDataAccess.ConnectedModules;
using MobileDiagnosticApp.Core.Models.BLE;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IBLEService
    {
        bool IsBluetoothEnabled { get; }

        bool IsModuleConnected { get; }

        bool HadPreviousConnection { get; }

        IDeviceInfo GetConnectedDeviceInfo();

        Task StartScanning();

        List<string> GetDiscoveredDevices();

        void StopScanning();

        void SetLastConnectedDevice();

        /// <summary>
        /// Both flags default to true when omitted.
        /// </summary>
        Task Disconnect(bool showAlert = true, bool turnOffBroadcast = true);

        void StartServiceDiscovery();

        void ConnectToDevice(string deviceAddress);

        void WriteCharacteristic(BLECharacteristicInfo bleCharacteristicInfo);

        void ReadCharacteristic(BLECharacteristicInfo bleCharacteristicInfo);

        void SetCharacteristicNotification(BLECharacteristicInfo bleCharacteristicInfo, bool indicate);

        bool IsDeviceInRange(string deviceAddress);
    }
}
