// Stand-in for FFImageLoading.Forms.ImageSourceConverter (package not served): "resource://Name"
// is the embedded resource Name of a loaded assembly; anything else goes to Xamarin.Forms' own
// converter (file name or URI).
using System;
using System.Linq;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class ImageSourceConverter : TypeConverter
    {
        const string ResourceScheme = "resource://";

        public override object ConvertFromInvariantString(string value)
        {
            if (value == null || !value.StartsWith(ResourceScheme, StringComparison.OrdinalIgnoreCase))
                return new Xamarin.Forms.ImageSourceConverter().ConvertFromInvariantString(value);

            // Looked up when the image loads, as the package does; a resource that no assembly
            // holds loads nothing and the image stays blank.
            var name = value.Substring(ResourceScheme.Length);
            return ImageSource.FromStream(() => AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(name))
                ?.GetManifestResourceStream(name));
        }
    }
}
