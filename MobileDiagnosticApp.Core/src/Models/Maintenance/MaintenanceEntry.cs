using System;

namespace MobileDiagnosticApp.Core.Models.Maintenance
{
    /// <summary>
    /// A maintenance record as the cloud sends and receives it; the fields are those of the stored
    /// record (GenericDataAccess.Maintenance.IMaintenanceRecord).
    /// </summary>
    public class MaintenanceEntry
    {
        public string Id { get; set; }
        public string EngineSerial { get; set; }
        public string EngineSoftwareId { get; set; }
        public string EngineCalId { get; set; }
        public int MaintenanceType { get; set; }
        public string Notes { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public DateTimeOffset LastModifiedDate { get; set; }
        public string Author { get; set; }
        public string Source { get; set; }
        public double EngineHours { get; set; }
        public bool Replaced { get; set; }
        public bool SerialNumberVerified { get; set; }
        public int EngineId { get; set; }
    }
}
