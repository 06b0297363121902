/*
 * Builds the compiled XAML page and binds it to a view model made from the passed display session.
 */
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaintenancePage : BasePage
    {
        public MaintenancePage(DisplaySession session)
        {
            InitializeComponent();

            // Each page instance gets its own view model, built from the session it was given.
            BindingContext = new MaintenanceViewModel(session);
        }
    }
}
