/*
 * Groups what a Bluetooth LE device layer exposes: scan filter, timeout and control, the list of
 * discovered devices, connecting, service discovery, and characteristic read, write, notify and
 * indicate calls that name services and characteristics by UUID strings.
 */
using MobileDiagnosticApp.Core.Models.BLE;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IBLEDeviceService
    {
        bool IsBluetoothEnabled { get; }

        bool ShowDisconnectAlert { get; }

        bool IsModuleConnected { get; }

        bool HadPreviousConnection { get; }

        string GenericGATTServiceUUID { get; }

        void SetDeviceFilter(string filter);

        void SetScanTimeout(int timeout);

        Task BeginScanningForDevices();

        void StopScanningForDevices(bool sendmessage);

        List<string> GetDiscoveredDevices();

        /// <summary>
        /// Callers that omit showAlert pass true.
        /// </summary>
        Task Disconnect(bool showAlert = true);

        void ConnectToDevice();

        /// <summary>
        /// Overload of the parameterless ConnectToDevice that names the target by an address
        /// string, the same form IsDeviceInRange takes.
        /// </summary>
        void ConnectToDevice(string deviceAddress);

        void DiscoverServices();

        void WriteCharacteristic(string serviceuuid, string uuid, byte[] data);

        void SetCharacteristicNotification(string serviceuuid, string charuuid, string descuuid, bool notify);

        void SetCharacteristicIndicate(string serviceuuid, string charuuid, string descriptoruuid, bool indicate);

        void ReadCharacteristic(string serviceuuid, string charuuid);

        BLEDeviceInfo GetConnectedBLEDevice();

        bool IsDeviceInRange(string deviceAddress);
    }
}
