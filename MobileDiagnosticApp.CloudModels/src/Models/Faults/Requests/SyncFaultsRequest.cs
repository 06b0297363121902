/*
 * Request syncing faults from a device, grouped per boat profile in FaultProfiles, which the
 * constructor starts as an empty list.
 */
using System.Collections.Generic;

namespace MobileDiagnosticApp.Cloud.Models.Faults.Requests
{
    public class SyncFaultsRequest
    {
        public string DeviceId { get; set; }

        public string UserId { get; set; }

        public List<FaultProfile> FaultProfiles { get; set; }

        public SyncFaultsRequest()
        {
            FaultProfiles = new List<FaultProfile>();
        }
    }
}
