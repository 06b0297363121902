/*
 * Holds user settings, each as a string, plus LastModifiedDate as a long, and is shared by the
 * settings requests and responses.
 */
namespace MobileDiagnosticApp.Cloud.Models.Configuration
{
    public class SettingsViewModel
    {
        public string Sound { get; set; }

        public string SpeedUnits { get; set; }

        public string Language { get; set; }

        public string UnitsOfMeasure { get; set; }

        public string AutoSync { get; set; }

        public string EasyConnect { get; set; }

        public long LastModifiedDate { get; set; }
    }
}
