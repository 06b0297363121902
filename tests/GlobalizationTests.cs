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
        Assert.Equal("*NoSuchKey:", Translate(new TranslateExtension { Text = "NoSuchKey", Prepend = "*", Append = ":" }));
        Assert.Equal(string.Empty, Translate(new TranslateExtension()));
    }

    [Fact]
    public void EveryKeyIsEmbeddedAndFormatKeysTakeTheirArgument()
    {
        var empty = typeof(AppResources).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.PropertyType == typeof(string) && string.IsNullOrEmpty((string)p.GetValue(null)))
            .Select(p => p.Name);
        Assert.Empty(empty);
        foreach (var format in new[] { AppResources.UserGreeting, AppResources.DisconnectFromModuleDialog, AppResources.PreviousSession, AppResources.NewFaultOnEngine, AppResources.FaultLoggedAtTime })
            Assert.Contains("ARG", string.Format(format, "ARG"));
    }
}
