/*
 * Persists one runtime band, an RPM range from RpmLow to RpmHigh with a time in minutes and an
 * Index, as a Realm object that saves and removes itself through its own repository.
 */
using GenericDataAccess.Profile;
using Realms;
using System;
using RealmDAL.Repository;

namespace RealmDAL.Models.Profile
{
    public class RealmRuntimeBand : RealmObject, IRuntimeBand
    {
        [PrimaryKey]
        public string Id {get; set;}

        public int Index
        {
            get;
            set;
        }

        public int RpmHigh
        {
            get;
            set;
        }

        public int RpmLow
        {
            get;
            set;
        }

        public int TimeInMinutes
        {
            get;
            set;
        }

        RealmRepository<RealmRuntimeBand> _repo;

        /// <summary>
        /// Each instance builds its repository here, so Save and Remove use it without a null
        /// check.
        /// </summary>
        public RealmRuntimeBand()
        {
            _repo = new RealmRepository<RealmRuntimeBand>();
        }

        /// <summary>
        /// A new GUID Id is assigned only when Id is empty; an existing Id is kept across repeated
        /// saves.
        /// </summary>
        public void Save()
        {
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }
            _repo.Save(this);
        }

        public void Remove()
        {
            _repo.Remove(this);
        }

    }
}
