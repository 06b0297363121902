/*
 * Builds a compiled XAML page whose bindings read engine details from a view model created for one
 * engine id.
 */
namespace MobileDiagnosticApp.Views {
    using Xamarin.Forms.Xaml;
    using MobileDiagnosticApp.ViewModels;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EngineInfoPage : BasePage {
        public EngineInfoPage(int engineId) : 
                base(true) {
            this.InitializeComponent();
            this.BindingContext = new EngineInfoViewModel(engineId);
        }
        
        /// <summary>
        /// This constructor calls neither InitializeComponent nor sets a binding context, so its
        /// page has no loaded layout or data.
        /// </summary>
        public EngineInfoPage() {
        }
    }
}
