using System.Collections.Generic;

namespace MobileDiagnosticApp.Cloud.Models.Engine.Requests
{
    /// <summary>
    /// Request to update hours only, keyed by EngineId within one boat profile, so other engine
    /// fields are left out.
    /// </summary>
    public class UpdateEngineRuntimeRequest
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

        public List<EngineRuntimeData> Data { get; set; }
    }

    /// <summary>
    /// To update individual Engine Hours
    /// </summary>
    public class EngineRuntimeData
    {
        /// <summary>
        /// Matches EngineViewModel.EngineId, the engine order that starts from 1.
        /// </summary>
        public int EngineId { get; set; }

        public double Hours { get; set; }
    }
}
