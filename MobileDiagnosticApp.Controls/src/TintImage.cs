using System.Linq;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls
{
    /// <summary>
    /// Tints an image with one colour; the platform side is the Android TintImagePlatformEffect,
    /// exported as "MobileDiagnosticApp.TintImagePlatformEffect".
    /// </summary>
    public class TintImage : RoutingEffect
    {
        public Color TintColor { get; set; }

        public TintImage() : base("MobileDiagnosticApp.TintImagePlatformEffect")
        {
        }
    }

    /// <summary>
    /// Attached TintColor: setting it puts a TintImage effect of that colour on the element in
    /// place of any earlier one.
    /// </summary>
    public static class TintImageEffect
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.CreateAttached("TintColor", typeof(Color), typeof(TintImageEffect), Color.Default, propertyChanged: OnTintColorChanged);

        public static Color GetTintColor(BindableObject view) => (Color)view.GetValue(TintColorProperty);

        public static void SetTintColor(BindableObject view, Color value) => view.SetValue(TintColorProperty, value);

        internal static void OnTintColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is Element element))
                return;
            foreach (var effect in element.Effects.OfType<TintImage>().ToList())
                element.Effects.Remove(effect);
            element.Effects.Add(new TintImage { TintColor = (Color)newValue });
        }
    }
}
