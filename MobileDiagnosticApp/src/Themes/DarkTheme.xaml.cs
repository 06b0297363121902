/*
 * Resource dictionary whose entries are loaded from its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Themes
{
    public partial class DarkTheme : ResourceDictionary
    {
        public DarkTheme()
        {
            // Without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
