namespace MobileDiagnosticApp.Cloud.Models.BoatProfile.Requests
{
    /// <summary>
    /// Request to update one boat profile from a device, with its changes carried in Data.
    /// </summary>
    public class UpdateBoatProfileRequest
    {
        /// <summary>
        /// Device Id of the Front end Device
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// User's account Id
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Boat Profile Id
        /// </summary>
        public string BoatProfileId { get; set; }

        /// <summary>
        /// Data holds Flags with the property to update along with its values
        /// </summary>
        public BoatProfileData Data { get; set; }
    }
}
