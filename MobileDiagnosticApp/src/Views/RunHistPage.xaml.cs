/*
 * Builds a XAML-compiled page whose bindings resolve against a RunHistViewModel, which is created
 * either from an engine id alone or from a session id together with an engine id.
 */
using MobileDiagnosticApp.Cloud;
using MobileDiagnosticApp.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XF_Plugins_Charting;

namespace MobileDiagnosticApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RunHistPage : BasePage
    {
        public RunHistPage(int engineId) : base(true)
        {
            InitializeComponent();

            BindingContext = new RunHistViewModel(engineId);
        }

        /// <summary>
        /// Differs from the engine-only constructor by passing false rather than true to BasePage
        /// and by handing the session id to the view model.
        /// </summary>
        public RunHistPage(string sessionId, int engineId) : base(false)
        {
            InitializeComponent();


            BindingContext = new RunHistViewModel(sessionId, engineId);

        }

        public RunHistPage()
        {
            
        }
    }
}
