/*
 * Request naming the user whose boat profiles are to be fetched.
 */
namespace MobileDiagnosticApp.Cloud.Models.BoatProfile.Requests
{
    public class GetUserBoatProfilesRequest
    {
        public string UserId { get; set; }
    }
}
