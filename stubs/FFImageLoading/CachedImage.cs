// Stand-in for FFImageLoading.Forms.CachedImage (package not served): the image shows through
// Xamarin.Forms' Image; its Source takes "resource://" names through ImageSourceConverter.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static new readonly BindableProperty SourceProperty = Image.SourceProperty;

        [TypeConverter(typeof(ImageSourceConverter))]
        public new ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
    }
}
