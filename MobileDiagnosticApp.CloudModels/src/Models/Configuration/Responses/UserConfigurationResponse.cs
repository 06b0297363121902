/*
 * Pairs a user id with a configuration. The constructor creates the configuration, so it is not
 * null, although its Settings starts null.
 */
namespace MobileDiagnosticApp.Cloud.Models.Configuration.Responses
{
    public class UserConfigurationResponse
    {
        public string UserId { get; set; }
        public ConfigurationViewModel Configuration { get; set; }

        public UserConfigurationResponse()
        {
            Configuration = new ConfigurationViewModel();
        }
    }
}
