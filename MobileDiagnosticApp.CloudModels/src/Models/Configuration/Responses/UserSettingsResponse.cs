/*
 * Response carrying a user's settings alongside the user id.
 */
namespace MobileDiagnosticApp.Cloud.Models.Configuration.Responses
{
    public class UserSettingsResponse
    {
        public string UserId { get; set; }

        public SettingsViewModel Settings { get; set; }
    }
}
