using System;
using System.Threading.Tasks;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Services.Cloud;
using Mercury.Licensing.Infrastructure.Interfaces;
using Mercury.Licensing.Infrastructure.Models;
using Mercury.Licensing.Infrastructure.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.License.LicenseClientService))]
namespace MobileDiagnosticApp.Core.Services.License
{
    /// <summary>
    /// The stored licence keeps the licence server's last answer as its status; a licence the
    /// server unlocked is checked again offline, from its keys and dates, each time it is read.
    /// </summary>
    public class LicenseClientService : ILicenseClientService
    {
        readonly ICloudService _cloudService;
        readonly ILocalStorageService<Models.License.License> _licenseStorage;
        readonly ILocalStorageService<DealerInfoResponse> _dealerInfoStorage;
        readonly ILocalLicenseStateService _licenseStateService;
        readonly IKeyValidationService _keyValidationService;

        public LicenseClientService()
        {
            _cloudService = DependencyService.Get<ICloudService>();
            _licenseStorage = DependencyService.Get<ILocalStorageService<Models.License.License>>();
            _dealerInfoStorage = DependencyService.Get<ILocalStorageService<DealerInfoResponse>>();
            _licenseStateService = DependencyService.Get<ILocalLicenseStateService>();
            _keyValidationService = new KeyValidationService(new LicenseTemplateService(), new PublicKeyService());
        }

        public Models.License.License License => Extend();

        public bool IsRegistered => License.Status == LicenseStatus.DealerRegistrationSuccess_Unlocked;

        /// <summary>
        /// An unlocked licence stays unlocked while the offline check finds it active (or in its
        /// extension); past its expiry or its check-in interval it must be validated online again;
        /// any other finding stands as its status. Nothing is written back.
        /// </summary>
        public Models.License.License Extend()
        {
            var license = _licenseStorage.Load();
            if (license.Status != LicenseStatus.DealerRegistrationSuccess_Unlocked)
            {
                return license;
            }

            _licenseStateService.UpdateLicenseState(license);
            switch (license.Status)
            {
                case LicenseStatus.Active:
                case LicenseStatus.CheckingOutExtension:
                    license.Status = LicenseStatus.DealerRegistrationSuccess_Unlocked;
                    break;
                case LicenseStatus.Expired:
                    license.Status = LicenseStatus.ValidationNotPerformed_LicenseExpired;
                    break;
                case LicenseStatus.CheckInRequired:
                    license.Status = LicenseStatus.ValidationNotPerformed_UsageInterval;
                    break;
            }
            return license;
        }

        public bool IsValidLicenseKey(string licenseKey)
        {
            return _keyValidationService.IsValidLicenseKey(licenseKey);
        }

        /// <summary>
        /// The stored licence is sent with the dealer number and key given; the server's answer,
        /// refused or not, becomes the stored licence, and what is returned is that licence read
        /// back through the licensing check, never the answer alone. One the check refuses keeps
        /// the last validation date stored before. With no answer (offline, not signed in) the
        /// stored licence is left as it was and returned.
        /// </summary>
        public async Task<Models.License.License> RegisterLicense(string dealerNumber, string licenseKey)
        {
            var request = Request(dealerNumber, licenseKey);
            var response = await _cloudService.RegisterLicense(request);
            if (response == null)
            {
                return License;
            }

            var lastValidationDate = _licenseStorage.Load().LastValidationDate;
            var license = new Models.License.License
            {
                DealerNumber = dealerNumber,
                LicenseKey = licenseKey,
                ActivationKey = response.ActivationKey,
                HardwareId = request.HardwareId,
                LastValidationDate = DateTime.Now,
                Status = response.Status
            };
            _licenseStorage.Save(license);
            _dealerInfoStorage.Save(await _cloudService.GetDealerInfo(dealerNumber, response.ActivationKey));
            if (!IsRegistered)
            {
                license.LastValidationDate = lastValidationDate;
                _licenseStorage.Save(license);
            }
            return License;
        }

        public (bool, LicenseStatus) VerifyLicenseKey(string licenseKey)
        {
            var license = _licenseStorage.Load();
            license.LicenseKey = licenseKey;
            _licenseStateService.UpdateLicenseState(license);
            return (license.Status == LicenseStatus.Active || license.Status == LicenseStatus.CheckingOutExtension, license.Status);
        }

        /// <summary>
        /// Only a release the server confirms clears the stored licence and dealer details.
        /// </summary>
        public async Task<bool> ReleaseLicense()
        {
            var license = _licenseStorage.Load();
            var released = await _cloudService.ReleaseLicense(Request(license.DealerNumber, license.LicenseKey));
            if (released)
            {
                _licenseStorage.Clear();
                _dealerInfoStorage.Clear();
            }
            return released;
        }

        static LicenseRequest Request(string dealerNumber, string licenseKey)
        {
            return new LicenseRequest
            {
                ProductCode = CloudConstants.LicensingProductCode,
                DealerNumber = dealerNumber,
                LicenseKey = licenseKey,
                HardwareId = Preferences.Get("my_deviceId", string.Empty)
            };
        }
    }
}
