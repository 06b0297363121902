/*
 * Response to a change log sync check, whose result is the boolean Data.
 */
namespace MobileDiagnosticApp.Cloud.Models.UserChangeLogs.Responses
{
    public class UserChangeLogSyncCheckResponse
    {
        public bool Data { get; set; }
    }
}
