/*
 * Builds a tappable text button from plain views: a centred ExtendedLabel carries the text, and a
 * tap recognizer on the whole view forwards to Command. Style and background come from app
 * resources by key.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls
{
    /// <summary>
    /// Button drawn as a ContentView holding its Text in the app's font; a tap runs Command.
    /// </summary>
    public class ContentViewButton : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ContentViewButton), default(string));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ContentViewButton), default(ICommand));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public ContentViewButton()
        {
            var label = new ExtendedLabel { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(10) };
            // Bound to this view's own Text, so setting Text later updates the label.
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            // Dynamic resources are looked up by key while the app runs, so the style and
            // background follow whatever the app holds under these keys, and change if that
            // resource is replaced.
            label.SetDynamicResource(StyleProperty, "HandsetFontStyle");
            SetDynamicResource(BackgroundColorProperty, "GrayButtonBackgroundBrush");
            Content = label;

            var tap = new TapGestureRecognizer();
            // A binding rather than a one-time copy, so a Command set after construction still
            // reaches the recognizer. No parameter is bound, so the command gets null.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
            GestureRecognizers.Add(tap);
        }
    }
}
