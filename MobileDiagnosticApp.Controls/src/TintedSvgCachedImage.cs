using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Controls
{
    /// <summary>
    /// SVG image drawn in one colour, TintColor, through the TintImage effect.
    /// </summary>
    public class TintedSvgCachedImage : SvgCachedImage
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedSvgCachedImage), Color.Default,
                propertyChanged: TintImageEffect.OnTintColorChanged);

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}
