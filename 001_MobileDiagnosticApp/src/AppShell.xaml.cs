using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using MobileDiagnosticApp.Views;
using Xamarin.Forms;

namespace MobileDiagnosticApp
{
    public partial class AppShell : Shell
    {
        public AppShell ()
        {
            InitializeComponent ();
            // Set after InitializeComponent so XAML bindings resolve against this view model.
            BindingContext = new MainShellViewModel ();
        }
    }
}
