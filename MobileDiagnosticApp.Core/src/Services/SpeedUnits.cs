/*
 * Knots is 0, so it is the default; Kph is 1 and Mph is 2.
 */
namespace MobileDiagnosticApp.Core.Services
{
    public enum SpeedUnits
    {
        Knots,
        Kph,
        Mph
    }
}
