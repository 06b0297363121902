/*
 * Byte values 0 (Null) and 1 (Download) for a download argument.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public enum ModuleCommandDownloadFlags : byte
    {
        Null = 0x00000000,
        Download = 0x00000001,
    }
}
