using System;

namespace MobileDiagnosticApp.Cloud.Models.Faults
{
    /// <summary>
    /// Transfer form of a stored fault. Ids and texts from the ECU travel side by side, and the
    /// full fault also travels as JSON in BaseFaultJSON.
    /// </summary>
    public class FaultViewModel
    {
        /// <summary>
        /// Id of the Fault in database Fault Table
        /// </summary>
        public string RealmId { get; set; }

        /// <summary>
        /// Id of the BoatProfile in database BoatProfiles table
        /// </summary>
        public string RealmBoatProfileId { get; set; }

        /// <summary>
        /// Complete Fault data in JSON format
        /// </summary>
        public string BaseFaultJSON { get; set; }

        /// <summary>
        /// Unique key calculted from specific Fault properties combining FaultId, ShortId, LongId, and FaultTypeText
        /// which acts as a unique combination
        /// </summary>
        public string FaultKey { get; set; }

        /// <summary>
        /// FaultId is the Original id received from Module for that specific Fault
        /// </summary>
        public int FaultId { get; set; }

        /// <summary>
        /// Flag which indicates if a Fault is received universally from all engines or a specific engine
        /// </summary>
        public bool IsUniversalFault { get; set; }

        /// <summary>
        /// Software Version on the Module when this Fault was import
        /// </summary>
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Type Id of the Fault from CAN ECU
        /// </summary>
        public int FaultTypeId { get; set; }

        /// <summary>
        /// Failure Type Id of the Fault from CAN ECU
        /// </summary>
        public int FailureTypeId { get; set; }

        /// <summary>
        /// Action Id of the Fault to be followed from CAN ECU
        /// </summary>
        public int ActionId { get; set; }

        /// <summary>
        /// Short Id of the Fault, which is the more condensed version of a Fault which can be seen from the OEM IC / Touch Screen
        /// </summary>
        public int ShortId { get; set; }

        /// <summary>
        /// Long Id of the Fault, after pressing here in the IC / Touch Screen, one can se the long version of the Fault
        /// </summary>
        public int LongId { get; set; }

        /// <summary>
        /// Mapped Engine Position based on Order of engines
        /// </summary>
        public int EnginePosition { get; set; }

        /// <summary>
        /// Timestamp of the device when this Fault was added
        /// </summary>
        public long Timestamp { get; set; }

        /// <summary>
        /// Flag to determine if the Fault has been deleted from the User's account
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Not set by FaultMapper, so mapped faults carry 0 here.
        /// </summary>
        public long LastModifiedDate { get; set; }

        /// <summary>
        /// Recorded count of the Fault when the Fault has been encountered multiple times
        /// </summary>
        public int FaultCount { get; set; }

        /// <summary>
        /// The text fields pair with FaultTypeId, FailureTypeId, ActionId, ShortId and LongId;
        /// IsTranslationComplete tells whether they are filled in.
        /// </summary>
        public string FaultTypeText { get; set; }

        public string FailureTypeText { get; set; }

        public string ActionText { get; set; }

        public string ShortText { get; set; }

        public string LongText { get; set; }

        public bool IsTranslationComplete { get; set; }

        public bool IsBlocked { get; set; }

        public bool IsSilenced { get; set; }
    }
}
