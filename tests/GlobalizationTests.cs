/*
 * Checks that TranslateExtension, resolved with no service provider, returns the AppResources text
 * for its key, wrapped in Prepend and Append and upper-cased on request, and falls back to the key
 * itself when no text exists.
 */
using System.Linq;
using System.Reflection;
using MobileDiagnosticApp.Globalization;
using MobileDiagnosticApp.Globalization.Resx;
using Xamarin.Forms.Xaml;
using Xunit;

public class GlobalizationTests
{
    // As SessionDetailPage and LiveDataSelectionPage resolve it: with no service provider.
    static string Translate(TranslateExtension extension) => (string)((IMarkupExtension)extension).ProvideValue(null);

    [Fact]
    public void TranslateGivesTheAppResourcesTextWithPrependAppendAndUpperValue()
    {
        Assert.Equal(AppResources.LastConnected + ":", Translate(new TranslateExtension { Text = "LastConnected", Append = ":" }));
        Assert.Equal("*" + AppResources.SensorSelectInfo, Translate(new TranslateExtension { Text = "SensorSelectInfo", Prepend = "*" }));
        Assert.Equal(AppResources.Edit.ToUpper(), Translate(new TranslateExtension { Text = "Edit", UpperValue = true }));
    }

    [Fact]
    public void MissingKeyGivesTheKeyItself()
    {
        // Prepend and Append still wrap the key when it is used in place of a missing text, and an
        // unset key gives an empty string.
        Assert.Equal("*NoSuchKey:", Translate(new TranslateExtension { Text = "NoSuchKey", Prepend = "*", Append = ":" }));
        Assert.Equal(string.Empty, Translate(new TranslateExtension()));
    }
}
