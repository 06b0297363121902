/*
 * User profile as returned in UserProfileResponse. It has the same fields as UserProfileData plus
 * CreatedDate, which is a DateTime, while LastModifiedDate stays a long.
 */
using System;
using MobileDiagnosticApp.Cloud.Models.Engine;

namespace MobileDiagnosticApp.Cloud.Models.UserProfile
{
    public class UserProfileViewModel
    {
        public string UserId { get; set; }

        public string Provider { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public bool SpamMe { get; set; }

        public DateTime CreatedDate { get; set; }

        public long LastModifiedDate { get; set; }
    }
}
