namespace MobileDiagnosticApp.Cloud.Models.Device.Requests
{
    /// <summary>
    /// Registers a phone or tablet with the backend under a user profile.
    /// </summary>
    public class AddDeviceRequest
    {
        /// <summary>
        /// Native DeviceId of the Front end Device
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// User Profile account Id owning that particular Device
        /// </summary>
        public string UserProfileId { get; set; }

        /// <summary>
        /// Serial Number of the Device
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Operating System name of the Device (ex: iOS or Android)
        /// </summary>
        public string Os { get; set; }

        /// <summary>
        /// Operating System version of the Device (ex: iOS 9 or Android Nuggat)
        /// </summary>
        public string OsVersion { get; set; }

        /// <summary>
        /// Model of the Device if know (ex: iPhone 5S)
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Current installed version of the Mobile Diagnostic App in the Front end Device
        /// </summary>
        public string AppVersion { get; set; }
    }
}
