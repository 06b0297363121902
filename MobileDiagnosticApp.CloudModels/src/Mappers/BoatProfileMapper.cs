/*
 * Converts stored boat profiles into BoatProfileData, either one at a time or as a whole list, and
 * the list overload calls the single overload for each item in order.
 */
using System.Collections.Generic;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Cloud.Models.BoatProfile;

namespace MobileDiagnosticApp.Cloud.Mappers
{
    public static class BoatProfileMapper
    {
        public static BoatProfileData MapToBoatProfileData(this IBoatProfile data)
        {
            // ModuleData stays null when the profile has none, and HIN, the fuel figures and the
            // other fields not set here keep their defaults.
            return new BoatProfileData
            {
                BoatName = data.ModuleName,
                ModuleData = data.ModuleData?.MapToViewModel(),
                ModuleId = data.ModuleId,
                RealmId = data.Id
            };
        }

        public static List<BoatProfileData> MapToBoatProfileData(this List<IBoatProfile> profiles)
        {
            var list = new List<BoatProfileData>();
            foreach (var profile in profiles)
                list.Add(MapToBoatProfileData(profile));

            return list;
        }
    }
}
