/*
 * Resource dictionary for the light theme, filled from its XAML markup.
 */
namespace MobileDiagnosticApp.Themes {
    
    
    public partial class LightTheme : global::Xamarin.Forms.ResourceDictionary {
        
        public LightTheme() {
            // Loads the resources declared in the companion XAML file.
            this.InitializeComponent();
        }
    }
}
