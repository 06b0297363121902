/*
 * Access modes of a characteristic: notify, notify plus write, read-only, read-write.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public enum CharacteristicType
    {
        Notify,
        NotifyWrite,
        ReadOnly,
        ReadWrite,
    }
}
