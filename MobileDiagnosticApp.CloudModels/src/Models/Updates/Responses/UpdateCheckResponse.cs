namespace MobileDiagnosticApp.Cloud.Models.Updates.Responses
{
    /// <summary>
    /// Reply to an app update check; both flags default to false when absent.
    /// </summary>
    public class UpdateCheckResponse
    {
        /// <summary>
        /// Recieves a Yes or No, if there is an update found or not
        /// </summary>
        public bool IsUpdateAvailable { get; set; }

        /// <summary>
        /// Recieves a Yes or No, if there is an update is manditory or not
        /// </summary>
        public bool IsMandatory { get; set; }
    }
}
