/*
 * Sync check request for a user and device. Timestamp is carried as a string, not a DateTime.
 */
namespace MobileDiagnosticApp.Cloud.Models.Sync.Requests
{
    public class SyncCheckRequest
    {
        public string UserId { get; set; }

        public string DeviceId { get; set; }

        public string Timestamp { get; set; }
    }
}
