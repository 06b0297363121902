/*
 * Builds engine view models from a profile session's engine records. MapEnginesToViewModel asks
 * the session for engines 1 to 4 in turn and copies each into an EngineViewModel. Each one is
 * tagged with the session's Id as its boat profile id, so the returned list holds four entries in
 * engine order. MapToViewModel converts a single engine and takes both of its ids from the
 * concrete RealmEngineInfo record. Runtime is converted to decimal, and LastModifiedDate is never
 * set, so it stays 0.
 */
using System.Collections.Generic;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Cloud.Models.Engine;
using RealmDAL.Models.Profile;

namespace MobileDiagnosticApp.Cloud.Mappers
{
    public static class EngineInfoMapper
    {
        public static List<EngineViewModel> MapEnginesToViewModel(this IProfileSession profile)
        {
            var list = new List<EngineViewModel>();
            // The numbers 1 to 4 match EngineId, which counts from 1, and NumberOfEngines is not
            // consulted. A boat with fewer engines therefore still gets four entries, built from
            // whatever the session returns for the unused numbers.
            var engine = profile.GetEngineInfo(1);
            // RealmId needs the engine to be a RealmEngineInfo: the as cast gives null for any
            // other IEngineInfo, and reading Id from it then throws. RealmBoatProfileId comes from
            // the session, not from the engine.
            list.Add(new EngineViewModel
            {
                CalibrationId = engine.CalibrationId,
                EngineId = engine.EngineId,
                IsVerifiedSerialNumber = engine.IsVerifiedSerialNumber,
                RealmBoatProfileId = profile.Id,
                RealmId = (engine as RealmEngineInfo).Id,
                Runtime = (decimal)engine.Runtime,
                SerialNumber = engine.SerialNumber,
                SoftwareId = engine.SoftwareId
            });

            // This is the same copy as for engine 1, so a field added to EngineViewModel must be
            // added to all four blocks.
            engine = profile.GetEngineInfo(2);
            list.Add(new EngineViewModel
            {
                CalibrationId = engine.CalibrationId,
                EngineId = engine.EngineId,
                IsVerifiedSerialNumber = engine.IsVerifiedSerialNumber,
                RealmBoatProfileId = profile.Id,
                RealmId = (engine as RealmEngineInfo).Id,
                Runtime = (decimal)engine.Runtime,
                SerialNumber = engine.SerialNumber,
                SoftwareId = engine.SoftwareId
            });

            engine = profile.GetEngineInfo(3);
            list.Add(new EngineViewModel
            {
                CalibrationId = engine.CalibrationId,
                EngineId = engine.EngineId,
                IsVerifiedSerialNumber = engine.IsVerifiedSerialNumber,
                RealmBoatProfileId = profile.Id,
                RealmId = (engine as RealmEngineInfo).Id,
                Runtime = (decimal)engine.Runtime,
                SerialNumber = engine.SerialNumber,
                SoftwareId = engine.SoftwareId
            });

            engine = profile.GetEngineInfo(4);
            list.Add(new EngineViewModel
            {
                CalibrationId = engine.CalibrationId,
                EngineId = engine.EngineId,
                IsVerifiedSerialNumber = engine.IsVerifiedSerialNumber,
                RealmBoatProfileId = profile.Id,
                RealmId = (engine as RealmEngineInfo).Id,
                Runtime = (decimal)engine.Runtime,
                SerialNumber = engine.SerialNumber,
                SoftwareId = engine.SoftwareId
            });

            return list;
        }

        /// <summary>
        /// Unlike MapEnginesToViewModel, the boat profile id here comes from the engine's own
        /// SessionId. Both id fields therefore depend on the engine being a RealmEngineInfo.
        /// </summary>
        public static EngineViewModel MapToViewModel(this IEngineInfo engine)
        {
            return new EngineViewModel
            {
                CalibrationId = engine.CalibrationId,
                EngineId = engine.EngineId,
                IsVerifiedSerialNumber = engine.IsVerifiedSerialNumber,
                RealmBoatProfileId = (engine as RealmEngineInfo).SessionId,
                RealmId = (engine as RealmEngineInfo).Id,
                Runtime = (decimal)engine.Runtime,
                SerialNumber = engine.SerialNumber,
                SoftwareId = engine.SoftwareId
            };
        }
    }
}
