/*
 * Every property is get-only, so after creation a stored fault changes only through the four
 * methods below. As an IDataObject, it is written and deleted through Save and Remove.
 */
using System;

namespace GenericDataAccess.Faults
{
    /// <summary>
    /// A fault stored for a session, live or read from the engine log, with its translations.
    /// </summary>
    public interface IStoredFault : IDataObject
    {
        string BaseFaultJSON { get; }
        string SessionId { get; }
        string FaultKey { get; }
        int FaultId { get; }
        bool IsUniversalFault { get; }
        string SoftwareVersion { get; }
        int FailureTypeId { get; }
        int ActionId { get; }
        int ShortId { get; }
        int LongId { get; }
        int EnginePosition { get; }
        DateTimeOffset TimeStamp { get; }
        int FaultCount { get; }
        double EngineRuntime { get; }
        int FaultTypeId { get; }
        string FaultTypeText { get; }
        string FailureTypeText { get; }
        string ActionText { get; }
        string ShortText { get; }
        string LongText { get; }
        bool IsTranslationComplete { get; }
        bool RetrievedFromLog { get; }
        bool IsSilenced { get; }
        bool IsBlocked { get; }

        void IncreaseCount(DateTimeOffset newTimestamp);
        void SetIsSilenced(bool value);
        void SetIsBlocked(bool value);
        /// <summary>
        /// Ids come first and texts after, with translationComplete last. Five ints and five
        /// strings sit side by side, so arguments in a swapped order still compile; callers must
        /// keep to this order.
        /// </summary>
        void UpdateFaultTranslations(string baseFaultJSON, int faultTypeId, int failureTypeId, int actionId, int shortDescriptionId, int longDescriptionId, string faultTypeText, string failureTypeText, string actionText, string shortText, string longText, bool translationComplete);
    }
}
