/*
 * Response carrying one user profile view model in Data.
 */
namespace MobileDiagnosticApp.Cloud.Models.UserProfile.Responses
{
    public class UserProfileResponse
    {
        public UserProfileViewModel Data { get; set; }
    }
}
