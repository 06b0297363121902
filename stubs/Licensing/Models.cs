// Stand-in for the models of the maker's licensing library (not to be had here). With the rest of
// this stand-in (KeyValidationService.cs) it refuses every licence: no key passes it.
// LicenseStatus is stored as its number, so the values are numbered and must keep their numbers.
namespace Mercury.Licensing.Infrastructure.Models
{
    public enum LicenseStatus
    {
        NotInitialized = 0,
        Active = 1,
        InvalidLicenseKey = 2,
        InvalidActivationKey = 3,
        InvalidSystemDate = 4,
        Expired = 5,
        CheckingOutExtension = 6,
        CheckInRequired = 7,
        DealerRegistrationSuccess_Unlocked = 8,
        DealerRegistrationFailed_LicenseManipulated = 9,
        DealerRegistrationFailed_LicenseOverUsed = 10,
        ValidationNotPerformed_LicenseExpired = 11,
        ValidationNotPerformed_UsageInterval = 12
    }

    /// <summary>
    /// The licence server's answer about a dealer.
    /// </summary>
    public class DealerInfoResponse
    {
        public string DealerName { get; set; }

        public string Address1 { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }
    }

    /// <summary>
    /// Body of the licence server's Register and Release calls.
    /// </summary>
    public class LicenseRequest
    {
        public string ProductCode { get; set; }

        public string DealerNumber { get; set; }

        public string LicenseKey { get; set; }

        public string HardwareId { get; set; }
    }

    /// <summary>
    /// The licence server's answer to Register.
    /// </summary>
    public class LicenseResponse
    {
        public LicenseStatus Status { get; set; }

        public string ActivationKey { get; set; }
    }
}
