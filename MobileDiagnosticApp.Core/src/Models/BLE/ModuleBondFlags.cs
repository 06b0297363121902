/*
 * Byte codes for bonds 0 to 7, counted up rather than bit-shifted, with AllBonds at 0xFF.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public enum ModuleBondFlags : byte
    {
        Bond0 = 0x00000000,

        Bond1 = 0x00000001,

        Bond2 = 0x00000002,

        Bond3 = 0x00000003,

        Bond4 = 0x00000004,

        Bond5 = 0x00000005,

        Bond6 = 0x00000006,

        Bond7 = 0x00000007,

        AllBonds = 0x000000FF,
    }
}
