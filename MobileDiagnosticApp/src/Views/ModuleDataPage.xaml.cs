/*
 * Builds a page that creates one view model for its whole lifetime, binds to it, and has it
 * refresh each time the page appears.
 */
using System.ComponentModel;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [DesignTimeVisible(false)]
    public partial class ModuleDataPage : BasePage
    { 
        private ModuleDataViewModel viewModel;
        public ModuleDataPage() : base(false)
        {
            InitializeComponent();            
            this.viewModel = new ModuleDataViewModel();            
            BindingContext = viewModel;
        }

        protected override void OnAppearing()
        {
            // The refresh runs before the base handler, on the same view model instance each time.
            viewModel.RefreshOnAppearing();
            base.OnAppearing();
        }
    }
}
