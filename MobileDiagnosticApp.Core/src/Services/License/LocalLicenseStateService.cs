/*
 * Decides a license's status and writes it back onto the same object, together with a fixed
 * extension length of 5, a validation interval of 45 and the expiration date taken from the
 * activation key. Checks run in a fixed order, and the first failing check sets the status and
 * returns. The order is: missing fields, the license key, the activation key against this device's
 * id, clock rollback, expiry, then the time since the last validation. Only a license passing all
 * checks becomes Active. Nothing is persisted here.
 */
using MobileDiagnosticApp.Core.Contracts;
using Mercury.Licensing.Infrastructure.Interfaces;
using Mercury.Licensing.Infrastructure.Models;
using System;
using Mercury.Licensing.Infrastructure.Services;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.License.LocalLicenseStateService))]
namespace MobileDiagnosticApp.Core.Services.License
{
    public class LocalLicenseStateService : ILocalLicenseStateService
    {
        readonly IKeyValidationService _keyValidationService;
        readonly int _extensionLength = 5;
        readonly int _validationInterval = 45;

        public LocalLicenseStateService()
        {
            var licenseTemplateService = new LicenseTemplateService();
            var pubkeyservice = new PublicKeyService();

            _keyValidationService = new KeyValidationService(licenseTemplateService, pubkeyservice);
        }

        public void UpdateLicenseState(Models.License.License license)
        {
            // These overwrite whatever values the license carried, on every call and before any
            // check can return.
            license.ExtensionLength = _extensionLength;
            license.ValidationInterval = _validationInterval;

            if (string.IsNullOrEmpty(license.LicenseKey) ||
                string.IsNullOrEmpty(license.ActivationKey) ||
                string.IsNullOrEmpty(license.HardwareId) ||
                string.IsNullOrEmpty(license.DealerNumber))
            {
                license.Status = LicenseStatus.NotInitialized;
                return;
            }

            if (!_keyValidationService.IsValidLicenseKey(license.LicenseKey))
            {
                license.Status = LicenseStatus.InvalidLicenseKey;
                return;
            }

            // The stored hardware id is replaced by the "my_deviceId" preference, so the
            // activation key is checked against this device. The id is empty if the preference is
            // unset, even though the stored id passed the emptiness check above.
            license.HardwareId = Preferences.Get("my_deviceId", string.Empty);
            if (!_keyValidationService.IsValidActivationKey(license.ActivationKey, license.LicenseKey, license.HardwareId))
            {
                license.Status = LicenseStatus.InvalidActivationKey;
                return;
            }
            var expiration = _keyValidationService.GetExpirationDate(license.ActivationKey);
            // Moves expiry to the last minute of its day. For example, a value at 08:00 on some
            // day becomes 23:59 on that same day.
            expiration = expiration.Date.AddDays(1).AddMinutes(-1);
            license.ExpirationDate = expiration;

            // A last validation later than the current clock is reported as InvalidSystemDate.
            if (license.LastValidationDate > DateTime.Now.ToLocalTime())
            {
                license.Status = LicenseStatus.InvalidSystemDate;
                return;
            }

            if (license.IsExpired)
            {
                license.Status = LicenseStatus.Expired;
                return;
            }

            // At 45 days or more since the last validation the extension rules apply. At 44 days
            // the license falls through to Active.
            if (license.DaysSinceLastValidation >= _validationInterval)
            {
                //Regular check in is more than 45 days old, check out extension
                if (license.UsedExtension && !license.IsExtensionExpired)
                {
                    //Extension check out (or in)
                    if (license.ExtensionStartDate > DateTime.Now)
                    {
                        // An extension start later than the current time is likewise treated as a
                        // wrong system date.
                        license.Status = LicenseStatus.InvalidSystemDate;
                        return;
                    }

                    license.Status = LicenseStatus.CheckingOutExtension;
                    return;
                }
                else 
                {
                    //Last and most unfortunate case, regular check in is more than 45 days and extension is either not used or expired
                    license.Status = LicenseStatus.CheckInRequired;
                    return;
                }

               
            }
            license.Status = LicenseStatus.Active;
        }
    }
}
