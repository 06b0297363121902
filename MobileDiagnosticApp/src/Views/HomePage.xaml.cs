/*
 * Builds a XAML-compiled page and binds its layout to a newly created home view model, keeping
 * that same instance in a field.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileDiagnosticApp.ViewModels;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile), DesignTimeVisible(false)]
    public partial class HomePage : BasePage
    {
        private HomeViewModel viewModel;

        public HomePage() : base(false)
        {
            this.InitializeComponent();
            // Chained assignment so the field and the binding context share one view model
            // instance.
            this.BindingContext = this.viewModel = new HomeViewModel();
        }
    }
}
