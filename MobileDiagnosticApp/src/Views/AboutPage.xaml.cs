/*
 * Binds the About page to a new AboutViewModel titled from the localized resources, and sets that
 * title again from the resources each time the page appears.
 */
using MobileDiagnosticApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : BasePage
    {
        public AboutPage()
        {
            InitializeComponent();
            BindingContext = new AboutViewModel { Title = Globalization.Resx.AppResources.About };
        }

        /// <summary>
        /// The resource string is read again on every appearance, so the title shows its value at
        /// that moment rather than only the one set in the constructor.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as AboutViewModel).Title = Globalization.Resx.AppResources.About;
        }
    }
}
