/*
 * Backs the about and licence screens. The constructor takes the current licence from the licence
 * service and the dealer details from local storage, and the get-only properties expose them as
 * strings for binding. ValidateLicense re-registers the licence and raises change notices for the
 * three licence-backed properties. ReleaseLicense releases it and, on success, replaces the whole
 * main page with registration. LicenseInfoCommand pushes a LicensePage bound to this same
 * instance, so both screens share its state, and three more commands hand localized legal page
 * addresses to the platform launcher.
 */
using Flurl.Http;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.Enums;
using MobileDiagnosticApp.Core.Models.License;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using MobileDiagnosticApp.Controls.Popups;
using Xamarin.Essentials;

namespace MobileDiagnosticApp.ViewModels
{
    public class AboutViewModel : BasePageViewModel
    {
        readonly ILicenseClientService _licenseClientService;
        readonly ICloudService _cloudService;
        private Mercury.Licensing.Infrastructure.Models.DealerInfoResponse _dealerInfo;
        private License _license;

        public ICommand ValidateCommand { get; set; }
        public ICommand ReleaseCommand { get; set; }
        public ICommand PrivacyPolicyCommand { get; set; }
        public ICommand TermsOfUseCommand { get; set; }
        public ICommand DoNotSellCommand { get; set; }
        public ICommand LicenseInfoCommand { get; set; }

        public AboutViewModel()
            : base()
        {
            _licenseClientService = DependencyService.Get<ILicenseClientService>();
            _cloudService = DependencyService.Get<ICloudService>();
            ILocalStorageService<Mercury.Licensing.Infrastructure.Models.DealerInfoResponse> localStorageService = DependencyService.Get<ILocalStorageService<Mercury.Licensing.Infrastructure.Models.DealerInfoResponse>>();
            // Loaded once here. DealerName, Address, City, State and PostalCode all read this
            // object; with nothing stored (null) they show empty.
            _dealerInfo = localStorageService.Load() ?? new Mercury.Licensing.Infrastructure.Models.DealerInfoResponse();
            // Snapshot of the licence taken at construction; only ValidateLicense replaces it, and
            // DealerNumber, ValidationDate and LicenseKey all read from it.
            _license = _licenseClientService.License;
            
            Title = AppResources.About;

            // Command runs the async lambda without awaiting it, so Execute returns once the
            // lambda first awaits and the caller never observes the resulting task.
            ValidateCommand = new Command(async () =>
            {
                await ValidateLicense();
            });

            ReleaseCommand = new Command(async () =>
            {
                await ReleaseLicense();
            });

            LicenseInfoCommand = new Command(async () =>
            {
                // The licence page binds to this same instance, so its fields read the same
                // _license and _dealerInfo and receive the change notices that ValidateLicense
                // raises.
                await Shell.Current.Navigation.PushAsync(new LicensePage
                {
                    BindingContext = this
                });
                // Set only after the push has finished; because the instance is shared, the new
                // Title belongs to the binding context of both pages.
                Title = "License";
            });

            PrivacyPolicyCommand = new Command(async () =>
            {
                // The address is read from user settings on every tap, and new Uri throws
                // UriFormatException when the returned string is not an absolute URI; the two
                // commands below work the same way.
                await Launcher.OpenAsync(new Uri(DependencyService.Get<IUserSettings>().GetLocalizedPrivacyPolicyURL()));
            });

            TermsOfUseCommand = new Command(async () =>
            {
                await Launcher.OpenAsync(new Uri(DependencyService.Get<IUserSettings>().GetLocalizedTermsOfUseURL()));
            });

            DoNotSellCommand = new Command(async () =>
            {
                await Launcher.OpenAsync(new Uri(DependencyService.Get<IUserSettings>().GetLocalizedDoNotSellURL()));
            });
        }

        public string DealerNumber 
        { 
            get 
            {
                return _license.DealerNumber;
            } 
        }

        public string DealerName
        {
            get
            {
                return _dealerInfo.DealerName;
            }
        }
        public string Address
        {
            get
            {
                return _dealerInfo.Address1;
            }
        }
        public string City
        {
            get
            {
                return _dealerInfo.City;
            }
        }
        public string State
        {
            get
            {
                return _dealerInfo.State;
            }
        }
        public string PostalCode
        {
            get
            {
                return _dealerInfo.Zip;
            }
        }
        public string ValidationDate
        {
            get
            {
                // In a custom format the '/' stands for the current culture's date separator, so
                // the output is a two-digit month, a two-digit day and a four-digit year joined by
                // that separator.
                return _license.LastValidationDate.ToString("MM/dd/yyyy");
            }
        }
        public string LicenseKey
        {
            get
            {
                return _license.LicenseKey;
            }
        }
        public string AppVersion 
        { 
            get 
            {
                return _cloudService.AppVersion;
            }
        }
        private async Task ValidateLicense()
        {
            // Stays on screen for the whole register call; the single PopAsync after the try/catch
            // removes it.
            await PopupNavigation.Instance.PushAsync(new MobileDiagnosticApp.Controls.Popups.ModalActivityIndicator(), true);

            // Re-registers with the current dealer number and key. The result replaces _license,
            // and the bound licence details are told. If the call throws, the error is logged,
            // _license stays as it was and the indicator pushed above is popped all the same.
            try
            {
                _license = await _licenseClientService.RegisterLicense(_license.DealerNumber, _license.LicenseKey);
                OnPropertyChanged(nameof(DealerNumber));
                OnPropertyChanged(nameof(ValidationDate));
                OnPropertyChanged(nameof(LicenseKey));
            }
            catch (Exception ex)
            {
                MobileDiagnosticApp.Core.Services.SystemLog.Instance.Error("AboutViewModel.ValidateLicense msg: " + ex.Message);
            }

            await PopupNavigation.Instance.PopAsync(true);
        }

        private async Task ReleaseLicense()
        {
            await PopupNavigation.Instance.PushAsync(new MobileDiagnosticApp.Controls.Popups.ModalActivityIndicator(), true);

            bool success = await _licenseClientService.ReleaseLicense();

            // Popped before the result is checked, so the indicator is gone whether success is
            // true or false.
            await PopupNavigation.Instance.PopAsync(true);

            if (success)
            {
                // Replacing MainPage discards the current navigation, including this page; when
                // success is false the user stays here with no message.
                Application.Current.MainPage = new RegistrationPage();
            }
        }
    }

}
