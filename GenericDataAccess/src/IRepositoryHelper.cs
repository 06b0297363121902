/*
 * Lookup contract over stored records: fetch by type or by key, targeted fault, profile and
 * session queries, a bulk profile wipe, and string get and set of settings.
 */
using System.Collections.Generic;
using GenericDataAccess.Faults;
using GenericDataAccess.Profile;

namespace GenericDataAccess
{
    /// <summary>
    /// Queries over the stored records and the key/value settings store.
    /// </summary>
    public interface IRepositoryHelper
    {
        void RemoveAllProfileData();

        List<T> GetAllFromRepository<T>() where T : IDataObject;

        T GetByKey<T>(string key) where T : class, IDataObject;

        IStoredFault GetFault(string sessionId, string faultKey, int enginePos, bool includeDeleted = false);

        /// <summary>
        /// Same lookup narrowed by engine runtime; includeDeleted defaults to false in both
        /// overloads.
        /// </summary>
        IStoredFault GetFault(string sessionId, string faultKey, int enginePos, double runtime, bool includeDeleted = false);

        List<IBoatProfile> GetProfilesForModuleId(string module);

        List<IProfileSession> GetSessionsForProfile(string profileId);

        string GetProperty(string key);

        void SetProperty(string key, string value);
    }
}
