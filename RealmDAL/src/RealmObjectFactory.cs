/*
 * Builds unsaved Realm model instances behind the data-access interfaces. The class is registered
 * with the Xamarin.Forms dependency service, so shared code can create records without referencing
 * Realm types. Each method fills the given fields plus fixed defaults and returns the object
 * unmanaged. The object reaches a database only once a repository saves it.
 */
using GenericDataAccess;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Faults;
using GenericDataAccess.Maintenance;
using GenericDataAccess.Profile;
using RealmDAL.Models.ConnectedModules;
using RealmDAL.Models.Faults;
using RealmDAL.Models.Maintenance;
using RealmDAL.Models.Profile;
using System;

[assembly: Xamarin.Forms.Dependency(typeof(RealmDAL.RealmObjectFactory))]

namespace RealmDAL
{
    /// <summary>
    /// Implements IDataObjectFactory; each method pairs one interface with its Realm model class.
    /// </summary>
    public class RealmObjectFactory : IDataObjectFactory {
        #region Module Info
        /// <summary>
        /// RSSI defaults to 0 when the caller has no signal reading.
        /// </summary>
        public IDeviceInfo CreateDeviceInfo (string name, string address, int rssi = 0)
        {
            return new RealmDeviceInfo () {
                Name = name,
                Address = address,
                RSSI = rssi
            };
        }
        #endregion

        #region Boat Profiles
        /// <summary>
        /// New profiles start with IsSynced and IsDeleted false, so they count as unsynced, live
        /// records until something changes those flags.
        /// </summary>
        public IBoatProfile CreateBoatProfile(string moduleId, string moduleName, string userId, long lastModifiedDate)
        {
            return new RealmBoatProfile()
            {
                ModuleName = moduleName,
                ModuleId = moduleId,
                UserId = userId,
                IsSynced = false,
                IsDeleted = false,
                LastModifiedDate = lastModifiedDate
            };
        }

        /// <summary>
        /// Only the profile link is set; the session's other fields keep their model defaults.
        /// </summary>
        public IProfileSession CreateProfileSession(string profileId)
        {
            return new RealmProfileSession()
            {
                ProfileId = profileId
            };
        }

        /// <summary>
        /// Same unsynced, undeleted start state as boat profiles, keyed to a session and an engine
        /// number.
        /// </summary>
        public IEngineInfo CreateEngineInfo(string sessionId, int engineId, string userId, long lastModifiedDate)
        {
            return new RealmEngineInfo()
            {
                SessionId = sessionId,
                EngineId = engineId,
                UserId = userId,
                IsSynced = false,
                IsDeleted = false,
                LastModifiedDate = lastModifiedDate
            };
        }
        #endregion

        #region Stored Fault
        /// <summary>
        /// Builds a fault seen live: FaultCount starts at 1, and the silenced, blocked, synced and
        /// deleted flags all start false.
        /// </summary>
        public IStoredFault CreateStoredFault(string baseFault, string sessionId, string faultKey, int faultId,
            bool isUniversal, string software, int failureTypeId, int actionId, int shortId, int longId, int enginePosition,
            string failureTypeText, string faultTypeText, string actionText, string shortText, string longText, int faultTypeId, 
            bool translationComplete, DateTimeOffset time, long lastModifiedDate, string id = "")
        {
            var storedFault = new RealmFault()
            {
                SessionId = sessionId,
                BaseFaultJSON = baseFault,
                FaultKey = faultKey,
                FaultId = faultId,
                IsUniversalFault = isUniversal,
                SoftwareVersion = software,
                FailureTypeId = failureTypeId,
                ActionId = actionId,
                ShortId = shortId,
                LongId = longId,
                EnginePosition = enginePosition,
                TimeStamp = time,
                FaultCount = 1,
                IsDeleted = false,
                IsSynced = false,
                LastModifiedDate = lastModifiedDate,
                IsSilenced = false,
                IsBlocked = false,
                FaultTypeId = faultTypeId,
                FaultTypeText = faultTypeText,
                FailureTypeText = failureTypeText,
                ActionText = actionText,
                ShortText = shortText,
                LongText = longText,
                IsTranslationComplete = translationComplete
            };

            // A blank or whitespace id leaves Id as RealmFault sets it; only a real value is
            // copied, so callers can rebuild a record with its existing key.
            if (!string.IsNullOrWhiteSpace(id))
            {
                storedFault.Id = id;
            }

            return storedFault;
        }

        /// <summary>
        /// Overload for faults read back from an engine log: it adds EngineRuntime and marks
        /// RetrievedFromLog true, fields the first overload leaves at their defaults. GetFault's
        /// runtime overload matches on that stored runtime.
        /// </summary>
        public IStoredFault CreateStoredFault(string baseFault, string sessionId, string faultKey, int faultId,
            bool isUniversal, string software, int failureTypeId, int actionId, int shortId, int longId, int enginePosition,
            string failureTypeText, string faultTypeText, string actionText, string shortText, string longText, int faultTypeId,
            bool translationComplete, DateTimeOffset time, double runtime, long lastModifiedDate, string id = "")
        {
            var storedFault = new RealmFault()
            {
                SessionId = sessionId,
                BaseFaultJSON = baseFault,
                FaultKey = faultKey,
                FaultId = faultId,
                IsUniversalFault = isUniversal,
                SoftwareVersion = software,
                FailureTypeId = failureTypeId,
                ActionId = actionId,
                ShortId = shortId,
                LongId = longId,
                EnginePosition = enginePosition,
                TimeStamp = time,
                FaultCount = 1,
                IsDeleted = false,
                IsSynced = false,
                LastModifiedDate = lastModifiedDate,
                IsSilenced = false, 
                IsBlocked = false,
                FaultTypeId = faultTypeId,
                FaultTypeText = faultTypeText,
                FailureTypeText = failureTypeText,
                ActionText = actionText,
                ShortText = shortText,
                LongText = longText,
                IsTranslationComplete = translationComplete,
                EngineRuntime = runtime,
                RetrievedFromLog = true
            };

            // Same id rule as the first overload.
            if (!string.IsNullOrWhiteSpace(id))
            {
                storedFault.Id = id;
            }

            return storedFault;
        }
        #endregion

        #region Module Data
        /// <summary>
        /// Returns an empty module data record for the caller to fill.
        /// </summary>
        public IModuleData CreateModuleData()
        {
            return new RealmModuleData();
        }
        #endregion

        #region Runtime Band
        /// <summary>
        /// Copies the four values as given, with no check that rpmLow is below rpmHigh or that
        /// minutes is non-negative; for example index 2, 1000 to 2000 rpm, 45 minutes.
        /// </summary>
        public IRuntimeBand CreateRuntimeBand(int index, int rpmLow, int rpmHigh, int minutes)
        {
            return new RealmRuntimeBand()
            {
                Index = index,
                RpmLow = rpmLow,
                RpmHigh = rpmHigh,
                TimeInMinutes = minutes
            };
        }
        #endregion

        #region Maintenance
        /// <summary>
        /// Returns an empty maintenance record; no fields are set here.
        /// </summary>
        public IMaintenanceRecord CreateMaintenance()
        {
            return new RealmMaintenanceRecord();
        }
        #endregion
    }
}
