using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionDetailPage : BasePage
    {
        public SessionDetailPage(DisplaySession session)
        {
            // InitializeComponent must run first so the XAML controls exist before the binding
            // context is set.
            InitializeComponent();

            // The page binds directly to the session model, so XAML bindings resolve against
            // DisplaySession properties.
            BindingContext = session;
        }
    }
}
