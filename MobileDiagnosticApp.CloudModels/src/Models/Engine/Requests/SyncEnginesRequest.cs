using System.Collections.Generic;

namespace MobileDiagnosticApp.Cloud.Models.Engine.Requests
{
    /// <summary>
    /// Bulk engine sync across boat profiles.
    /// </summary>
    public class SyncEnginesRequest
    {
        /// <summary>
        /// Device Id of the Front end Device
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// User's account Id
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// List of complete Engine Infromation to be synced
        /// </summary>
        public List<EngineProfile> EngineProfiles { get; set; }

        /// <summary>
        /// Starts with an empty list so profiles can be added without a null check.
        /// </summary>
        public SyncEnginesRequest()
        {
            EngineProfiles = new List<EngineProfile>();
        }
    }
}
