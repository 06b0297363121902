using System;
using Mercury.Licensing.Infrastructure.Models;

namespace MobileDiagnosticApp.Core.Models.License
{
    /// <summary>
    /// The stored licence and its status; LocalLicenseStateService works the status out from the
    /// keys and dates, LicenseStorageService keeps each field.
    /// </summary>
    public class License
    {
        public string DealerNumber { get; set; }
        public string LicenseKey { get; set; }
        public string ActivationKey { get; set; }
        public string HardwareId { get; set; }
        public DateTime ExpirationDate { get; set; }
        public DateTime LastValidationDate { get; set; }
        public DateTime ExtensionStartDate { get; set; }
        public int ExtensionLength { get; set; }
        public int ValidationInterval { get; set; }
        public bool UsedExtension { get; set; }
        public LicenseStatus Status { get; set; }

        /// <summary>
        /// ExpirationDate already holds the last minute of the expiration day.
        /// </summary>
        public bool IsExpired => DateTime.Now > ExpirationDate;

        /// <summary>
        /// The extension lasts ExtensionLength whole days from the day it started.
        /// </summary>
        public bool IsExtensionExpired => DateTime.Now >= ExtensionStartDate.Date.AddDays(ExtensionLength);

        /// <summary>
        /// Whole days, as the dates are stored with day precision.
        /// </summary>
        public int DaysSinceLastValidation => (DateTime.Now.Date - LastValidationDate.Date).Days;
    }
}
