/*
 * Byte values: 0 disables and 1 enables a module command.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public enum ModuleCommandEnableFlags : byte
    {
        Disable = 0x00000000,
        Enable = 0x00000001,
    }
}
