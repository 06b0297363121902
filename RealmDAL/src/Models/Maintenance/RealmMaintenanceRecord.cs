/*
 * Stores one engine maintenance entry as a Realm object that also implements IMaintenanceRecord.
 * Callers change fields through UpdateRecord or SetDataFromCloud, which wrap assignments in
 * Realm.Write when the object is attached to a realm. They then persist or delete it through Save
 * and Remove, which hand the object to a RealmRepository created on first use. Save gives the
 * record a GUID key before its first write, so Id is set before the repository sees it.
 */
using Realms;
using System;
using RealmDAL.Repository;
using GenericDataAccess.Maintenance;

namespace RealmDAL.Models.Maintenance
{
    /// <summary>
    /// Explicit keeps this class out of Realm's default schema, so a configuration must list it;
    /// Preserve stops the linker from trimming members that Realm reaches only by reflection.
    /// </summary>
    [Explicit]
    [Preserve(AllMembers = true)]
    public class RealmMaintenanceRecord
        : RealmObject, IMaintenanceRecord
    {
        #region Properties
        [Preserve]
        public string? EngineSerial {get;set;}
        [Preserve]
        public string? EngineSoftwareId {get;set;}
        [Preserve]
        public string? EngineCalId {get;set;}
        [Preserve]
        public int MaintenanceType {get;set;}
        [Preserve]
        public string Notes {get;set;}
        [Preserve]
        public DateTimeOffset CreationDate {get;set;}
        [Preserve]
        public DateTimeOffset LastModifiedDate {get;set;}
        [Preserve]
        public string Author {get;set;}
        [Preserve]
        public string Source {get;set;}
        [Preserve]
        public double EngineHours {get;set;}
        [Preserve]
        public bool Replaced {get;set;}
        [Preserve]
        public bool SerialNumberVerified {get;set;}
        [Preserve]
        public int EngineId {get;set;}
        [Preserve]
        public string SessionId {get;set;}
        #endregion

        #region Save, Remove
        /// <summary>
        /// Primary key; Realm does not allow a managed object's key to change, which is why the
        /// managed branch of SetDataFromCloud never assigns it.
        /// </summary>
        [PrimaryKey, Preserve]
        public string Id { get; set; }

        /// <summary>
        /// Needs a managed object: Realm is null on a detached one, and a managed one accepts
        /// property changes only inside a write transaction. Only these four fields change, and
        /// CreationDate keeps its value.
        /// </summary>
        public void UpdateRecord(DateTimeOffset lastModified,
            string engineSerial,
            int selectedMaintenanceTypeIndex,
            string notes)
        {
            Realm.Write(() =>
            {
                LastModifiedDate = lastModified;
                EngineSerial = engineSerial;
                MaintenanceType = selectedMaintenanceTypeIndex;
                Notes = notes;
            });
        }

        /// <summary>
        /// Created on the first Save or Remove and reused for later calls on the same instance.
        /// </summary>
        RealmRepository<RealmMaintenanceRecord>? _repo;
        public void Save()
        {
            if (_repo == null)
                _repo = new RealmRepository<RealmMaintenanceRecord>();

            // A null or empty Id gets a new GUID string, while an existing Id is kept, so saving
            // twice targets the same key.
            if (string.IsNullOrEmpty(Id))
                Id = Guid.NewGuid().ToString();

            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
                _repo = new RealmRepository<RealmMaintenanceRecord>();

            _repo.Remove(this);
        }


        /// <summary>
        /// Copies twelve fields from data; EngineId and SessionId are not copied in either branch,
        /// so they keep their local values.
        /// </summary>
        public void SetDataFromCloud(IMaintenanceRecord data)
        {
            // the logic here is a bit nuanced
            // some instances of this object do not contain a live realm instance (those returned by singleAsync)
            // some DO contain a live realm instance (those returned by GetByCriteria)
            if (this.Realm != null)
            {
                // All twelve assignments run in one write transaction, so they commit together.
                Realm.Write(() =>
                {
                    EngineSerial = data.EngineSerial;
                    EngineSoftwareId = data.EngineSoftwareId;
                    EngineCalId = data.EngineCalId;
                    MaintenanceType = data.MaintenanceType;
                    Notes = data.Notes;
                    CreationDate = data.CreationDate;
                    LastModifiedDate = data.LastModifiedDate;
                    Author = data.Author;
                    Source = data.Source;
                    EngineHours = data.EngineHours;
                    Replaced = data.Replaced;
                    SerialNumberVerified = data.SerialNumberVerified;
                });
            }
            else
            {
                // A detached copy takes the incoming Id only when its own is null, so a key
                // already assigned locally is kept.
                if (Id == null)
                    Id = data.Id;

                EngineSerial = data.EngineSerial;
                EngineSoftwareId = data.EngineSoftwareId;
                EngineCalId = data.EngineCalId;
                MaintenanceType = data.MaintenanceType;
                Notes = data.Notes;
                CreationDate = data.CreationDate;
                LastModifiedDate = data.LastModifiedDate;
                Author = data.Author;
                Source = data.Source;
                EngineHours = data.EngineHours;
                Replaced = data.Replaced;
                SerialNumberVerified = data.SerialNumberVerified;
            }
        }

        #endregion
    }
}
