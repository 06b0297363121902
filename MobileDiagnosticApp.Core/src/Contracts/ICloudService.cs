/*
 * Declares the app's cloud calls: sign-in and sign-out with the user's id, provider and profile,
 * fault decoding and refresh, license registration and release, dealer lookup, update checks, and
 * maintenance records fetched, synced or verified by engine serial number.
 */
using GenericDataAccess.Faults;
using MobileDiagnosticApp.Cloud.Models.UserProfile;
using MobileDiagnosticApp.Core.Models.Faults;
using MobileDiagnosticApp.Core.Models.License;
using MobileDiagnosticApp.Core.Models.Maintenance;
using Mercury.Licensing.Infrastructure.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using MobileDiagnosticApp.Cloud.Models.Updates.Responses;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface ICloudService
    {
        /// <summary>
        /// The tuple's bool and string parts are unnamed, so callers read them as Item1 and Item2.
        /// </summary>
        Task<(bool, string)> LoginAsync();

        bool IsUserAuthenticated { get; }

        string UserId { get; }

        string UserProvider { get; }

        string AppVersion { get; }

        Task LogOut();

        void SetParent(object parent);

        Task<Fault> DecodeFault(IFault fault, string softwareVersion);

        Task RefreshFault(IStoredFault storedFault);

        Task<LicenseResponse> RegisterLicense(LicenseRequest licenseRequest);

        /// <summary>
        /// Reports only a bool, while RegisterLicense returns a full LicenseResponse.
        /// </summary>
        Task<bool> ReleaseLicense(LicenseRequest licenseRequest);

        Task<DealerInfoResponse> GetDealerInfo(string dealerNumber, string activationKey);

        /// <summary>
        /// Holds user profile data that was retrieved from cloud (if available).
        /// Would be null otherwise
        /// </summary>
        UserProfileData UserProfile { get; }

        Task<UpdateCheckResponse> CheckForUpdates();

        Task<IList<MaintenanceEntry>> GetMaintenanceByEngineSerial(string engineSerialNumber);

        Task<IList<MaintenanceEntry>> SyncMaintenance(MaintenanceSyncRequest request);

        Task<bool> VerifyEngineSerial(string engineSerialNumber);
    }
}
