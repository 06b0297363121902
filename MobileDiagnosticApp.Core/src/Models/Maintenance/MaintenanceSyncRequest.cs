using System.Collections.Generic;

namespace MobileDiagnosticApp.Core.Models.Maintenance
{
    /// <summary>
    /// Body of Maintenance/Sync: the local entries of the given engines; the answer is the
    /// server's list after the sync.
    /// </summary>
    public class MaintenanceSyncRequest
    {
        public List<string> EngineSerialNumbers { get; set; }

        public List<MaintenanceEntry> MaintenanceEntries { get; set; }

        public MaintenanceSyncRequest()
        {
            EngineSerialNumbers = new List<string>();
            MaintenanceEntries = new List<MaintenanceEntry>();
        }
    }
}
