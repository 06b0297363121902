/*
 * Each Create method takes the fields a record needs when it is made and returns an interface
 * type, so callers work only against the data-access contracts. The fault creators take the most
 * fields, and their parameter order differs from the matching update method on IStoredFault.
 */
using System;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Faults;
using GenericDataAccess.Profile;

namespace GenericDataAccess
{
    /// <summary>
    /// Creates new, unsaved records behind the data-access interfaces.
    /// </summary>
    public interface IDataObjectFactory
    {
        /// <summary>
        /// rssi defaults to 0 when the caller has no signal reading; the created record exposes
        /// Distance, not rssi.
        /// </summary>
        IDeviceInfo CreateDeviceInfo(string name, string address, int rssi = 0);

        IBoatProfile CreateBoatProfile(string moduleId, string moduleName, string userId, long lastModifiedDate);

        IProfileSession CreateProfileSession(string profileId);

        IEngineInfo CreateEngineInfo(string sessionId, int engineId, string userId, long lastModifiedDate);

        /// <summary>
        /// Here failureTypeText comes before faultTypeText, and faultTypeId follows the texts,
        /// unlike UpdateFaultTranslations. Positional arguments must follow this list.
        /// </summary>
        IStoredFault CreateStoredFault(string baseFault, string sessionId, string faultKey, int faultId,
            bool isUniversal, string software, int failureTypeId, int actionId, int shortId, int longId, int enginePosition,
            string failureTypeText, string faultTypeText, string actionText, string shortText, string longText, int faultTypeId,
            bool translationComplete, DateTimeOffset time, long lastModifiedDate, string id = "");

        /// <summary>
        /// Same fields as the overload above, plus runtime between time and lastModifiedDate.
        /// Passing a runtime argument after time is what selects this overload.
        /// </summary>
        IStoredFault CreateStoredFault(string baseFault, string sessionId, string faultKey, int faultId,
            bool isUniversal, string software, int failureTypeId, int actionId, int shortId, int longId, int enginePosition,
            string failureTypeText, string faultTypeText, string actionText, string shortText, string longText, int faultTypeId,
            bool translationComplete, DateTimeOffset time, double runtime, long lastModifiedDate, string id = "");

        IModuleData CreateModuleData();

        IRuntimeBand CreateRuntimeBand(int index, int rpmLow, int rpmHigh, int minutes);
    }
}
