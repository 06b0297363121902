/*
 * Response carrying one boat profile view model in Data.
 */
namespace MobileDiagnosticApp.Cloud.Models.BoatProfile.Responses
{
    public class BoatProfileResponse
    {
        public BoatProfileViewModel Data { get; set; }
    }
}
