/*
 * Groups the engines of one boat profile under its id. Engines starts as an empty list, so callers
 * can add to it without a null check.
 */
using System.Collections.Generic;

namespace MobileDiagnosticApp.Cloud.Models.Engine
{
    public class EngineProfile
    {
        /// <summary>
        /// Complete Engine information of a BoatProfile
        /// </summary>
        public string BoatProfileId { get; set; }

        public List<EngineViewModel> Engines { get; set; }

        public EngineProfile()
        {
            Engines = new List<EngineViewModel>();
        }
    }
}
