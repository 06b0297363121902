/*
 * Stores one profile session as a Realm object and reaches its engine-info and fault records by
 * querying repositories for rows whose SessionId equals this Id. Save gives the object a GUID Id
 * when it has none, then hands it to a repository. The Set methods change fields inside Realm
 * write transactions, and most of them also stamp LastModifiedDate with UTC ticks. Deletion
 * through SetIsDeleted is soft and also flags the session's engine records, while Remove deletes
 * the engine records and then the session.
 */
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using GenericDataAccess.Profile;
using RealmDAL.Repository;
using Xamarin.Forms;
using RealmDAL.Models.Maintenance;
using GenericDataAccess.Maintenance;
using GenericDataAccess.Faults;
using RealmDAL.Models.Faults;

namespace RealmDAL.Models.Profile
{
    [Explicit]
    public class RealmProfileSession : RealmObject, IProfileSession
    {
        /// <summary>
        /// Empty until Save fills it with a new GUID string; engine and fault queries match
        /// SessionId against it, so changing it would detach records holding the old value.
        /// </summary>
        [PrimaryKey]
        public string Id {
            get;
            set;
        }

        public string ProfileId {
            get;
            set;
        }
        public string SessionName { get; set; } = "";

        /// <summary>
        /// One flag per engine position 1 to 4; SetEnginesSeen writes all four together.
        /// </summary>
        public bool Engine1Seen
        {
            get; set;
        } = false;

        public bool Engine2Seen
        {
            get; set;
        } = false;

        public bool Engine3Seen
        {
            get; set;
        } = false;

        public bool Engine4Seen
        {
            get; set;
        } = false;

        public bool IsSetupComplete { get; set; } = false;

        /// <summary>
        /// Holds DateTimeOffset.MinValue until SetLastConnection writes a value.
        /// </summary>
        public DateTimeOffset LastConnection
        {
            get;
            set;
        } = DateTimeOffset.MinValue;

        /// <summary>
        /// Returns the first engine-info record matching both this session and the engine id, or
        /// null when none matches.
        /// </summary>
        public IEngineInfo GetEngineInfo(int engineId)
        {
            var engines = new RealmRepository<RealmEngineInfo>().FindBy(ei => (ei.SessionId == Id && ei.EngineId == engineId));
            return engines.FirstOrDefault();

        }

        /// <summary>
        /// Each call runs a fresh query and copies the results into a new list, so the list's
        /// membership does not follow later changes in the realm.
        /// </summary>
        public List<IStoredFault> GetFaultsForEngineLocation(int engineId)
        {
            return new List<IStoredFault>(new RealmRepository<RealmFault>().FindBy(f => f.SessionId == Id && f.EnginePosition == engineId));
        }

        /// <summary>
        /// Like the method above, each get re-queries and builds a new list.
        /// </summary>
        public List<IStoredFault> Faults
        {
            get { return new List<IStoredFault>(new RealmRepository<RealmFault>().FindBy(f => f.SessionId == Id)); }
        }
        public List<IStoredFault> BlockedFaults
        {
            get { return new List<IStoredFault>(new RealmRepository<RealmFault>().FindBy(f => f.SessionId == Id && f.IsBlocked == true)); }
        }

        public List<IMaintenanceRecord> MaintenanceRecords
        {
            get { return new List<IMaintenanceRecord>(); }
        }


        /// <summary>
        /// False when the session has no engine records, since Any over an empty sequence is false.
        /// </summary>
        public bool HasAnyNonZeroRuntime { get {
                return new RealmRepository<RealmEngineInfo>().FindBy(ei => ei.SessionId == Id).Any(eng => eng.Runtime > 0);
            }
        }

        public string ActiveSensors
        {
            get;
            set;
        }
      

        /// <summary>
        /// Created on first use by Save or Remove; as a plain field it is not stored in the realm.
        /// </summary>
        RealmRepository<RealmBoatProfile> _repo;

        /// <summary>
        /// Assigning the Id before saving gives the stored object a primary key; a repeated call
        /// keeps the existing Id.
        /// </summary>
        public void Save()
        {
            if (_repo == null) _repo = new RealmRepository<RealmBoatProfile>();
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }
            _repo.Save(this);
        }

        /// <summary>
        /// Engine records are looked up and removed first, while this object's Id can still be
        /// read; after the session is removed its properties are no longer accessible.
        /// </summary>
        public void Remove()
        {
            if (_repo == null) _repo = new RealmRepository<RealmBoatProfile>();

            // First remove all of our RealmEngine classes.
            var engines = new RealmRepository<RealmEngineInfo>().FindBy(f => f.SessionId == Id);
            foreach (var item in engines)
            {
                item.Remove();
            }

            _repo.Remove(this);
        }


