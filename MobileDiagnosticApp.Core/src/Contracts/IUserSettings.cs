/*
 * Declares the user's settings: culture and language, sounds, speed and measurement units, auto
 * sync, easy connect, report page format, fault notifications, theme and last-modified time, plus
 * read-only flags and localized web links.
 */
using MigraDocCore.DocumentObjectModel;
using MobileDiagnosticApp.Core.Services;
using System.Globalization;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IUserSettings
    {
        CultureInfo CultureSelection { get; set; }

        string LanguageSelection { get; set; }

        OnOffToggle SoundsSelection { get; set; }

        SpeedUnits SpeedUnitsSelection { get; set; }

        UnitsOfMeasure UnitsOfMeasureSelection { get; set; }

        OnOffToggle AutoSyncSelection { get; set; }

        OnOffToggle EasyConnectSelection { get; set; }

        PageFormat ReportPageSelection { get; set; }

        OnOffToggle FaultNotificationSelection { get; set; }

        long LastModifiedDate { get; set; }

        /// <summary>
        /// IsMetric, IsSoundEnabled and IsAutoSyncEnabled have only getters, unlike the selections
        /// above them.
        /// </summary>
        bool IsMetric { get; }

        bool IsSoundEnabled { get; }

        bool IsAutoSyncEnabled { get; }

        string ThemeSelection { get; set; }

        string GetLocalizedPrivacyPolicyURL();

        string GetLocalizedDoNotSellURL();

        string GetLocalizedTermsOfUseURL();

        string GetLocalizedVVMProductPage();

        string GetFaqUrl();

        string GetModuleStoreUrl();
    }
}
