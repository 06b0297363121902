/*
 * Holds event-name strings written in a compact form without spaces. Each value differs from the
 * same-named BLEConstants field, and BLE_USER_INITIATED_CONNECTION_EVENT exists only in this
 * class.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public static class BLEDeviceConstants
    {
        //Event Names
        public static string BLE_STATE_CHANGED = "BLEStateChanged";
        public static string BLE_CHARACTERISTIC_CHANGED = "BLECharcteristicChanged";
        public static string BLE_DEVICE_DISCOVERED = "BLEDeviceDiscovered";
        public static string BLE_DEVICE_DISCOVERED_RSSI = "BLEDeviceDiscoveredRSSI";
        public static string BLE_CHARACTERISTIC_READ = "BLECharcteristicRead";
        public static string BLE_CHARACTERISTIC_WRITE = "BLECharcteristicWrite";
        public static string BLE_DESCRIPTOR_WRITE = "BLEDescriptorWrite";
        public static string BLE_USER_INITIATED_CONNECTION_EVENT = "BLEUserInitiatedConnectionEvent";
    }
}
