/*
 * Holds a discovered device's name, address and RSSI. These are set through the three-argument
 * constructor or one property at a time.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public class BLEDeviceInfo
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public int RSSI { get; set; }

        public BLEDeviceInfo() { }

        public BLEDeviceInfo(string name, string address, int rssi)
        {
            Name = name;
            Address = address;
            RSSI = rssi;
        }
    }
}
