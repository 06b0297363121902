/*
 * Request adding a user profile, held in Data, from a device, together with that device's last
 * sync time.
 */
using System;

namespace MobileDiagnosticApp.Cloud.Models.UserProfile.Requests
{
    public class AddUserProfileRequest
    {
        public string DeviceId { get; set; }

        public UserProfileData Data { get; set; }

        public DateTime LastSyncDate { get; set; }
    }
}
