// Stand-in for FFImageLoading.Svg.Forms.SvgCachedImage (package not served): a CachedImage for
// SVG sources, shown through Xamarin.Forms' Image.
namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage
    {
    }
}
