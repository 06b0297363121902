/*
 * Holds the wireless module details of a boat profile. ModuleDataMapper fills it from the stored
 * module record and turns it back into one.
 */
namespace MobileDiagnosticApp.Cloud.Models.BoatProfile
{
    public class ModuleViewModel
    {
        /// <summary>
        /// Database table Id
        /// </summary>
        public string RealmId { get; set; }

        /// <summary>
        /// BoatProfile tables RealmId which is linked to Module Information
        /// </summary>
        public string RealmBoatProfileId { get; set; }

        public string WirelessModuleSerialNumber { get; set; }

        public string WirelessModuleHardwareVersion { get; set; }

        public string MainAppVersion { get; set; }

        public string BootloaderVersion { get; set; }

        public string WirelessModuleSoftwareId { get; set; }

        public string WirelessModuleCalibrationId { get; set; }

        public string RadioModel { get; set; }

        public string RadioVersion { get; set; }

        /// <summary>
        /// LastModifiedDate is a long, not a DateTime, and ModuleDataMapper copies it unchanged in
        /// both directions.
        /// </summary>
        public long LastModifiedDate { get; set; }

    }
}
