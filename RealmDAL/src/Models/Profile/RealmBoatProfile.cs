/*
 * Core persisted fields of a boat profile and the operations that save it, delete it with its
 * dependent records, and edit its module identity. Records are tied together through ProfileId:
 * module data and sessions are looked up by matching it to this profile's Id. The module setters
 * also stamp LastModifiedDate in UTC ticks and clear IsSynced in the same transaction, so the
 * change is marked as unsynced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GenericDataAccess.Profile;
using Realms;
using RealmDAL.Repository;

namespace RealmDAL.Models.Profile
{
    [Explicit()]
    public partial class RealmBoatProfile : RealmObject, IRealmObject, IBoatProfile
    {
        [PrimaryKey()]
        [Preserve()]
        public string Id{ get; set; }

        [Preserve()]
        public string ModuleId { get; set; }

        [Preserve()]
        public string ModuleName { get; set; }

        [Preserve()]
        public DateTimeOffset LastConnection { get; set; }

        public IModuleData ModuleData
        {
            // Queried afresh on every read; returns the first module data whose ProfileId matches,
            // or null when there is none.
            get
            {
                var modulesRepo = new RealmRepository<RealmModuleData>();
                return modulesRepo.FindBy(md => md.ProfileId == Id).FirstOrDefault();
            }
        }

        RealmRepository<RealmBoatProfile> _repo;
        public void Save()
        {
            if (_repo == null)
                _repo = new RealmRepository<RealmBoatProfile>();

            // Id is the primary key, so a new profile gets a random GUID string before its first
            // save; an existing Id is kept.
            if (string.IsNullOrEmpty(Id))
                Id = Guid.NewGuid().ToString();

            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null)
                _repo = new RealmRepository<RealmBoatProfile>();

            var sessionRepo = new RealmRepository<RealmProfileSession>();
            var moduleDataRepo = new RealmRepository<RealmModuleData>();

            // Sessions are matched by ProfileId; each session removes its own engine records.
            foreach(var session in sessionRepo.FindBy(f => f.ProfileId == Id))
            {
                session.Remove();
            }

            foreach(var moduleData in moduleDataRepo.FindBy(f => f.ProfileId == Id))
            {
                moduleData.Remove();
            }

            // The profile itself is removed last, after its sessions and module data, which are
            // found through its Id.
            _repo.Remove(this);
        }

        public void SetModuleName(string name)
        {
            Realm.Write(() =>
                            {
                                ModuleName = name;

                                var now = DateTime.Now;
                                now = now.ToUniversalTime();
                                LastModifiedDate = now.Ticks;
                                IsSynced = false;
                            });
        }

        public void SetModuleId(string moduleId)
        {
            Realm.Write(() =>
            {
                ModuleId = moduleId;

                var now = DateTime.Now;
                now = now.ToUniversalTime();
                LastModifiedDate = now.Ticks;
                IsSynced = false;
            });
        }

        public void SetLastConnection(DateTimeOffset timestamp)
        {
            // Unlike the module setters, this leaves LastModifiedDate and IsSynced untouched.
            Realm.Write(()=> { LastConnection = timestamp; });
        }
    }
}
