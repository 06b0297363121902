using System;
using System.Globalization;
using System.Threading;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Droid.Device;
using MobileDiagnosticApp.Globalization;
using MobileDiagnosticApp.Globalization.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Dependency(typeof(Localize_Android))]
namespace MobileDiagnosticApp.Droid.Device
{
    /// <summary>
    /// The app's language is the one chosen on its language page (the user settings): a choice
    /// sends LanguageUpdated, and App rebuilds the shell in the culture read back here. SetLocale
    /// makes a culture the one the app's threads format with and its strings load in.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class Localize_Android : ILocalize
    {
        public Localize_Android() { }

        public CultureInfo GetCurrentCultureInfo()
        {
            return DependencyService.Get<IUserSettings>().CultureSelection;
        }

        /// <summary>The language and country codes of that culture, for example ("en", "US").</summary>
        public Tuple<string, string> GetLanguageAndCulture()
        {
            var ci = GetCurrentCultureInfo();
            return new Tuple<string, string>(ci.TwoLetterISOLanguageName, new RegionInfo(ci.Name).TwoLetterISORegionName);
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            AppResources.Culture = ci;
        }
    }
}
