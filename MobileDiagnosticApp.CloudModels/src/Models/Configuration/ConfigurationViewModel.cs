/*
 * Wraps a user's settings as a configuration object.
 */
namespace MobileDiagnosticApp.Cloud.Models.Configuration
{
    public class ConfigurationViewModel
    {
        public SettingsViewModel Settings { get; set; }
    }
}
