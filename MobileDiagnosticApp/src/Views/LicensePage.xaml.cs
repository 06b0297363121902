/*
 * Code-behind for a page deriving from BasePage that loads its compiled XAML layout.
 */
using MobileDiagnosticApp.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LicensePage : BasePage
	{
		public LicensePage ()
		{
			// Named XAML elements are only usable after this call.
			InitializeComponent ();
		}
    }
}
