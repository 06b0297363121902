using System.Collections.Generic;

namespace MobileDiagnosticApp.Cloud.Models.Engine.Requests
{
    /// <summary>
    /// Request to update full engine records for one boat profile.
    /// </summary>
    public class UpdateEnginesRequest
    {
        /// <summary>
        /// Device Id of the Front end Device
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// User's account Id
        /// </summary>
        public string UserId { get; set; }

        public string BoatProfileId { get; set; }

        public List<EngineViewModel> Data { get; set; }
    }
}
