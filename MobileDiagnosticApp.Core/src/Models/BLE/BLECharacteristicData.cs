/*
 * Holds a characteristic's UUID, its raw bytes and a status text, all settable after construction.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public class BLECharacteristicData
    {
        public string UUID { get; set; }
        public byte[] Data { get; set; }
        public string Status { get; set; }
        public BLECharacteristicData() { }
    }
}
