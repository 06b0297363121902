/*
 * One bit per engine, so Engine1 | Engine3 gives 0x05.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public enum ModuleCommandEngineFlags : byte
    {
        Engine1 = 0x00000001,
        Engine2 = 0x00000002,
        Engine3 = 0x00000004,
        Engine4 = 0x00000008,
    }
}
