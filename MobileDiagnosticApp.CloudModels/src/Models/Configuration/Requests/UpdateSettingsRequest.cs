/*
 * Request carrying new settings in Data for a user and device.
 */
namespace MobileDiagnosticApp.Cloud.Models.Configuration.Requests
{
    public class UpdateSettingsRequest
    {
        public string UserId { get; set; }

        public string DeviceId { get; set; }

        public SettingsViewModel Data { get; set; }
    }
}
