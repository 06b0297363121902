/*
 * Describes one BLE characteristic: its numeric ID, its names, its service, characteristic and
 * descriptor UUIDs, whether it notifies, its CharacteristicType and a byte buffer.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    using System;

    public class BLECharacteristicInfo
    {
        public uint ID { get; set; }
        public string Name { get; set; }
        public string VardecName { get; set; }
        public string ServiceUUID { get; set; }
        public string CharacteristicUUID { get; set; }
        public string DescriptorUUID { get; set; }
        public bool Notify { get; set; }
        public CharacteristicType Type { get; set; }

        public byte[] Data { get; set; }

        public BLECharacteristicInfo() { }
    }
}
