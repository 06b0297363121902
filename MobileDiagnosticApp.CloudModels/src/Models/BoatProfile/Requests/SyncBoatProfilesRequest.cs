using System.Collections.Generic;

namespace MobileDiagnosticApp.Cloud.Models.BoatProfile.Requests
{
    /// <summary>
    /// Bulk boat profile sync. The device id field here is named Device, not DeviceId as in the
    /// other requests.
    /// </summary>
    public class SyncBoatProfilesRequest
    {
        /// <summary>
        /// Device Id of the Front end Device
        /// </summary>
        public string Device { get; set; }

        /// <summary>
        /// Operating System of the Front end Device (ex: iOS or Android)
        /// </summary>
        public string OS { get; set; }

        /// <summary>
        /// User's account Id
        /// </summary>
        public string UserId { get; set; }

        public List<BoatProfileData> Data { get; set; }
    }
}
