/*
 * Request adding one boat profile, carried in Data, for a user and device.
 */
namespace MobileDiagnosticApp.Cloud.Models.BoatProfile.Requests
{
    public class AddBoatProfileRequest
    {
        public string DeviceId { get; set; }

        public string UserId { get; set; }

        public BoatProfileData Data { get; set; }
    }
}
