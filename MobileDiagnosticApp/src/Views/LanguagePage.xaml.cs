/*
 * Code-behind of the language page: it loads its XAML and binds it to a new LanguageViewModel.
 */
using MobileDiagnosticApp.ViewModels;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LanguagePage : BasePage
    {
        public LanguagePage() : base(false)
        {
            InitializeComponent();
            BindingContext = new LanguageViewModel();
        }
    }
}
