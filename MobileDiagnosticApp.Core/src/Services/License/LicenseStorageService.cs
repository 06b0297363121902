/*
 * Persists a License as separate string properties through an IRepositoryHelper, one key per
 * field. Save writes dates as MM/dd/yyyy text in the invariant culture, numbers and booleans
 * through ToString, and the status as its integer value. Load reverses each conversion and
 * substitutes a default wherever a key has no value. Clear writes null to every key, so a
 * following Load returns empty strings, zero numbers, DateTime.MinValue dates, false and
 * NotInitialized. Save and Load log any exception and rethrow it.
 */
using MobileDiagnosticApp.Core.Contracts;
using GenericDataAccess;
using Mercury.Licensing.Infrastructure.Models;
using System;
using System.Globalization;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.License.LicenseStorageService))]
namespace MobileDiagnosticApp.Core.Services.License
{
    public class LicenseStorageService : ILocalStorageService<Models.License.License>
    {
        readonly IRepositoryHelper _helper;
        const string Prefix = "License";
        /// <summary>
        /// Only the day is kept. A date saved at 23:59 loads back at 00:00 of the same day, which
        /// also drops the time Save might have carried.
        /// </summary>
        const string DateFormat = "MM/dd/yyyy";

        /// <summary>
        /// Each key is the prefix joined to a name, for example "LicenseDealerNumber". Changing any
        /// of these strings leaves previously stored values unreadable under the new key.
        /// </summary>
        readonly string _dealerNumberKey = Prefix + "DealerNumber";
        readonly string _licenseKeyKey = Prefix + "DealerLicenseKey";
        readonly string _activationKeyKey = Prefix + "ActivationKey";
        readonly string _hardwareIdKey = Prefix + "HardwareId";
        readonly string _expirationDateKey = Prefix + "ExpirationDate";
        readonly string _lastValidationDateKey = Prefix + "LastValidationDate";
        readonly string _extensionLengthKey = Prefix + "ExtensionLength";
        readonly string _validationIntervalKey = Prefix + "ValidationInterval";
        readonly string _statusKey = Prefix + "DealerStatus";
        readonly string _usedExtensionKey = Prefix + "UsedExtension";
        readonly string _extensionStartDateKey = Prefix + "ExtensionStartDate";

        public LicenseStorageService()
        {
            // The GlobalInstance target makes this service share one helper instance with the rest
            // of the app.
            _helper = DependencyService.Get<IRepositoryHelper>(DependencyFetchTarget.GlobalInstance);
        }

        public void Clear()
        {
            // The cast gives null a type, so the string-typed SetProperty is chosen.
            _helper.SetProperty(_dealerNumberKey, (string)null);
            _helper.SetProperty(_licenseKeyKey, (string)null);
            _helper.SetProperty(_activationKeyKey, (string)null);
            _helper.SetProperty(_hardwareIdKey, (string)null);
            _helper.SetProperty(_expirationDateKey, (string)null);
            _helper.SetProperty(_lastValidationDateKey, (string)null);
            _helper.SetProperty(_extensionLengthKey, (string)null);
            _helper.SetProperty(_validationIntervalKey, (string)null);
            _helper.SetProperty(_statusKey, (string)null);
            _helper.SetProperty(_usedExtensionKey, (string)null);
            _helper.SetProperty(_extensionStartDateKey, (string)null);
        }

        public void Save(Models.License.License license)
        {
            try
            {
                _helper.SetProperty(_dealerNumberKey, license.DealerNumber);
                _helper.SetProperty(_licenseKeyKey, license.LicenseKey);
                _helper.SetProperty(_activationKeyKey, license.ActivationKey);
                _helper.SetProperty(_hardwareIdKey, license.HardwareId);
                // Invariant culture, so the text reads back whatever the app's culture is then.
                _helper.SetProperty(_expirationDateKey, license.ExpirationDate.ToString(DateFormat, CultureInfo.InvariantCulture));
                _helper.SetProperty(_lastValidationDateKey, license.LastValidationDate.ToString(DateFormat, CultureInfo.InvariantCulture));
                // A parse failure in Load throws, so these values must round-trip through
                // int.Parse and bool.Parse. A bool is written as "True" or "False", which
                // bool.Parse reads back.
                _helper.SetProperty(_extensionLengthKey, license.ExtensionLength.ToString());
                _helper.SetProperty(_validationIntervalKey, license.ValidationInterval.ToString());
                // The status is stored as its number rather than its name, so renumbering
                // LicenseStatus members changes what stored values mean.
                _helper.SetProperty(_statusKey, ((int)license.Status).ToString());
                _helper.SetProperty(_usedExtensionKey, license.UsedExtension.ToString());
                _helper.SetProperty(_extensionStartDateKey, license.ExtensionStartDate.ToString(DateFormat, CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                // Keys written before the failure keep their new values, so storage can hold a mix
                // of old and new fields.
                SystemLog.Instance.Error("LicenseStorageService.Save: Error saving license data to Realm.");
                throw;
            }
        }

        public Models.License.License Load()
        {
            try
            {
                var dealerNumber = _helper.GetProperty(_dealerNumberKey);
                var licenseKey = _helper.GetProperty(_licenseKeyKey);
                var activationKey = _helper.GetProperty(_activationKeyKey);
                var hardwareId = _helper.GetProperty(_hardwareIdKey);

                var expirationDate = ReadDate(_expirationDateKey);
                var lastValidationDate = ReadDate(_lastValidationDateKey);

                // A missing value becomes 0. Text that is not an integer throws FormatException,
                // which is logged and rethrown below.
                var extensionLength = _helper.GetProperty(_extensionLengthKey) == null
                    ? 0
                    : int.Parse(_helper.GetProperty(_extensionLengthKey));
                var validationInterval = _helper.GetProperty(_validationIntervalKey) == null
                    ? 0
                    : int.Parse(_helper.GetProperty(_validationIntervalKey));
                // A missing value means NotInitialized. A stored number with no named member is
                // cast without error.
                var status = _helper.GetProperty(_statusKey) == null
                    ? LicenseStatus.NotInitialized
                    : (LicenseStatus)int.Parse(_helper.GetProperty(_statusKey));
                // The short-circuit means bool.Parse only runs when a value is stored. A missing
                // value reads as false.
                var usedExtension = _helper.GetProperty(_usedExtensionKey) != null
                    && bool.Parse(_helper.GetProperty(_usedExtensionKey));

                var extensionStartDate = ReadDate(_extensionStartDateKey);

                return new Models.License.License()
                {
                    DealerNumber = dealerNumber,
                    LicenseKey = licenseKey,
                    ActivationKey = activationKey,
                    HardwareId = hardwareId,
                    ExpirationDate = expirationDate,
                    LastValidationDate = lastValidationDate,
                    ExtensionLength = extensionLength,
                    ValidationInterval = validationInterval,
                    Status = status,
                    UsedExtension = usedExtension,
                    ExtensionStartDate = extensionStartDate
                };
            }
            catch (Exception)
            {
                SystemLog.Instance.Error("LicenseStorageService.Load: Error reading license data from Realm.");
                throw;
            }
        }

        /// <summary>
        /// A missing key gives default(DateTime), which is DateTime.MinValue. Text not in
        /// MM/dd/yyyy throws FormatException.
        /// </summary>
        DateTime ReadDate(string key)
        {
            if (_helper.GetProperty(key) != null)
            {
                return DateTime.ParseExact(_helper.GetProperty(key), DateFormat, CultureInfo.InvariantCulture);
            }

            return default(DateTime);
        }
    }
}
