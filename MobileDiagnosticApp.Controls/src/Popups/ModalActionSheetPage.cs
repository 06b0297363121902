/*
 * Builds a popup with one button per option, in order, then the destruction button, then the
 * cancel button. Each button closes the popup and then raises CompletionEvent with that button's
 * text. Cancel and destruction are reported the same way as any option, so handlers tell them
 * apart by comparing the text.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls.Popups
{
    /// <summary>
    /// Action sheet popup: a button per option, then the destruction and cancel buttons when
    /// given. A button closes the popup and raises CompletionEvent with the text chosen.
    /// </summary>
    public class ModalActionSheetPage : PopupPage
    {
        /// <summary>
        /// This is a plain EventHandler, so handlers cast e to CompletionEventArgs to read
        /// SelectedOption.
        /// </summary>
        public event EventHandler CompletionEvent;

        public ModalActionSheetPage(string title, string[] options, string cancelText, string destructionText)
        {
            var box = PopupLayout.Build(this, title);
            // A null options array gives only the title and the destruction and cancel buttons.
            foreach (var option in options ?? new string[0])
                box.Children.Add(CreateButton(option));
            if (destructionText != null)
                box.Children.Add(CreateButton(destructionText));
            if (cancelText != null)
                box.Children.Add(CreateButton(cancelText));
        }

        Button CreateButton(string option)
        {
            var button = PopupLayout.Button(option);
            button.Clicked += async (sender, e) =>
            {
                // Removal is awaited before the event fires, so a handler that pushes another
                // popup finds this one gone.
                await PopupNavigation.Instance.RemovePageAsync(this);
                CompletionEvent?.Invoke(this, new CompletionEventArgs(option));
            };
            return button;
        }

        public class CompletionEventArgs : EventArgs
        {
            /// <summary>
            /// Two buttons with the same text report the same value and cannot be told apart.
            /// </summary>
            public string SelectedOption { get; }

            public CompletionEventArgs(string selectedOption)
            {
                SelectedOption = selectedOption;
            }
        }
    }
}
