/*
 * Shows maintenance details for either an engine type or an existing maintenance record; each
 * constructor loads the XAML, builds the matching view model and binds it to the page.
 */
using GenericDataAccess.Maintenance;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MaintenanceDetailPage : BasePage
	{
		MaintenanceDetailViewModel _bindingContext;

		/// <summary>
		/// When no engine type is given, -1 is passed to the view model.
		/// </summary>
		public MaintenanceDetailPage (DisplaySession session, int engineType = -1)
		{
			InitializeComponent ();
			_bindingContext = new MaintenanceDetailViewModel (session, engineType);
			BindingContext = _bindingContext;
		}

		public MaintenanceDetailPage(DisplaySession session, IMaintenanceRecord maintenanceRecord)
		{
			InitializeComponent();
			_bindingContext = new MaintenanceDetailViewModel(session, maintenanceRecord);
			BindingContext = _bindingContext;
		}
	}
}
