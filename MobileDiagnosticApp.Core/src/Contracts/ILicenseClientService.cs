using System.Threading.Tasks;
using Mercury.Licensing.Infrastructure.Models;
using MobileDiagnosticApp.Core.Models.License;

namespace MobileDiagnosticApp.Core.Contracts
{
    /// <summary>
    /// Contract for registering, verifying, extending and releasing the app license.
    /// </summary>
    public interface ILicenseClientService
    {
        /// <summary>
        /// Holds the current license and its status.
        /// </summary>
        License License { get; }

        /// <summary>
        /// Returns application registration status.
        /// </summary>
        bool IsRegistered { get; }

        /// <summary>
        /// Refreshes license file and its status.
        /// </summary>
        /// <returns>Refreshed license file and its status.</returns>
        License Extend();

        /// <summary>
        /// Application license key validation.
        /// </summary>
        /// <param name="licenseKey">License key.</param>
        /// <returns></returns>
        bool IsValidLicenseKey(string licenseKey);

        /// <summary>
        /// Fetches the license file from the licensing service and its status.
        /// </summary>
        /// <param name="dealerNumber">Dealer number.</param>
        /// <param name="licenseKey">License key.</param>
        /// <returns>Returns the license file with its status.</returns>
        Task<License> RegisterLicense(string dealerNumber, string licenseKey);

        /// <summary>
        /// Offline application license validation.
        /// </summary>
        /// <param name="licenseKey">License key data.</param>
        /// <returns></returns>
        (bool, LicenseStatus) VerifyLicenseKey(string licenseKey);

        /// <summary>
        /// Release license from current paired engine
        /// </summary>
        /// <returns></returns>
        Task<bool> ReleaseLicense();
    }
}
