/*
 * View model for a screen that shows a licence status as text and offers one command, which asks
 * the platform's IMethods service to close the app.
 */
using System.Windows.Input;
using Mercury.Licensing.Infrastructure.Models;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    /// <summary>
    /// Shows why the licence check stopped the app; Close ends the application.
    /// </summary>
    public class RegistrationErrorViewmodel : BaseViewModel
    {
        private string _errorMessage;

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public ICommand CloseCommand { get; }

        public RegistrationErrorViewmodel()
        {
            CloseCommand = new Command(async () => await DependencyService.Get<IMethods>().CloseApplication());
        }

        public RegistrationErrorViewmodel(LicenseStatus licenseStatus) : this()
        {
            // The status is shown as its enum name, with no translation.
            ErrorMessage = licenseStatus.ToString();
        }
    }
}
