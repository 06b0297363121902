/*
 * Explicit codes: 0 for metric, 1 for standard units.
 */
namespace MobileDiagnosticApp.Core.Models.Enums
{
    public enum UnitType
    {
        METRIC = 0x00,
        STANDARD = 0x01
    }
}
