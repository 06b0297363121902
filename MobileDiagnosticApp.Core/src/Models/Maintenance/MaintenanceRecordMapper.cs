using GenericDataAccess.Maintenance;
using RealmDAL.Models.Maintenance;

namespace MobileDiagnosticApp.Core.Models.Maintenance
{
    /// <summary>
    /// Turns a maintenance entry from the cloud into a local record. The record keeps the entry's
    /// Id, so saving it overwrites the local copy of that entry instead of adding a second one.
    /// </summary>
    public static class MaintenanceRecordMapper
    {
        public static IMaintenanceRecord MapToMaintenanceRecord(MaintenanceEntry entry)
        {
            return new RealmMaintenanceRecord
            {
                Id = entry.Id,
                EngineSerial = entry.EngineSerial,
                EngineSoftwareId = entry.EngineSoftwareId,
                EngineCalId = entry.EngineCalId,
                MaintenanceType = entry.MaintenanceType,
                Notes = entry.Notes,
                CreationDate = entry.CreationDate,
                LastModifiedDate = entry.LastModifiedDate,
                Author = entry.Author,
                Source = entry.Source,
                EngineHours = entry.EngineHours,
                Replaced = entry.Replaced,
                SerialNumberVerified = entry.SerialNumberVerified,
                EngineId = entry.EngineId
            };
        }
    }
}
