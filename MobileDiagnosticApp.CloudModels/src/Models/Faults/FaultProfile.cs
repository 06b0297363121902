/*
 * Groups the faults of one boat profile under its id. Faults starts as an empty list, not null.
 */
using System.Collections.Generic;

namespace MobileDiagnosticApp.Cloud.Models.Faults
{
    public class FaultProfile
    {
        public string BoatProfileId { get; set; }
        public List<FaultViewModel> Faults { get; set; }

        public FaultProfile()
        {
            Faults = new List<FaultViewModel>();
        }
    }
}
