/*
 * Response to a sync check, whose whole result is the boolean Data.
 */
namespace MobileDiagnosticApp.Cloud.Models.Sync.Responses
{
    public class SyncCheckResponse
    {
        public bool Data { get; set; }
    }
}
