/*
 * Xamarin.Forms page for a live-data list; the two-argument constructor binds it to a view model
 * built from the page and engine ids, and titles it with the engine's name.
 */
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LiveDataListPage : BasePage
    {
        /// <summary>
        /// Sets no BindingContext, so the page's bindings stay unresolved unless a caller assigns
        /// one.
        /// </summary>
        public LiveDataListPage()
        {
            InitializeComponent();
        }

        public LiveDataListPage(int pageId, int engineId)
        {
            InitializeComponent();
            BindingContext = new LiveDataPrimaryViewModel(pageId, engineId);
            Title = BaseViewModel.GetEngineNameById(engineId);
        }
    }
}
