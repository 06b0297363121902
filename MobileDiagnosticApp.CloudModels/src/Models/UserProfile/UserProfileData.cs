/*
 * User profile fields sent in AddUserProfileRequest. Unlike UserProfileViewModel it has no
 * CreatedDate, and its LastModifiedDate is a long.
 */
namespace MobileDiagnosticApp.Cloud.Models.UserProfile
{
    public class UserProfileData
    {
        public string UserId { get; set; }

        public string Provider { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public bool SpamMe { get; set; }

        public long LastModifiedDate { get; set; }
    }
}
