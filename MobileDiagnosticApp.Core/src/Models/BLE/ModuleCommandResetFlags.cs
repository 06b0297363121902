/*
 * Byte values 0 (Null) and 1 (Reset) for a reset argument.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public enum ModuleCommandResetFlags : byte
    {
        Null = 0x00000000,
        Reset = 0x00000001,

    }
}
