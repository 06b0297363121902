/*
 * Response listing the faults of one boat profile. The constructor starts Faults as an empty list
 * rather than null.
 */
using System.Collections.Generic;

namespace MobileDiagnosticApp.Cloud.Models.Faults.Responses
{
    public class BoatProfileFaultsResponse
    {
        public string BoatProfileId { get; set; }

        public List<FaultViewModel> Faults { get; set; }

        public BoatProfileFaultsResponse()
        {
            Faults = new List<FaultViewModel>();
        }
    }
}
