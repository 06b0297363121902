/*
 * Response listing a user's boat profiles. BoatProfiles starts null until it is assigned.
 */
using System.Collections.Generic;

namespace MobileDiagnosticApp.Cloud.Models.BoatProfile.Responses
{
    public class UserBoatProfilesResponse
    {
        public string UserId { get; set; }

        public List<BoatProfileViewModel> BoatProfiles { get; set; }
    }
}
