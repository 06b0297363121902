/*
 * Syncs maintenance records for a list of engine serial numbers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Services.Sync
{
    public interface ISyncService
    {
        Task SyncMaintenance(IList<string> engineSerialNumbers);
    }
}
