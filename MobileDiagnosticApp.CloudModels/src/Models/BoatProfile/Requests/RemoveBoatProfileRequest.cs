namespace MobileDiagnosticApp.Cloud.Models.BoatProfile.Requests
{
    /// <summary>
    /// Request to remove one boat profile from a user's account.
    /// </summary>
    public class RemoveBoatProfileRequest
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
    }
}
