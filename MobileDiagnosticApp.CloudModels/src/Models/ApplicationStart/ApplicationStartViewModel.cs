using System;

namespace MobileDiagnosticApp.Cloud.Models.ApplicationStart
{
    /// <summary>
    /// Usage event sent when the app starts, with the position and device details.
    /// </summary>
    public class ApplicationStartViewModel
    {
        /// <summary>
        /// User's account Id
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Device Id of the Front end Device
        /// </summary>
        public string DeviceId { get; set; }

        public decimal Latitude { get; set; }

        public decimal Longitude { get; set; }

        /// <summary>
        /// Operating System of the Front end Device (ex: iOS or Android)
        /// </summary>
        public string OS { get; set; }

        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Current version of the Mobile Diagnostic App
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// Model of the Front end Device if available  (ex: iPhone 5S)
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Operating System version of the Front end Device (ex: iOS 9 or Android Nuggat)
        /// </summary>
        public string OSVersion { get; set; }
    }
}
