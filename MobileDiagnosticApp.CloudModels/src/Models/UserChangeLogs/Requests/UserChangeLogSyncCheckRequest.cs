/*
 * Change log sync check request for a user and device, with Description and Timestamp both held as
 * strings.
 */
namespace MobileDiagnosticApp.Cloud.Models.UserChangeLogs.Requests
{
    public class UserChangeLogSyncCheckRequest
    {
        public string UserId { get; set; }

        public string DeviceId { get; set; }

        public string Description { get; set; }

        public string Timestamp { get; set; }
    }
}
