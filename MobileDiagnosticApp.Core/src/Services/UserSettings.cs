/*
 * Keeps the user's preferences in repository properties, with no copy held in the class, so every
 * getter reads storage again and every setter writes through at once. Enum settings are stored as
 * their names and parsed back by GetEnum, which falls back to a default when the text is missing
 * or does not parse. The language and units setters compare with the stored value first, and only
 * a real change is written and announced through MessagingCenter. The localized links are built
 * from the current language on each call, so they follow a language change at once.
 */
using System;
using System.Globalization;
using GenericDataAccess;
using MigraDocCore.DocumentObjectModel;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Globalization;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.UserSettings))]
namespace MobileDiagnosticApp.Core.Services
{
    /// <summary>
    /// The user's preferences, each kept as a repository property under a "Settings"-prefixed key,
    /// so they survive a restart. A value never set reads as its enum's first member (On, Knots,
    /// Imperial), the report page as Letter and the language as English.
    /// </summary>
    public class UserSettings : IUserSettings
    {
        public static class Messages
        {
            /// <summary>
            /// Sent with the new language (culture name) when the language changes.
            /// </summary>
            public const string LanguageUpdated = "LanguageUpdated";

            /// <summary>
            /// Sent with the new IsMetric when the units of measure change.
            /// </summary>
            public const string UnitsOfMeasureUpdated = "UnitsOfMeasureUpdated";
        }

        const string Prefix = "Settings";
        const string SiteUrl = "https://www.diagnostics.example/";

        /// <summary>
        /// The helper is fetched from DependencyService on every access, and no reference is kept
        /// between calls.
        /// </summary>
        static IRepositoryHelper Helper => DependencyService.Get<IRepositoryHelper>();

        public CultureInfo CultureSelection
        {
            // Builds a new CultureInfo from the stored name on every read.
            get => new CultureInfo(LanguageSelection);
            // Goes through LanguageSelection, so the same change check and message apply.
            set => LanguageSelection = value.Name;
        }

        public string LanguageSelection
        {
            get => Get(nameof(LanguageSelection)) ?? Languages.English;
            set
            {
                // The current value is English when nothing is stored, so choosing English first
                // writes nothing and sends no message.
                if (value == LanguageSelection)
                    return;
                Set(nameof(LanguageSelection), value);
                // Sent after the write, so a receiver that reads the settings already sees the new
                // language.
                MessagingCenter.Send(this, Messages.LanguageUpdated, value);
            }
        }

        public OnOffToggle SoundsSelection
        {
            get => GetEnum<OnOffToggle>(nameof(SoundsSelection));
            set => Set(nameof(SoundsSelection), value.ToString());
        }

        public SpeedUnits SpeedUnitsSelection
        {
            get => GetEnum<SpeedUnits>(nameof(SpeedUnitsSelection));
            set => Set(nameof(SpeedUnitsSelection), value.ToString());
        }

        public UnitsOfMeasure UnitsOfMeasureSelection
        {
            get => GetEnum<UnitsOfMeasure>(nameof(UnitsOfMeasureSelection));
            set
            {
                // An unset value reads as the parse fallback, so choosing that value first stores
                // nothing and sends no message.
                if (value == UnitsOfMeasureSelection)
                    return;
                Set(nameof(UnitsOfMeasureSelection), value.ToString());
                // IsMetric is read after the write, so choosing Metric sends true.
                MessagingCenter.Send(this, Messages.UnitsOfMeasureUpdated, IsMetric);
            }
        }

        public OnOffToggle AutoSyncSelection
        {
            get => GetEnum<OnOffToggle>(nameof(AutoSyncSelection));
            set => Set(nameof(AutoSyncSelection), value.ToString());
        }

        public OnOffToggle EasyConnectSelection
        {
            get => GetEnum<OnOffToggle>(nameof(EasyConnectSelection));
            set => Set(nameof(EasyConnectSelection), value.ToString());
        }

        public PageFormat ReportPageSelection
        {
            // Passing Letter as the fallback makes a missing or unparsable value read as Letter.
            get => GetEnum(nameof(ReportPageSelection), PageFormat.Letter);
            set => Set(nameof(ReportPageSelection), value.ToString());
        }

        public OnOffToggle FaultNotificationSelection
        {
            get => GetEnum<OnOffToggle>(nameof(FaultNotificationSelection));
            set => Set(nameof(FaultNotificationSelection), value.ToString());
        }

        public long LastModifiedDate
        {
            // Missing or non-numeric text reads as 0.
            get => long.TryParse(Get(nameof(LastModifiedDate)), out var ticks) ? ticks : 0;
            set => Set(nameof(LastModifiedDate), value.ToString(CultureInfo.InvariantCulture));
        }

        public bool IsMetric => UnitsOfMeasureSelection == UnitsOfMeasure.Metric;

        public bool IsSoundEnabled => SoundsSelection == OnOffToggle.On;

        public bool IsAutoSyncEnabled => AutoSyncSelection == OnOffToggle.On;

        public string ThemeSelection
        {
            // There is no fallback here, so an unset theme reads as null.
            get => Get(nameof(ThemeSelection));
            set => Set(nameof(ThemeSelection), value);
        }

        public string GetLocalizedPrivacyPolicyURL() => LocalizedUrl("privacy-policy");

        public string GetLocalizedDoNotSellURL() => LocalizedUrl("do-not-sell");

        public string GetLocalizedTermsOfUseURL() => LocalizedUrl("terms-of-use");

        public string GetLocalizedVVMProductPage() => LocalizedUrl("products/module");

        public string GetFaqUrl() => LocalizedUrl("faq");

        public string GetModuleStoreUrl() => LocalizedUrl("store");

        /// <summary>
        /// For example, the language "en-US" and the page "faq" give the site address followed by
        /// "en-us/faq".
        /// </summary>
        string LocalizedUrl(string page) => $"{SiteUrl}{LanguageSelection.ToLowerInvariant()}/{page}";

        /// <summary>
        /// For example, LanguageSelection is stored under the key "SettingsLanguageSelection".
        /// </summary>
        static string Get(string name) => Helper.GetProperty(Prefix + name);

        static void Set(string name, string value) => Helper.SetProperty(Prefix + name, value);

        static T GetEnum<T>(string name, T unset = default(T)) where T : struct
        {
            // A null from Get fails the parse and gives unset.
            return Enum.TryParse(Get(name), out T value) ? value : unset;
        }
    }
}
