using System.Threading.Tasks;
using System.Windows.Input;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Globalization.Resx;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    /// <summary>
    /// Shown after logout. A successful sign-in sends "UnlockApp", on which App builds the shell
    /// again.
    /// </summary>
    public class WelcomePageViewModel : BaseViewModel
    {
        private string _errorMessage;

        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public ICommand LogInCommand { get; }

        public WelcomePageViewModel()
        {
            LogInCommand = new Command(async () => await LogIn());
        }

        private async Task LogIn()
        {
            IsBusy = true;
            (bool success, string message) = await DependencyService.Get<ICloudService>().LoginAsync();
            IsBusy = false;

            if (success)
            {
                MessagingCenter.Send(this, "UnlockApp");
            }
            // A cancelled sign-in shows nothing; only a failed one gets the message.
            else if (message == "error")
            {
                ErrorMessage = AppResources.LoginAttemptTimedOutCheckInternetConnection;
            }
        }
    }
}
