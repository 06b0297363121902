/*
 * Sequential codes 0 to 5, not bits: Automotive | Fleet gives 3, MarineRacing.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public enum ModuleApplicationTypeFlags : byte
    {
        Marine = 0x00000000,
        Automotive = 0x00000001,
        Fleet = 0x00000002,
        MarineRacing = 0x00000003,
        Diagnostics = 0x00000004,
        NMEA = 0x00000005,
    }
}
