using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileDiagnosticApp.Views.Popups
{
    /// <summary>
    /// Tells the user the module connection was lost and asks for a reconnect. HomeViewModel
    /// clears it when a module connects again; Close dismisses it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModalDisconnectedPage : PopupPage
    {
        public ICommand CloseCommand => new Command(async () => await PopupNavigation.Instance.RemovePageAsync(this));

        public ModalDisconnectedPage()
        {
            InitializeComponent();
            BindingContext = this;
        }
    }
}
