namespace MobileDiagnosticApp.Cloud.Models.Engine
{
    /// <summary>
    /// Transfer form of one engine's CAN identity and runtime. Runtime is decimal here, while the
    /// runtime update request uses double Hours.
    /// </summary>
    public class EngineViewModel
    {
        /// <summary>
        /// Database table Id
        /// </summary>
        public string RealmId { get; set; }

        /// <summary>
        /// CAN SoftwareId from the Engine
        /// </summary>
        public string SoftwareId { get; set; }

        /// <summary>
        /// CAN CalibrationId from the Engine
        /// </summary>
        public string CalibrationId { get; set; }

        /// <summary>
        /// CAN SerialNumber from the Engine
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Boolean representing if the Engine Serial Number is Valid or Invalid
        /// </summary>
        public bool IsVerifiedSerialNumber { get; set; }

        /// <summary>
        /// Runtime of the Engine
        /// </summary>
        public decimal Runtime { get; set; }

        /// <summary>
        /// BoatProfile tables RealmId which is linked to Engines
        /// </summary>
        public string RealmBoatProfileId { get; set; }

        /// <summary>
        /// Order of the Engine, starting from 1
        /// </summary>
        public int EngineId { get; set; }

        /// <summary>
        /// Not set by EngineInfoMapper, so mapped engines carry 0 here.
        /// </summary>
        public long LastModifiedDate { get; set; }
    }
}