        /// <summary>
        /// Writes through this.Realm, so the object must already belong to a realm; the new value,
        /// a fresh UTC tick stamp and IsSynced = false commit in one transaction.
        /// </summary>
        public void SetActiveSensors(string activeSensors)
        {
            this.Realm.Write(() =>
            {
                this.ActiveSensors = activeSensors;
                var timestamp = DateTimeOffset.UtcNow.ToUniversalTime();
                this.LastModifiedDate = timestamp.Ticks;
                this.IsSynced = false;
            });
        }

        public void SetSessionName(string name)
        {
            this.Realm.Write(() =>
            {
                this.SessionName = name;
                var timestamp = DateTimeOffset.UtcNow.ToUniversalTime();
                this.LastModifiedDate = timestamp.Ticks;
                this.IsSynced = false;
            });
        }

        public void SetEnginesSeen(bool e1, bool e2, bool e3, bool e4)
        {
            this.Realm.Write(() =>
            {
                this.Engine1Seen = e1;
                this.Engine2Seen = e2;
                this.Engine3Seen = e3;
                this.Engine4Seen = e4;
                var timestamp = DateTimeOffset.UtcNow.ToUniversalTime();
                this.LastModifiedDate = timestamp.Ticks;
                this.IsSynced = false;
            });
        }

        /// <summary>
        /// Writes only while IsSetupComplete is false; once it is true, later calls change nothing,
        /// including calls that pass false.
        /// </summary>
        public void SetSetupComplete(bool value)
        {
            if( IsSetupComplete == false )
            {
                this.Realm.Write(() =>
                {
                    this.IsSetupComplete = value;
                });
            }
        }

        /// <summary>
        /// Unlike the setters above, leaves LastModifiedDate and IsSynced untouched.
        /// </summary>
        public void SetLastConnection(DateTimeOffset timestamp)
        {
            this.Realm.Write(() =>
            {
                this.LastConnection = timestamp;
            });
        }

        public string UserId
        {
            get;
            set;
        }

        public bool IsDeleted
        {
            get;
            set;
        }

        public bool IsSynced
        {
            get;
            set;
        }

        public DateTimeOffset LastModified
        {
            get;
            set;
        }
        /// <summary>
        /// Holds DateTimeOffset.Ticks values (100-nanosecond units) stamped by most setters;
        /// LastModified is a separate field, set only through SetLastModified.
        /// </summary>
        public long LastModifiedDate
        {
            get;
            set;
        }

        /// <summary>
        /// Stamps LastModifiedDate but leaves IsSynced as it is.
        /// </summary>
        public void SetUserId(string value)
        {
            this.Realm.Write(() =>
            {
                this.UserId = value;
                var timestamp = DateTimeOffset.UtcNow.ToUniversalTime();
                this.LastModifiedDate = timestamp.Ticks;
            });
        }

        /// <summary>
        /// The session's own write commits first, and each engine record is then flagged deleted
        /// and unsynced through its own calls; passing false changes only the session and leaves
        /// its engines as they are.
        /// </summary>
        public void SetIsDeleted(bool value)
        {
            this.Realm.Write(() =>
            {
                this.IsDeleted = value;
                var timestamp = DateTimeOffset.UtcNow.ToUniversalTime();
                this.LastModifiedDate = timestamp.Ticks;
            });

            // Update all RealmEngine instances for our session to also be deleted.
            if(value == true)
            {
                var items = new RealmRepository<RealmEngineInfo>().FindBy(f => f.SessionId == Id);
                foreach (var item in items)
                {
                    item.SetIsDeleted(true);
                    item.SetIsSynced(false);
                }
            }
        }

        /// <summary>
        /// Also stamps LastModifiedDate, so marking the session synced updates its modification
        /// time too.
        /// </summary>
        public void SetIsSynced(bool value)
        {
            this.Realm.Write(() =>
            {
                this.IsSynced = value;
                var timestamp = DateTimeOffset.UtcNow.ToUniversalTime();
                this.LastModifiedDate = timestamp.Ticks;
            });
        }

        public void SetLastModified(DateTimeOffset value)
        {
            this.Realm.Write(() =>
            {
                this.LastModified = value;
            });
        }

        /// <summary>
        /// Stores the given value as is, without touching IsSynced.
        /// </summary>
        public void SetLastModifiedDate(long value)
        {
            this.Realm.Write(() =>
            {
                this.LastModifiedDate = value;
            });
        }
    }
}
