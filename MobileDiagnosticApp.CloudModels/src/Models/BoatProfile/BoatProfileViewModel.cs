using System;

namespace MobileDiagnosticApp.Cloud.Models.BoatProfile
{
    /// <summary>
    /// Boat profile as returned by the backend, with sharing and audit fields. Both Id and RealmId
    /// are kept, since they are separate fields in the transfer.
    /// </summary>
    public class BoatProfileViewModel
    {
        /// <summary>
        /// Database table Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Database table Id
        /// </summary>
        public string RealmId { get; set; }

        /// <summary>
        /// Unique exclusive Id of the Module, Native Id of the Module
        /// </summary>
        public string ModuleAddress { get; set; }

        public ModuleViewModel ModuleData { get; set; }

        /// <summary>
        /// Hull Identification Number, serial number from the Engines
        /// </summary>
        public string HIN { get; set; }

        /// <summary>
        /// Generated combination of HIN data in readable format to share with other Users to connect to the Boat
        /// </summary>
        public string ShareCode { get; set; }

        /// <summary>
        /// Custom nick name from the User
        /// </summary>
        public string BoatName { get; set; }

        public double FuelOnBoard { get; set; }

        public double FuelRemaining { get; set; }

        public double FuelUsed { get; set; }

        public bool FuelUsedResetPending { get; set; }

        public double OfflineFuel { get; set; }

        public bool IsOfflineFuelAdded { get; set; }

        public double AverageFuelFlow { get; set; }

        public double FuelTankCapacity { get; set; }

        /// <summary>
        /// Number of Engines in that Boat Profile
        /// </summary>
        public int NumberOfEngines { get; set; }

        public string ActiveSensors { get; set; }

        public bool IsSetupComplete { get; set; }

        /// <summary>
        /// CreatedDate is a DateTime, while LastModifiedDate below is a long.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public long LastModifiedDate { get; set; }

        public string LastModifiedBy { get; set; }

        public bool IsShared { get; set; }

        /// <summary>
        /// Flag to determine if the BoatProfile has been Removed from the User's account
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// ModuleData is never null after construction, unlike in BoatProfileData.
        /// </summary>
        public BoatProfileViewModel()
        {
            ModuleData = new ModuleViewModel();
        }
    }
}
