/*
 * Shows a registration error page whose bindings read from a view model built either from a plain
 * error message or from a license status.
 */
using Mercury.Licensing.Infrastructure.Models;
using MobileDiagnosticApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationErrorPage : ContentPage
    {
        public RegistrationErrorPage(string errorMessage)
        {
            InitializeComponent();

            // The message is set as a property, so this path uses the view model's parameterless
            // constructor.
            BindingContext = new RegistrationErrorViewmodel { ErrorMessage = errorMessage };
        }

        public RegistrationErrorPage(LicenseStatus licenseStatus)
        {
            InitializeComponent();
            // The view model derives what it shows from the license status itself.
            BindingContext = new RegistrationErrorViewmodel( licenseStatus );
        }
    }
}
