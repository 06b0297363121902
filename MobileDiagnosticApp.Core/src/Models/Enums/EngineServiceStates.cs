/*
 * Implicit values: CONNECTED 0 to USERVARSCOMPLETE 3, then error states 4 and 5.
 */
namespace MobileDiagnosticApp.Core.Models.Enums
{
    public enum EngineServiceStates
    {
        CONNECTED,
        INITIALIZED,
        CHANNELSETUPCOMPLETE,
        USERVARSCOMPLETE,
        CHANNELCONFIGERROR,
        USERVARERROR,
    }
}
