/*
 * Sends App Center analytics events. The event name is the member name of the category enum, and
 * the one "Event" property holds the given name with status suffixes added. The suffixes come from
 * the BLE device service and the orientation provider, which are fetched through Xamarin's
 * DependencyService on every call, so they show the state at the moment of tracking. The first and
 * third overloads always add both suffixes, while the second adds them only when asked.
 */
namespace MobileDiagnosticApp.Core.AppCenter
{
    using Microsoft.AppCenter.Analytics;
    using MobileDiagnosticApp.Core.Contracts;
    using System.Collections.Generic;
    using Xamarin.Forms;

    public static class MetricsManager
    {
        public static void TrackEvent(eEventCategory eventCategory, string eventName)
        {
            // For example, "Opened" while connected in "Portrait" gives "Opened - Connected -
            // Portrait". An empty name with no connection gives " - Portrait", which Trim turns
            // into "- Portrait".
            var properties = new Dictionary<string, string>
            {
                { "Event", (eventName + GetConnectionStatus() + GetOrientation()).Trim() }
            };
            Analytics.TrackEvent(eventCategory.ToString(), properties);
        }

        public static void TrackEvent(eEventCategory eventCategory, string eventName, bool includeConnectionStatus)
        {
            // When the flag is false, no services are looked up and only the trimmed name is sent.
            if (includeConnectionStatus)
            {
                eventName = eventName + GetConnectionStatus() + GetOrientation();
            }

            var properties = new Dictionary<string, string>
            {
                { "Event", eventName.Trim() }
            };
            Analytics.TrackEvent(eventCategory.ToString(), properties);
        }

        public static void TrackEvent(eEventCategory eventType, string eventName, Dictionary<string, string> properties)
        {
            // The key is added to the caller's own dictionary, so the caller sees it afterwards.
            // Dictionary.Add throws if "Event" is already present, for example when the same
            // dictionary is passed twice.
            properties.Add("Event", (eventName + GetConnectionStatus() + GetOrientation()).Trim());
            Analytics.TrackEvent(eventType.ToString(), properties);
        }

        private static string GetConnectionStatus()
        {
            string result = "";

            var theDevice = DependencyService.Get<IBLEDeviceService>();
            if (theDevice.IsModuleConnected)
            {
                result = " - Connected";
            }

            return result;
        }

        private static string GetOrientation()
        {
            // A missing provider or a null state gives " - Unknown".
            return " - " + (DependencyService.Get<IOrientationProvider>()?.OrientationState ?? "Unknown");
        }
    }

    /// <summary>
    /// ToString turns each member name into the App Center event name, so renaming a member changes
    /// the name that is reported.
    /// </summary>
    public enum eEventCategory
    {
        Application, VisualState, Navigation, BoatProfile, Speed, Engine, Cloud, Fuel, Sync, Faults, Menu, Module, PushNotification, Settings, PreferredDealer, UserProfile, Other, Social
    }
}
