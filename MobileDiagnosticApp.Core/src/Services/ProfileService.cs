/*
 * Keeps track of which boat profile and which session are current, and persists profiles,
 * sessions, engine data and faults through the repository helper and the data object factory. The
 * current profile and session are held only as ids; every read of CurrentProfile or CurrentSession
 * looks the record up again by key. AddNewProfile, StartNewSession or ResumePreviousSession must
 * set a session before the engine setters and fault methods run, because those dereference
 * CurrentSession or filter by the session id. Each new session gets engine info records for
 * positions 1 to 4. New fault records are created and saved later, on the main thread.
 */
using GenericDataAccess;
using GenericDataAccess.ConnectedModules;
using GenericDataAccess.Faults;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.Faults;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.ProfileService))]
namespace MobileDiagnosticApp.Core.Services
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ProfileService : IProfileService
    {
        /// <summary>
        /// Resolved in the constructor. GetCurrentProfile resolves it again if it is still null,
        /// for the case where the BLE service was not registered yet.
        /// </summary>
        private IBLEService _bleService;
        /// <summary>
        /// Ids only, not records. A cleared or empty id makes CurrentProfile fall back to the
        /// connected device, while CurrentSession returns null.
        /// </summary>
        private string _currentProfileId;
        private string _currentSessionId;
        private IDataObjectFactory _dataObjectFactory;
        /// <summary>
        /// Created directly. ClearFaultLog instead resolves its repository helper through
        /// DependencyService.
        /// </summary>
        private IRepositoryHelper _helper = new RealmDAL.RealmRepositoryHelper();
   
        public ProfileService()
        {
            _bleService = DependencyService.Get<IBLEService>();
            _dataObjectFactory = DependencyService.Get<IDataObjectFactory>();
        }
        public List<IBoatProfile> GetProfiles()
        {
            // ToList returns a materialised snapshot of all stored profiles.
            return _helper.GetAllFromRepository<IBoatProfile>().ToList();
        }

        public bool HasExistingDeviceProfile(string address)
        {
           // True when at least one stored profile is linked to this module address.
           return _helper.GetProfilesForModuleId(address).Any();
        }

        /// <summary>
        /// Saves the profile and its first session, then makes both current. The session gets four
        /// engine info records, all stamped with the same cloud user id and UTC tick count.
        /// </summary>
        public void AddNewProfile(IBoatProfile profile)
        {
            profile.Save();
            ICloudService cloudService = DependencyService.Get<ICloudService>();
            // A single timestamp is shared by all four engine records, so they match exactly.
            var dtTicks = DateTime.Now.ToUniversalTime().Ticks;
            var session = _dataObjectFactory.CreateProfileSession(profile.Id);
            session.Save();
            _dataObjectFactory.CreateEngineInfo(session.Id, 1, cloudService.UserId, dtTicks).Save();
            _dataObjectFactory.CreateEngineInfo(session.Id, 2, cloudService.UserId, dtTicks).Save();
            _dataObjectFactory.CreateEngineInfo(session.Id, 3, cloudService.UserId, dtTicks).Save();
            _dataObjectFactory.CreateEngineInfo(session.Id, 4, cloudService.UserId, dtTicks).Save();
            // Both ids must be set before SetLastConnection, which reaches the records only
            // through them.
            _currentProfileId = profile.Id;
            _currentSessionId = session.Id;
            SetLastConnection();
        }

        /// <summary>
        /// Requires a profile already linked to the address. GetCurrentProfile(address) returns
        /// null otherwise, and reading .Id on null throws.
        /// </summary>
        public void StartNewSession(string address)
        {
            var profileId = GetCurrentProfile(address).Id;
            // Sets _currentProfileId so that CurrentProfile on the next line resolves to this
            // profile.
            SetOfflineProfile(profileId);
            var session = _dataObjectFactory.CreateProfileSession(CurrentProfile.Id);
            session.Save();
            ICloudService cloudService = DependencyService.Get<ICloudService>();
            var dtTicks = DateTime.Now.ToUniversalTime().Ticks;
            _dataObjectFactory.CreateEngineInfo(session.Id, 1, cloudService.UserId, dtTicks).Save();
            _dataObjectFactory.CreateEngineInfo(session.Id, 2, cloudService.UserId, dtTicks).Save();
            _dataObjectFactory.CreateEngineInfo(session.Id, 3, cloudService.UserId, dtTicks).Save();
            _dataObjectFactory.CreateEngineInfo(session.Id, 4, cloudService.UserId, dtTicks).Save();
            // Until this line, _currentSessionId still refers to the previous session.
            _currentSessionId = session.Id;
            SetLastConnection();
        }

        /// <summary>
        /// The profile is taken from the stored session itself. An unknown session id leaves
        /// session null, and reading ProfileId then throws.
        /// </summary>
        public void ResumePreviousSession(string sessionId)
        {
            var session = _helper.GetByKey<IProfileSession>(sessionId);
            _currentProfileId = session.ProfileId;
            _currentSessionId = sessionId;
            SetLastConnection();
        }

        // The current profile and session are the most recent ones (Home and the browsers sort by it).
        void SetLastConnection()
        {
            // The null-conditional calls skip the stamp when there is no current profile or
            // session, for example after SetOfflineProfile with an empty id.
            CurrentProfile?.SetLastConnection(DateTimeOffset.Now);
            CurrentSession?.SetLastConnection(DateTimeOffset.Now);
        }

        /// <summary>
        /// With a stored id, the profile is fetched by key. Without one, it uses the first profile
        /// of the connected BLE device and caches that id. A null result is cached as null, so the
        /// next read tries the device again.
        /// </summary>
        public IBoatProfile CurrentProfile
        {
            get
            {
                if (!string.IsNullOrEmpty(_currentProfileId))
                {
                    return _helper.GetByKey<IBoatProfile>(_currentProfileId);
                }
                else
                {
                    var currentProfile = GetCurrentProfile();
                    _currentProfileId = currentProfile?.Id;
                    return currentProfile;
                }
            }
        }

        /// <summary>
        /// Never falls back to anything. It stays null until a session is created or resumed.
        /// </summary>
        public IProfileSession CurrentSession
        {
            get
            {
                if (!string.IsNullOrEmpty(_currentSessionId))
                {
                    return _helper.GetByKey<IProfileSession>(_currentSessionId);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns null when the BLE service cannot be resolved or no device is connected.
        /// </summary>
        public IBoatProfile GetCurrentProfile()
        {
            if (_bleService == null)
            {
                _bleService = DependencyService.Get<IBLEService>();
            }
            
            var deviceInfo = _bleService?.GetConnectedDeviceInfo();
            if (deviceInfo == null)
            {
                return null;
            }
            return GetCurrentProfile(deviceInfo.Address);
        }

        private IBoatProfile GetCurrentProfile(string macAddress)
        {
            // The ?. guards a null result from the helper. When several profiles share the
            // address, only the first is returned.
            return _helper.GetProfilesForModuleId(macAddress)?.FirstOrDefault();
        }

        /// <summary>
        /// Only publishes a "profile deleted" message carrying the profile id, with this service as
        /// sender. Nothing is removed from the repository in this method.
        /// </summary>
        public void DeleteProfile(IBoatProfile profile)
        {
            MessagingCenter.Send<IProfileService, string>(this, "profile deleted", profile.Id);
        }

        /// <summary>
        /// A null or empty id clears both current ids. An id with no stored profile leaves
        /// everything unchanged. A valid id switches the profile but keeps the current session id.
        /// </summary>
        public void SetOfflineProfile(string profileId)
        {
            if (String.IsNullOrEmpty(profileId))
            {
                SystemLog.Instance.Debug("Clearing current profile");
                _currentProfileId = null;
                _currentSessionId = null;
                return;
            }

            IBoatProfile boatProfile = _helper.GetByKey<IBoatProfile>(profileId);

            if (boatProfile != null)
            {
                _currentProfileId = boatProfile.Id;
            }
        }

        public void RemoveAllProfiles()
        {
            _currentProfileId = null;
            // The profile id is cleared before the stored profile data is removed.
            _helper.RemoveAllProfileData();
        }

        /// <summary>
        /// Writes positions 1 to 4 unconditionally, so null or empty values overwrite too. Requires
        /// a current session whose engine info exists for every position.
        /// </summary>
        public void SetSoftwareIds(string swid1, string swid2, string swid3, string swid4)
        {
            var session = CurrentSession;
            session.GetEngineInfo(1).SetSoftwareId(swid1);
            session.GetEngineInfo(2).SetSoftwareId(swid2);
            session.GetEngineInfo(3).SetSoftwareId(swid3);
            session.GetEngineInfo(4).SetSoftwareId(swid4);
        }

        /// <summary>
        /// Only positive runtimes are written. For example, (12.5, 0, -1, 3) updates engines 1 and
        /// 4 and leaves 2 and 3 as stored.
        /// </summary>
        public void SetRuntimes(double run1, double run2, double run3, double run4)
        {
            var session = CurrentSession;
            if (run1 > 0)
                session.GetEngineInfo(1).SetRuntime(run1);
            if (run2 > 0)
                session.GetEngineInfo(2).SetRuntime(run2);
            if (run3 > 0)
                session.GetEngineInfo(3).SetRuntime(run3);
            if (run4 > 0)
                session.GetEngineInfo(4).SetRuntime(run4);
        }

        /// <summary>
        /// Null, empty or whitespace serials are skipped. The same verified flag applies to every
        /// serial that is written.
        /// </summary>
        public void SetSerialNumbers(string sn1, string sn2, string sn3, string sn4, bool isVerifiedSerial = false)
        {
            var session = CurrentSession;
            if (!string.IsNullOrWhiteSpace(sn1))
                session.GetEngineInfo(1).SetSerialNumber(sn1, isVerifiedSerial);
            if (!string.IsNullOrWhiteSpace(sn2))
                session.GetEngineInfo(2).SetSerialNumber(sn2, isVerifiedSerial);
            if (!string.IsNullOrWhiteSpace(sn3))
                session.GetEngineInfo(3).SetSerialNumber(sn3, isVerifiedSerial);
            if (!string.IsNullOrWhiteSpace(sn4))
                session.GetEngineInfo(4).SetSerialNumber(sn4, isVerifiedSerial);
        }

        /// <summary>
        /// Like SetSoftwareIds, all four positions are written, whatever the values.
        /// </summary>
        public void SetCalibrationIds(string cal1, string cal2, string cal3, string cal4)
        {
            var session = CurrentSession;
            session.GetEngineInfo(1).SetCalibrationId(cal1);
            session.GetEngineInfo(2).SetCalibrationId(cal2);
            session.GetEngineInfo(3).SetCalibrationId(cal3);
            session.GetEngineInfo(4).SetCalibrationId(cal4);
        }

        public void SetModuleData(IModuleData moduleData)
        {
            // Links the module data to the current profile id before saving. If no profile is
            // current, the id passed is null.
            moduleData.SetOwningProfile(_currentProfileId);
            moduleData.Save();
        }

        #region Faults

        /// <summary>
        /// Silences the current session's fault matching key and engine position. Returns false
        /// when no fault matches or when the lookup throws; a throw is logged.
        /// </summary>
        public bool AddIgnoredFault(string key, int enginePosition)
        {
            try
            {
                var fault = _helper.GetFault(_currentSessionId, key, enginePosition);

                if (fault != null)
                {
                    fault.SetIsSilenced(true);
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                SystemLog.Instance.Error($"ProfileService.AddIgnoredFault Error: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no fault matches. There is no try/catch here, so lookup exceptions
        /// reach the caller.
        /// </summary>
        public void RemoveIgnoredFault(string key, int enginePosition)
        {
            var fault = _helper.GetFault(_currentSessionId, key, enginePosition);

            if (fault != null)
            {
                fault.SetIsSilenced(false);
            }
        }

        /// <summary>
        /// Same lookup as RemoveIgnoredFault, but it clears the blocked flag instead of the
        /// silenced one.
        /// </summary>
        public void RemoveBlockedFault(string key, int enginePosition)
        {
            var fault = _helper.GetFault(_currentSessionId, key, enginePosition);

            if (fault != null)
            {
                fault.SetIsBlocked(false);
            }
        }

        public void RemoveFault(string key, int enginePosition)
        {
            _helper.GetFault(_currentSessionId, key, enginePosition);
        }



        /// <summary>
        /// A fault with the same key and engine position in the current session has its count
        /// increased, and its translations are refreshed first if they are still incomplete.
        /// Otherwise a new stored fault is queued.
        /// </summary>
        public void AddFault(Fault fault)
        {
            string baseFaultJSON;

            // The flag chooses the concrete type to cast the base to. A base of the other type
            // throws InvalidCastException.
            if (fault.IsUniversalFault)
            {
                baseFaultJSON = JsonConvert.SerializeObject((UniversalFault)fault.Base);
            }
            else
            {
                baseFaultJSON = JsonConvert.SerializeObject((LegacyFault)fault.Base);
            }

            var existingFault = _helper.GetFault(_currentSessionId, fault.FaultKey, fault.EnginePosition, true);

            if(existingFault != null)
            {
                // Complete translations are kept and not overwritten; only the count and timestamp
                // advance.
                if (existingFault.IsTranslationComplete)
                {
                    existingFault.IncreaseCount(fault.TimeStamp);
                    SystemLog.Instance.Info(
                        $"AddSavedFault IncrementFault key[{fault.EnginePosition}] key[{fault.FaultKey}] SWVersion[{fault.SoftwareVersion ?? String.Empty}] InputDate[{fault.TimeStamp}]");

                }
                else {
                    existingFault.UpdateFaultTranslations(baseFaultJSON,
                        fault.FaultTypeId,
                        fault.FailureTypeId,
                        fault.ActionId,
                        fault.ShortId,
                        fault.LongId,
                        fault.FaultTypeText,
                        fault.FailureTypeText,
                        fault.ActionText,
                        fault.ShortText,
                        fault.LongText,
                        fault.IsTranslationComplete);
                    existingFault.IncreaseCount(fault.TimeStamp);
                    SystemLog.Instance.Info(
                            $"AddSavedFault update fault translations and IncrementFault key[{fault.EnginePosition}] key[{fault.FaultKey}] SWVersion[{fault.SoftwareVersion ?? String.Empty}] InputDate[{fault.TimeStamp}]");
                }
            }
            else
            { 
                // The record is built and saved later on the main thread, so it is not stored yet
                // when AddFault returns. The lambda reads _currentSessionId when it runs, not when
                // it is queued.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var storedFault = _dataObjectFactory.CreateStoredFault(baseFaultJSON,
                    _currentSessionId,
                    fault.FaultKey,
                    fault.FaultId,
                    fault.IsUniversalFault,
                    fault.SoftwareVersion,
                    fault.FailureTypeId,
                    fault.ActionId,
                    fault.ShortId,
                    fault.LongId,
                    fault.EnginePosition,
                    fault.FailureTypeText,
                    fault.FaultTypeText,
                    fault.ActionText,
                    fault.ShortText,
                    fault.LongText,
                    fault.FaultTypeId,
                    fault.IsTranslationComplete,
                    fault.TimeStamp,
                    DateTime.Now.ToUniversalTime().Ticks);


                    SystemLog.Instance.Info($"AddSavedFault " +
                    $"Engine[{storedFault.EnginePosition}] key[{storedFault.FaultKey}] SWVersion[{storedFault.SoftwareVersion ?? String.Empty}] InputDate[{storedFault.TimeStamp}]");

                    storedFault.Save();
                });
            }
        }

    

        /// <summary>
        /// The lookup also matches on EngineRuntime. The same key at the same position but a
        /// different runtime therefore gets its own record. An exact match is left as is, with no
        /// count increase.
        /// </summary>
        public void AddLoggedFault(Fault fault)
        {
            string baseFaultJSON;

            if (fault.IsUniversalFault)
            {
                baseFaultJSON = JsonConvert.SerializeObject((UniversalFault)fault.Base);
            }
            else
            {
                baseFaultJSON = JsonConvert.SerializeObject((LegacyFault)fault.Base);
            }

            var existingFault = _helper.GetFault(_currentSessionId, fault.FaultKey, fault.EnginePosition, fault.EngineRuntime, true);

            if (existingFault == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var storedFault = _dataObjectFactory.CreateStoredFault(baseFaultJSON,
                    _currentSessionId,
                    fault.FaultKey,
                    fault.FaultId,
                    fault.IsUniversalFault,
                    fault.SoftwareVersion,
                    fault.FailureTypeId,
                    fault.ActionId,
                    fault.ShortId,
                    fault.LongId,
                    fault.EnginePosition,
                    fault.FailureTypeText,
                    fault.FaultTypeText,
                    fault.ActionText,
                    fault.ShortText,
                    fault.LongText,
                    fault.FaultTypeId,
                    fault.IsTranslationComplete,
                    fault.TimeStamp,
                    fault.EngineRuntime,
                    DateTime.Now.ToUniversalTime().Ticks);


                    SystemLog.Instance.Info($"AddSavedFault Engine[{storedFault.EnginePosition}] key[{storedFault.FaultKey}] SWVersion[{storedFault.SoftwareVersion ?? String.Empty}] InputDate[{storedFault.TimeStamp}]");

                    storedFault.Save();
                });
            }

        }

        /// <summary>
        /// Searches CurrentSession.Faults directly rather than going through the helper. With no
        /// current session, the null dereference is caught and logged, and the method returns
        /// false.
        /// </summary>
        public bool AddBlockedFault(string faultKey, int enginePosition)
        {
            try
            {
                var fault = CurrentSession.Faults.FirstOrDefault(f => f.FaultKey == faultKey && f.EnginePosition == enginePosition);
                if (fault != null)
                {
                    fault.SetIsBlocked(true);
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                SystemLog.Instance.Error($"ProfileService.AddBlockedFault Error: {e.Message}");
                return false;
            }
        }

        public void ClearFaults()
        {
            foreach (var fault in CurrentSession.Faults)
            {
                _ = fault.IsBlocked;
            }
        }

        /// <summary>
        /// Unblocks every fault in the current session's blocked list.
        /// </summary>
        public void ClearBlockedFaults()
        {
            foreach (var fault in CurrentSession.BlockedFaults)
            {
                fault.SetIsBlocked(false);
            }
        }

        /// <summary>
        /// First sends the ResetFaultLog command to the module, then deletes the local records of
        /// the current session that were retrieved from the log.
        /// </summary>
        public void ClearFaultLog()
        {
            // send a clear log command
            DependencyService.Get<IModuleService>()
                .ExecuteModuleCommand(Core.Models.BLE.ModuleCommands.ResetFaultLog, 0x0f, 0x01);

            // The filter reads CurrentSession once per stored fault, and each read is a lookup by
            // key. ToList materialises the matches before the loop removes them, so the query is
            // not enumerated while records are being deleted.
            var logFaultsInSession = DependencyService.Get<IRepositoryHelper>().GetAllFromRepository<IStoredFault>()
                .Where(sf => sf.SessionId == CurrentSession.Id && sf.RetrievedFromLog).ToList();

            foreach (var faultLogFault in logFaultsInSession)
            {
                faultLogFault.Remove();
            }
        }

        #endregion Faults
    }
}
