using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls.Popups
{
    /// <summary>
    /// Busy popup: a running activity indicator, until whoever pushed it pops it.
    /// </summary>
    public class ModalActivityIndicator : PopupPage
    {
        public ModalActivityIndicator()
        {
            CloseWhenBackgroundIsClicked = false;
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
            var indicator = new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            indicator.SetDynamicResource(ActivityIndicator.ColorProperty, "WhiteBrush");
            Content = indicator;
        }
    }
}
