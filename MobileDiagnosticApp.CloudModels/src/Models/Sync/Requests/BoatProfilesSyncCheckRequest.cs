using System.Collections.Generic;

namespace MobileDiagnosticApp.Cloud.Models.Sync.Requests
{
    /// <summary>
    /// Lets the backend compare the device's synced boat profile ids against its own records since
    /// the last sync.
    /// </summary>
    public class BoatProfilesSyncCheckRequest
    {
        /// <summary>
        /// List of BoatProfile Ids that are synced on device
        /// </summary>
        public List<string> BoatProfiles { get; set; }

        /// <summary>
        /// Last sync timestamp of device, will be empty string if the device is installed / reinstalled
        /// </summary>
        public string LastSyncDate { get; set; }
    }
}
