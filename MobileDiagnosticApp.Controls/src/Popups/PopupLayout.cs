/*
 * Build must run first: it makes the box the page's Content and returns it. Callers then add views
 * made by Label and Button to box.Children. Colours and styles are set as dynamic resources, so
 * they follow the theme's current resource values.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls.Popups
{
    /// <summary>
    /// The look the popups share: a dimmed page with a box of the theme's colours in its middle,
    /// holding a title, the popup's own views and its buttons.
    /// </summary>
    internal static class PopupLayout
    {
        internal static StackLayout Build(PopupPage page, string title)
        {
            // Half-transparent black dims the page beneath the popup.
            page.BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
            var box = new StackLayout { Padding = new Thickness(20), Spacing = 10, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(30, 0) };
            box.SetDynamicResource(VisualElement.BackgroundColorProperty, "WhiteBrush");
            // A null or empty title adds no label, so the box starts with the caller's own views.
            if (!string.IsNullOrEmpty(title))
                box.Children.Add(Label(title, true));
            // Any earlier Content of the page is replaced.
            page.Content = box;
            return box;
        }

        internal static ExtendedLabel Label(string text, bool bold = false)
        {
            // bold selects both the Large size and the bold style (the title); otherwise Medium
            // and the plain style.
            var label = new ExtendedLabel { Text = text, FontSize = Device.GetNamedSize(bold ? NamedSize.Large : NamedSize.Medium, typeof(Label)) };
            label.SetDynamicResource(VisualElement.StyleProperty, bold ? "HandsetBoldFontStyle" : "HandsetFontStyle");
            return label;
        }

        internal static Button Button(string text)
        {
            // FillAndExpand spreads the buttons across a horizontal row.
            var button = new Button { Text = text, HorizontalOptions = LayoutOptions.FillAndExpand };
            button.SetDynamicResource(Xamarin.Forms.Button.TextColorProperty, "BlackBrush");
            button.SetDynamicResource(VisualElement.BackgroundColorProperty, "GrayButtonBackgroundBrush");
            return button;
        }
    }
}
