/*
 * Serves the shared data-access interface from Realm. Each query picks the concrete model from the
 * requested interface type, opens a new repository for that model's file and copies matching rows
 * into a list. The class is registered with the Xamarin.Forms dependency service. It also forwards
 * key-value property calls to RealmProperty and offers maintenance passes that open or compact
 * whole database files. Requests for types it does not handle return null rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GenericDataAccess;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Faults;
using GenericDataAccess.Maintenance;
using GenericDataAccess.Profile;
using RealmDAL.Models;
using RealmDAL.Models.ConnectedModules;
using RealmDAL.Models.Faults;
using RealmDAL.Models.Maintenance;
using RealmDAL.Models.Profile;
using RealmDAL.Repository;
using Realms;

[assembly: Xamarin.Forms.Dependency(typeof(RealmDAL.RealmRepositoryHelper))]

namespace RealmDAL
{
	/// <summary>
	/// AllMembers keeps the linker from stripping members reached only through the dependency
	/// service.
	/// </summary>
	[Preserve (AllMembers = true)]
    public class RealmRepositoryHelper : IRepositoryHelper {

        public RealmRepositoryHelper () {}

        /// <summary>
        /// Each repository opens its file and clears one model type in its own write transaction,
        /// so a failure midway leaves the earlier types already removed. Profile sessions, runtime
        /// bands, module data, device info and properties are untouched.
        /// </summary>
        public void RemoveAllProfileData()
        {
            new RealmRepository<RealmFault>().RemoveAll();
            new RealmRepository<RealmBoatProfile>().RemoveAll();
            new RealmRepository<RealmEngineInfo>().RemoveAll();
            new RealmRepository<RealmMaintenanceRecord>().RemoveAll();
        }

        /// <summary>
        /// Dispatches on the exact interface type: asking for RealmFault or any other concrete
        /// class returns null, as does an interface not listed. The list holds Realm-managed
        /// objects cast to the interface.
        /// </summary>
        public List<T> GetAllFromRepository<T> () where T : IDataObject
        {
            if(typeof(T) == typeof(IDeviceInfo))
            {
                // list of all the connected modules for analytics and debug purposes
                return new List<T>(new RealmRepository<RealmDeviceInfo>().GetAll().Cast<T>());
            }
            else if(typeof(T) == typeof(IStoredFault))
            {
                // list of all the faults that on the device
                return new List<T>(new RealmRepository<RealmFault>().GetAll().Cast<T>());
            }
            else if(typeof(T) == typeof(IBoatProfile))
            {
                // The list of profiles
                return new List<T>(new RealmRepository<RealmBoatProfile>().GetAll().Cast<T>());
            }
            else if(typeof(T) == typeof(IProfileSession))
            {
                // All the profile sessions
                return new List<T>(new RealmRepository<RealmProfileSession>().GetAll().Cast<T>());
            }
            else if(typeof(T) == typeof(IMaintenanceRecord))
            {
                // All the past issued maintenance records
                return new List<T>(new RealmRepository<RealmMaintenanceRecord>().GetAll().Cast<T>());
            }

            return null;
        }

        /// <summary>
        /// Matches records whose UserId equals userId or is empty, so records never assigned a user
        /// show up for every user; with userId "u1", rows with "u1" and with "" are returned.
        /// Deleted rows are left out unless includeDeletedRecords is true.
        /// </summary>
        public List<T> GetAllFromRepository<T> (string userId, bool includeDeletedRecords = false) where T : IDataObject
        {
            if(typeof(T) == typeof(IBoatProfile))
            {
                if (includeDeletedRecords)
                {
                    // list of all the profiles for a specific user
                    return new List<T>(new RealmRepository<RealmBoatProfile> ().FindBy (f => f.UserId == userId || f.UserId == "").ToList ().Cast<T>());
                }

                // list of all the profiles for a specific user
                return new List<T>(new RealmRepository<RealmBoatProfile> ().FindBy (f => (f.UserId == userId || f.UserId == "") && !f.IsDeleted).ToList ().Cast<T>());

            }
            else if(typeof(T) == typeof(IEngineInfo))
            {
                if (includeDeletedRecords)
                {
                    // list of all engines for a specific user
                    return new List<T>(new RealmRepository<RealmEngineInfo> ().FindBy (f => f.UserId == userId || f.UserId == "").ToList ().Cast<T>());
                }
                // list of all engines for a specific user
                return new List<T>(new RealmRepository<RealmEngineInfo> ().FindBy (f => (f.UserId == userId || f.UserId == "") && !f.IsDeleted).ToList ().Cast<T>());
            }
            else if(typeof(T) == typeof(IProfileSession))
            {
                if (includeDeletedRecords)
                {
                    return new List<T>(new RealmRepository<RealmProfileSession>().FindBy(ps => ps.UserId == userId || ps.UserId == "").ToList().Cast<T>());
                }
                // list of sessions for a specific user, by profile
                return new List<T>(new RealmRepository<RealmProfileSession>().FindBy(ps => (ps.UserId == userId || ps.UserId == "") && !ps.IsDeleted).ToList().Cast<T>());
            }

            return null;
        }

        /// <summary>
        /// Boat profiles and sessions use the primary-key lookup; device info is queried on Id and
        /// takes the first match. The as cast yields null for a missing key, and unhandled types
        /// return default(T), which is null under the class constraint.
        /// </summary>
        public T GetByKey<T>(string key) where T : class, IDataObject
        {
            if(typeof(T) == typeof(IBoatProfile))
            {
                return new RealmRepository<RealmBoatProfile>().FindByKey(key) as T;
            }
            else if(typeof(T) == typeof(IProfileSession))
            {
                return new RealmRepository<RealmProfileSession>().FindByKey(key) as T;
            }
            else if(typeof(T) == typeof(IDeviceInfo))
            {
                return new RealmRepository<RealmDeviceInfo>().FindBy(di => di.Id == key).FirstOrDefault() as T;
            }

            return default(T);
        }

        /// <summary>
        /// Returns the first fault matching session, key and engine position, or null; deleted
        /// faults count only when includeDeleted is true.
        /// </summary>
        public IStoredFault GetFault(string sessionId, string faultKey, int enginePos, bool includeDeleted = false)
        {
            if (includeDeleted)
            {
                return new RealmRepository<RealmFault> ().FindBy (f => f.SessionId == sessionId && f.FaultKey == faultKey && f.EnginePosition == enginePos)
                    .FirstOrDefault ();
            }
            else
            {
                return new RealmRepository<RealmFault> ().FindBy (f =>
                    f.SessionId == sessionId && f.FaultKey == faultKey && f.EnginePosition == enginePos && !f.IsDeleted)
                    .FirstOrDefault ();
            }
        }

        /// <summary>
        /// Adds an exact double comparison on EngineRuntime, so a stored runtime of 12.5 matches
        /// only 12.5, not 12.49.
        /// </summary>
        public IStoredFault GetFault(string sessionId, string faultKey, int enginePos, double runtime, bool includeDeleted = false)
        {
            if (includeDeleted)
            {
                return new RealmRepository<RealmFault>().FindBy(f => f.SessionId == sessionId && f.FaultKey == faultKey &&
                    f.EnginePosition == enginePos && f.EngineRuntime == runtime).FirstOrDefault();
            } 
            else
            {
                return new RealmRepository<RealmFault>().FindBy(f => f.SessionId == sessionId && f.FaultKey == faultKey &&
                    f.EnginePosition == enginePos && f.EngineRuntime == runtime && !f.IsDeleted).FirstOrDefault();
            }
        }

        /// <summary>
        /// Sorting by LastModifiedDate descending puts the newest profile first when several share
        /// a module id, so callers taking the first entry get the latest.
        /// </summary>
        public List<IBoatProfile> GetProfilesForModuleId (string module)
        {
            // get the most recent profile first incase of dupes.
            return new List<IBoatProfile> (new RealmRepository<RealmBoatProfile> ()
                .FindBy (p => p.ModuleId == module && !p.IsDeleted).OrderByDescending(x => x.LastModifiedDate));
        }

        /// <summary>
        /// Non-deleted sessions for one profile, in the order Realm returns them.
        /// </summary>
        public List<IProfileSession> GetSessionsForProfile(string profileId)
        {
            return new List<IProfileSession>(new RealmRepository<RealmProfileSession>().FindBy(s => s.ProfileId == profileId && !s.IsDeleted));
        }

        /// <summary>
        /// Compares serials ignoring case, so "ab12" matches a stored "AB12"; deleted records are
        /// not filtered here.
        /// </summary>
        public List<IMaintenanceRecord> GetMaintenanceBySerial(string serialNumber)
        {
            return new List<IMaintenanceRecord>(new RealmRepository<RealmMaintenanceRecord>()
                .FindBy(s => s.EngineSerial.Equals(serialNumber,StringComparison.OrdinalIgnoreCase)));
        }

		/// <summary>
		/// The four property methods only forward to RealmProperty's static methods.
		/// </summary>
		public string GetProperty(string key)
		{
			return RealmProperty.GetProperty (key);
		}

		public void RemoveProperty (string key)
		{
			RealmProperty.RemoveProperty (key);
		}

		public void SetProperty (string key, string value)
		{
			RealmProperty.SetProperty (key, value);
		}

		public void SetMultipleProperties (Dictionary<string, string> properties)
		{
			RealmProperty.SetMultipleProperties (properties);
		}

      /// <summary>
      /// Opening each file with its configuration runs any pending schema migration for it, and
      /// disposing releases the instance right away. Only the properties, profiles, subprofile and
      /// connected-module files are opened here; the fault and maintenance files migrate when a
      /// repository first opens them.
      /// </summary>
      public void ForceMigration()
      {
         RealmConfiguration config = RealmFactory.GetConfiguration(typeof(RealmProperty));

         Realm realm = Realm.GetInstance(config);
         realm.Dispose();


         config = RealmFactory.GetConfiguration(typeof(RealmBoatProfile));

         realm = Realm.GetInstance(config);
         realm.Dispose();
         

         config = RealmFactory.GetConfiguration(typeof(RealmModuleData));

         realm = Realm.GetInstance(config);
         realm.Dispose();

         config = RealmFactory.GetConfiguration(typeof(RealmDeviceInfo));

         realm = Realm.GetInstance(config);
         realm.Dispose();
      }

      /// <summary>
      /// Compacts the properties, profiles, subprofile, connected-module and fault files in turn.
      /// The maintenance file is left as is, and each Compact result is ignored.
      /// </summary>
      public void Compact()
      {
         var config = RealmFactory.GetConfiguration(typeof(RealmProperty));
         Realm.Compact(config);


         config = RealmFactory.GetConfiguration(typeof(RealmBoatProfile));
         Realm.Compact(config);


         config = RealmFactory.GetConfiguration(typeof(RealmModuleData));
         Realm.Compact(config);


         config = RealmFactory.GetConfiguration(typeof(RealmDeviceInfo));
         Realm.Compact(config);
         
         config = RealmFactory.GetConfiguration(typeof(RealmFault));
         Realm.Compact(config);
      }
    }
}
