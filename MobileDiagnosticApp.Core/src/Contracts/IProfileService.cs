/*
 * Declares boat profile and session management: the current profile and session, adding, listing,
 * deleting and clearing profiles, and starting a session for a device address or resuming one by
 * id. It also stores per-engine details, module data, and ignored, blocked, active and logged
 * faults.
 */
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Core.Models.Faults;
using System.Collections.Generic;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IProfileService
    {
        IBoatProfile CurrentProfile { get; }

        IProfileSession CurrentSession { get; }

        bool HasExistingDeviceProfile(string address);

        List<IBoatProfile> GetProfiles();

        void AddNewProfile(IBoatProfile profile);

        void StartNewSession(string address);

        void ResumePreviousSession(string sessionId);

        void DeleteProfile(IBoatProfile profile);

        void SetOfflineProfile(string profileId);

        /// <summary>
        /// SetSoftwareIds, SetRuntimes, SetSerialNumbers and SetCalibrationIds each take four
        /// values, numbered 1 to 4.
        /// </summary>
        void SetSoftwareIds(string swid1, string swid2, string swid3, string swid4);

        void SetRuntimes(double run1, double run2, double run3, double run4);

        void SetSerialNumbers(string sn1, string sn2, string sn3, string sn4, bool isVerifiedSerial = false);

        void SetCalibrationIds(string cal1, string cal2, string cal3, string cal4);

        void SetModuleData(IModuleData moduleData);

        /// <summary>
        /// AddIgnoredFault and AddBlockedFault return a bool, while their Remove counterparts
        /// return nothing.
        /// </summary>
        bool AddIgnoredFault(string key, int engineId);

        void RemoveIgnoredFault(string key, int engineId);

        bool AddBlockedFault(string faultKey, int engineId);

        void RemoveBlockedFault(string key, int engineId);

        void AddFault(Fault fault);

        void AddLoggedFault(Fault fault);

        void ClearFaults();

        void ClearBlockedFaults();

        void ClearFaultLog();

        void RemoveAllProfiles();
    }
}
