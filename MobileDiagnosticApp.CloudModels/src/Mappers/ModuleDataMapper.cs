/*
 * Converts module data in both directions between the stored RealmModuleData record and
 * ModuleViewModel. MapToViewModel reads from the concrete record, so its input must be a
 * RealmModuleData. MapToRealm builds a new record on each call, including its Id and ProfileId.
 * Both directions copy the same eleven fields, so a new field must be added to both methods.
 */
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Cloud.Models.BoatProfile;
using RealmDAL.Models.Profile;

namespace MobileDiagnosticApp.Cloud.Mappers
{
    public static class ModuleDataMapper
    {
        public static ModuleViewModel MapToViewModel(this IModuleData data)
        {
            // The as cast gives null for any other IModuleData, and the first property read then
            // throws a NullReferenceException.
            var realm = data as RealmModuleData;
            // The record spells CalibrationID and SoftwareID with a capital D, while the view
            // model uses CalibrationId and SoftwareId.
            return new ModuleViewModel
            {
                RealmBoatProfileId = realm.ProfileId,
                WirelessModuleSerialNumber = realm.WirelessModuleSerialNumber,
                WirelessModuleCalibrationId = realm.WirelessModuleCalibrationID,
                MainAppVersion = realm.MainAppVersion,
                BootloaderVersion = realm.BootloaderVersion,
                WirelessModuleSoftwareId = realm.WirelessModuleSoftwareID,
                WirelessModuleHardwareVersion = realm.WirelessModuleHardwareVersion,
                RadioModel = realm.RadioModel,
                RadioVersion = realm.RadioVersion,
                RealmId = realm.Id,
                LastModifiedDate = realm.LastModifiedDate
            };
        }

        public static RealmModuleData MapToRealm(this ModuleViewModel data)
        {
            // RealmBoatProfileId becomes ProfileId, which links the new record back to its boat
            // profile.
            return new RealmModuleData
            {
                Id = data.RealmId,
                ProfileId = data.RealmBoatProfileId,
                WirelessModuleSerialNumber = data.WirelessModuleSerialNumber,
                WirelessModuleCalibrationID = data.WirelessModuleCalibrationId,
                MainAppVersion = data.MainAppVersion,
                BootloaderVersion = data.BootloaderVersion,
                WirelessModuleSoftwareID = data.WirelessModuleSoftwareId,
                WirelessModuleHardwareVersion = data.WirelessModuleHardwareVersion,
                RadioModel = data.RadioModel,
                RadioVersion = data.RadioVersion,
                LastModifiedDate = data.LastModifiedDate                
            };
        }
    }
}
