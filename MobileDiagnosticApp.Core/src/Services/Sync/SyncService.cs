using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GenericDataAccess.Maintenance;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.Maintenance;
using RealmDAL;
using RealmDAL.Models.Maintenance;
using RealmDAL.Repository;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.Sync.SyncService))]
namespace MobileDiagnosticApp.Core.Services.Sync
{
    /// <summary>
    /// Sends the stored maintenance records of the given engines to the cloud and applies the
    /// server's list after the sync: a record kept here takes the cloud's fields through
    /// SetDataFromCloud (its Id, EngineId and SessionId stay), a record new to this device is saved.
    /// When the sync does not complete, nothing changes here.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class SyncService : ISyncService
    {
        public async Task SyncMaintenance(IList<string> engineSerialNumbers)
        {
            var helper = new RealmRepositoryHelper();
            var request = new MaintenanceSyncRequest { EngineSerialNumbers = engineSerialNumbers.ToList() };
            request.MaintenanceEntries.AddRange(engineSerialNumbers.SelectMany(helper.GetMaintenanceBySerial).Select(ToEntry));

            var result = await DependencyService.Get<ICloudService>().SyncMaintenance(request);
            if (result == null)
                return;

            var repository = new RealmRepository<RealmMaintenanceRecord>();
            foreach (var entry in result)
            {
                var cloudRecord = MaintenanceRecordMapper.MapToMaintenanceRecord(entry);
                var record = repository.FindByKey(entry.Id);
                if (record != null)
                    record.SetDataFromCloud(cloudRecord);
                else
                    cloudRecord.Save();
            }
        }

        static MaintenanceEntry ToEntry(IMaintenanceRecord record)
        {
            return new MaintenanceEntry
            {
                Id = record.Id,
                EngineSerial = record.EngineSerial,
                EngineSoftwareId = record.EngineSoftwareId,
                EngineCalId = record.EngineCalId,
                MaintenanceType = record.MaintenanceType,
                Notes = record.Notes,
                CreationDate = record.CreationDate,
                LastModifiedDate = record.LastModifiedDate,
                Author = record.Author,
                Source = record.Source,
                EngineHours = record.EngineHours,
                Replaced = record.Replaced,
                SerialNumberVerified = record.SerialNumberVerified,
                EngineId = record.EngineId
            };
        }
    }
}
