using System.Linq;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Core.Models.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views.Popups
{
    /// <summary>
    /// Shown while a module connects (HomeViewModel pushes it on CONNECTING and CONNECTED). It
    /// closes itself once the engine service has set up its channels, or when the connection is
    /// lost or times out.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunicationPage : PopupPage
    {
        public CommunicationPage()
        {
            InitializeComponent();

            MessagingCenter.Subscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE, async (sender, arg) => await Close());
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, async (sender, state) =>
            {
                if (state == "DISCONNECTED" || state == "TIMEOUT")
                    await Close();
            });
        }

        async System.Threading.Tasks.Task Close()
        {
            MessagingCenter.Unsubscribe<IEngineService, EngineServiceStates>(this, EngineConstants.ENGINE_SERVICE_SETUP_COMPLETE);
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);
            // Another path (HomeViewModel's PopAllAsync) may have closed it already.
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
