namespace MobileDiagnosticApp.Core.Models.BLE
{
    /// <summary>
    /// BLE message types for characteristic operations
    /// </summary>
    public enum BLEMessageTypes
    {
        /// <summary>
        /// Combined with a name by BuildMessageKey, so changing a member alters every key built
        /// from it.
        /// </summary>
        CharacteristicChanged,
        CharacteristicRead,
        CharacteristicWrite,
        DescriptorWrite
    }
}
