using MobileDiagnosticApp.ViewModels;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
	/// <summary>
	/// For adding new live data page
	/// </summary>
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LiveDataAddPageView 
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="vm">View model used as binding context.</param>
		public LiveDataAddPageView( LiveDataAddPageViewModel vm )
		{
			InitializeComponent();

			// The image's tap gesture runs AddNewTapCommand, looked up on this view model.
			BindingContext = vm;
		}
	}
}
