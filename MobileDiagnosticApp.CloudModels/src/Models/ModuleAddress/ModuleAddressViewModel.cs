namespace MobileDiagnosticApp.Cloud.Models.ModuleAddress
{
    /// <summary>
    /// One Bluetooth module address linked to a boat profile; removal is marked with IsDeleted
    /// rather than by dropping the entry, so deletions can sync.
    /// </summary>
    public class ModuleAddressViewModel
    {
        /// <summary>
        /// Database table Id
        /// </summary>
        public string RealmId { get; set; }

        /// <summary>
        /// BoatProfile tables RealmId which is linked to Module Addresses
        /// </summary>
        public string RealmBoatProfileId { get; set; }

        /// <summary>
        /// Native DeviceId of the Module
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Bluetooth address assigned to the Module
        /// </summary>
        public string BLEAddress { get; set; }

        /// <summary>
        /// Flag to determine if the Module has been Removed from the User's account
        /// </summary>
        public bool IsDeleted { get; set; }
    }
}
