using System;
using MobileDiagnosticApp.Globalization.Resx;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls.Popups
{
    /// <summary>
    /// Text entry popup: OK closes it and hands the typed text to onSubmit; cancel closes it and
    /// hands back nothing. When emptyErrorText is given, OK on an empty entry shows that text and
    /// keeps the popup open.
    /// </summary>
    public class ModalEntryPage : PopupPage
    {
        public ModalEntryPage(string title, string placeholder, Action<string> onSubmit, string text = null, string emptyErrorText = null)
        {
            var box = PopupLayout.Build(this, title);
            var entry = new Entry { Placeholder = placeholder, Text = text };
            box.Children.Add(entry);

            var error = PopupLayout.Label(emptyErrorText);
            error.TextColor = Color.Red;
            error.IsVisible = false;
            box.Children.Add(error);

            var cancel = PopupLayout.Button(AppResources.Cancel);
            cancel.Clicked += async (sender, e) => await PopupNavigation.Instance.RemovePageAsync(this);

            var ok = PopupLayout.Button(AppResources.OK);
            ok.Clicked += async (sender, e) =>
            {
                if (string.IsNullOrEmpty(entry.Text) && emptyErrorText != null)
                {
                    error.IsVisible = true;
                    return;
                }
                await PopupNavigation.Instance.RemovePageAsync(this);
                onSubmit?.Invoke(entry.Text);
            };

            box.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { cancel, ok } });
        }
    }
}
