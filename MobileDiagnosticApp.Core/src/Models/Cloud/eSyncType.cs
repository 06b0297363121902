/*
 * Explicit codes 0 to 5 naming the kind of data a sync covers.
 */
namespace MobileDiagnosticApp.Core.Models.Cloud
{
    public enum eSyncType
    {
        BLOCKED_FAULT = 0x00,
        BOAT_PROFILE = 0x01,
        CONFIGURATION = 0x02,
        IGNORED_FAULT = 0x03,
        PREFERRED_DEALER = 0x04,
        USER_PROFILE = 0x05
    }
}
