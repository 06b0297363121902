/*
 * Response to adding a boat profile, whose Data is a single string.
 */
namespace MobileDiagnosticApp.Cloud.Models.BoatProfile.Responses
{
    public class AddBoatProfileResponse
    {
        public string Data { get; set; }
    }
}
