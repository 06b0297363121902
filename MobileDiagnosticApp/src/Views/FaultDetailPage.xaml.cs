/*
 * Displays a single fault's details by binding the page to the given DisplayFault and hiding the
 * Shell tab bar on this page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileDiagnosticApp.Models;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FaultDetailPage : BasePage
    {
        public FaultDetailPage(DisplayFault fault)
        {
            InitializeComponent();

            // Set after InitializeComponent so the XAML-created controls resolve their bindings
            // against this fault.
            this.BindingContext = fault;

            Shell.SetTabBarIsVisible(this, false);
        }
    }
}
