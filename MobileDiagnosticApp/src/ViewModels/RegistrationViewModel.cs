using System.Threading.Tasks;
using System.Windows.Input;
using Mercury.Licensing.Infrastructure.Models;
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    /// <summary>
    /// Registers the dealer number and licence key with the licensing service. Only an unlocked
    /// licence opens the app; any other status is shown and the user may try again.
    /// </summary>
    public class RegistrationViewModel : BaseViewModel
    {
        private string _dealerNumber;
        private string _licenseKey;
        private string _errorMessage;

        public string DealerNumber
        {
            get => _dealerNumber;
            set => SetProperty(ref _dealerNumber, value);
        }

        public string LicenseKey
        {
            get => _licenseKey;
            set => SetProperty(ref _licenseKey, value);
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public ICommand NextCommand { get; }

        public RegistrationViewModel()
        {
            NextCommand = new Command(async () => await Register());
        }

        /// <summary>
        /// Opens again after a refused registration, showing its status.
        /// </summary>
        public RegistrationViewModel(LicenseStatus licenseStatus) : this()
        {
            ErrorMessage = licenseStatus.ToString();
        }

        private async Task Register()
        {
            // Every entry, empty fields included, goes to the licensing service; the status it gives is shown.
            var licenseClientService = DependencyService.Get<ILicenseClientService>();
            await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator(), true);
            var license = await licenseClientService.RegisterLicense(DealerNumber, LicenseKey);
            await PopupNavigation.Instance.PopAsync(true);

            if (license.Status == LicenseStatus.DealerRegistrationSuccess_Unlocked)
            {
                Application.Current.MainPage = new AppShell();
            }
            else
            {
                ErrorMessage = license.Status.ToString();
            }
        }
    }
}
