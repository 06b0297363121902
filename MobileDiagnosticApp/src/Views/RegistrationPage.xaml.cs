/*
 * Shows the license registration page, where each constructor binds a new RegistrationViewModel
 * seeded with nothing, an error message or a license status, and sets the license entry keyboard
 * to capitalize characters. On size changes it picks a landscape or portrait visual state for the
 * buttons, entry and logo.
 */
using Mercury.Licensing.Infrastructure.Models;
using MobileDiagnosticApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        public RegistrationPage()
        {
            InitializeComponent();
            this.BindingContext = new RegistrationViewModel();
            // InitializeComponent has to run first, because it creates LicenseEntry from the XAML.
            LicenseEntry.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
        }

        public RegistrationPage(string errorMessage)
        {
            InitializeComponent();
            this.BindingContext = new RegistrationViewModel() { ErrorMessage = errorMessage };
            LicenseEntry.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
        }

        public RegistrationPage(LicenseStatus licenseStatus)
        {
            InitializeComponent();
            this.BindingContext = new RegistrationViewModel(licenseStatus);
            LicenseEntry.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
        }

        /// <summary>
        /// Last size that was handled, so a repeated allocation of the same size does not reapply
        /// the states.
        /// </summary>
        double _width;
        double _height;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // A width of -1 means the page has not been laid out yet, so it is skipped.
            if (width != -1 && (width != _width || height != _height))
            {
                _width = width;
                _height = height;
                // A square page counts as portrait: 600 by 600 gives PortraitState, and 800 by 600
                // gives LandscapeState.
                var stateName = (width > height) ? "LandscapeState" : "PortraitState";
                VisualStateManager.GoToState(buttonsStackLayout, stateName);
                VisualStateManager.GoToState(entryStackLayout, stateName);
                VisualStateManager.GoToState(logoImage, stateName);
            }
        }
    }
}
