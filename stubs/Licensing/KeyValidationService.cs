// Stand-in for the key checks of the maker's licensing library (not to be had here). It refuses
// every check: no licence key and no activation key is valid, and every expiration date is
// already past (DateTime.MinValue). The app's licence check therefore stays in force and no
// licence passes it.
using System;
using Mercury.Licensing.Infrastructure.Interfaces;

namespace Mercury.Licensing.Infrastructure.Interfaces
{
    public interface IKeyValidationService
    {
        bool IsValidLicenseKey(string licenseKey);

        bool IsValidActivationKey(string activationKey, string licenseKey, string hardwareId);

        DateTime GetExpirationDate(string activationKey);
    }
}

namespace Mercury.Licensing.Infrastructure.Services
{
    public class LicenseTemplateService
    {
    }

    public class PublicKeyService
    {
    }

    public class KeyValidationService : IKeyValidationService
    {
        public KeyValidationService(LicenseTemplateService licenseTemplateService, PublicKeyService publicKeyService)
        {
        }

        public bool IsValidLicenseKey(string licenseKey)
        {
            return false;
        }

        public bool IsValidActivationKey(string activationKey, string licenseKey, string hardwareId)
        {
            return false;
        }

        public DateTime GetExpirationDate(string activationKey)
        {
            return DateTime.MinValue;
        }
    }
}
