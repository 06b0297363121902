/*
 * Response listing the engines of one boat profile. The constructor starts Engines as an empty
 * list rather than null.
 */
using System.Collections.Generic;

namespace MobileDiagnosticApp.Cloud.Models.Engine.Responses
{
    public class BoatProfileEnginesResponse
    {
        public string BoatProfileId { get; set; }

        public List<EngineViewModel> Engines { get; set; }

        public BoatProfileEnginesResponse()
        {
            Engines = new List<EngineViewModel>();
        }
    }
}
