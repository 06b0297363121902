/*
 * Implicit values from NA at 0 to liters at 15, so member order fixes each value.
 */
namespace MobileDiagnosticApp.Core.Models.Engine
{
    public enum SmartCraftUnitTypes
    {
        NA,
        revsminute,
        enumerated,
        kPa,
        litershour,
        percent,
        Hz,
        Bitfield,
        Flag,
        ADCounts,
        degreesC,
        minutes,
        volts,
        meters,
        kmhour,
        liters
    }
}
