/*
 * Byte request codes 1 to 4; no member has value 0.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public enum ModuleDFMRequestFlags : byte
    {
        init = 0x01,
        Update = 0x02,
        Status = 0x03,
        Abort = 0x04,       
    }
}
