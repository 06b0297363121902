using System;

namespace GenericDataAccess.Maintenance
{
    /// <summary>
    /// A maintenance entry for an engine, found by its serial; MaintenanceType holds the
    /// MaintenanceType value as an int.
    /// </summary>
    public interface IMaintenanceRecord : IDataObject
    {
        string Id { get; }
        string EngineSerial { get; }
        string EngineSoftwareId { get; }
        string EngineCalId { get; }
        int MaintenanceType { get; }
        string Notes { get; }
        DateTimeOffset CreationDate { get; }
        DateTimeOffset LastModifiedDate { get; }
        string Author { get; }
        string Source { get; }
        double EngineHours { get; }
        bool Replaced { get; }
        bool SerialNumberVerified { get; }
        int EngineId { get; }

        void UpdateRecord(DateTimeOffset lastModified, string engineSerial, int selectedMaintenanceTypeIndex, string notes);
    }
}
