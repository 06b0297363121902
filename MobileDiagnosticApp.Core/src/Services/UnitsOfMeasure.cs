/*
 * Metric is 2 here, but UnitType.METRIC is 0; don't cast between them.
 */
namespace MobileDiagnosticApp.Core.Services
{
    public enum UnitsOfMeasure
    {
        Imperial,
        ImperialUK,
        Metric
    }
}
