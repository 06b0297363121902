/*
 * Copies a stored fault into the FaultViewModel field by field. The fault must be a RealmFault,
 * because RealmId is read through an as cast that yields null for any other IStoredFault, and the
 * read then throws.
 */
using GenericDataAccess.Faults;
using MobileDiagnosticApp.Cloud.Models.Faults;
using RealmDAL.Models.Faults;

namespace MobileDiagnosticApp.Cloud.Mappers
{
    public static class FaultMapper
    {
        public static FaultViewModel MapToFaultViewModel(this IStoredFault fault)
        {
            // Timestamp stores UtcTicks, the count of 100-nanosecond ticks of the time converted
            // to UTC, so one second after midnight UTC on 1 January 0001 becomes 10,000,000.
            // IsDeleted and LastModifiedDate are not copied and stay false and 0.
            return new FaultViewModel
            {
                RealmId = (fault as RealmFault).Id,
                RealmBoatProfileId = fault.SessionId,
                BaseFaultJSON = fault.BaseFaultJSON,
                SoftwareVersion = fault.SoftwareVersion,
                Timestamp = fault.TimeStamp.UtcTicks,
                EnginePosition = fault.EnginePosition,
                FaultId = fault.FaultId,
                FaultKey = fault.FaultKey,
                IsUniversalFault = fault.IsUniversalFault,
                FaultCount = fault.FaultCount,
                FaultTypeId = fault.FaultTypeId,
                FailureTypeId = fault.FailureTypeId,
                ActionId = fault.ActionId,
                ShortId = fault.ShortId,
                LongId = fault.LongId,
                FaultTypeText = fault.FaultTypeText,
                FailureTypeText = fault.FailureTypeText,
                ActionText = fault.ActionText,
                ShortText = fault.ShortText,
                LongText = fault.LongText,
                IsTranslationComplete = fault.IsTranslationComplete,
                IsSilenced = fault.IsSilenced,
                IsBlocked = fault.IsBlocked
            };
        }
    }
}
