using System.ComponentModel;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile), DesignTimeVisible(false)]
    public partial class HomePage : BasePage
    {
        public HomePage()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
