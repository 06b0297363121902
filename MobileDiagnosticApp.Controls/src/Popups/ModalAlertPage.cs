using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls.Popups
{
    /// <summary>
    /// Alert popup: a title, a message, an OK button and, when cancelText is given, a cancel
    /// button. A button closes the popup and then runs its action (null runs nothing).
    /// </summary>
    public class ModalAlertPage : PopupPage
    {
        public ModalAlertPage(string title, string message, string okText, Action okAction, string cancelText = null, Action cancelAction = null)
        {
            var box = PopupLayout.Build(this, title);
            box.Children.Add(PopupLayout.Label(message));

            var buttons = new StackLayout { Orientation = StackOrientation.Horizontal };
            if (cancelText != null)
                buttons.Children.Add(CreateButton(cancelText, cancelAction));
            buttons.Children.Add(CreateButton(okText, okAction));
            box.Children.Add(buttons);
        }

        /// <summary>
        /// OK only; closeWhenBackgroundIsClicked false keeps the popup until OK is pressed.
        /// </summary>
        public ModalAlertPage(string title, string message, string okText, Action okAction, bool closeWhenBackgroundIsClicked)
            : this(title, message, okText, okAction)
        {
            CloseWhenBackgroundIsClicked = closeWhenBackgroundIsClicked;
        }

        Button CreateButton(string text, Action action)
        {
            var button = PopupLayout.Button(text);
            // Closed first, so that an action that pushes or pops a popup finds this one gone.
            button.Clicked += async (sender, e) =>
            {
                await PopupNavigation.Instance.RemovePageAsync(this);
                action?.Invoke();
            };
            return button;
        }
    }
}
