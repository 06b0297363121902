namespace MobileDiagnosticApp.Cloud.Models.BoatProfile
{
    /// <summary>
    /// Boat profile payload sent from the device. It has ModuleId where BoatProfileViewModel has
    /// ModuleAddress, and it carries no share code or audit fields.
    /// </summary>
    public class BoatProfileData
    {
        /// <summary>
        /// Database table Id
        /// </summary>
        public string RealmId { get; set; }

        public string ModuleId { get; set; }

        public string HIN { get; set; }

        /// <summary>
        /// Left null by BoatProfileMapper when the stored profile has no module data.
        /// </summary>
        public ModuleViewModel ModuleData { get; set; }

        /// <summary>
        /// Custom nick name from the User
        /// </summary>
        public string BoatName { get; set; }

        public double FuelOnBoard { get; set; }

        public double FuelRemaining { get; set; }

        public double OfflineFuel { get; set; }

        public double FuelUsed { get; set; }

        public bool FuelUsedResetPending { get; set; }

        public bool IsOfflineFuelAdded { get; set; }

        public double AverageFuelFlow { get; set; }

        public double FuelTankCapacity { get; set; }

        public int NumberOfEngines { get; set; }

        public string ActiveSensors { get; set; }

        public bool IsSetupComplete { get; set; }

        /// <summary>
        /// Flag to determine if the BoatProfile has been Removed from the User's account
        /// </summary>
        public bool IsDeleted { get; set; }

        public long LastModifiedDate { get; set; }
    }
}
