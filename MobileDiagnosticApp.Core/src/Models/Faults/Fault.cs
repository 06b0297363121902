using System;
using System.Linq;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.Cloud;
using MobileDiagnosticApp.Core.Services.Helpers;
using MobileDiagnosticApp.Globalization.Resx;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Core.Models.Faults
{
    public class Fault
    {
        /// <summary>
        /// The generated fault key
        /// </summary>
        public string FaultKey { get; set; }
        /// <summary>
        /// Fault ID from the CAN message (not set with universal faults)
        /// </summary>
        public int FaultId { get; set; }
        /// <summary>
        /// The universalized fault ID, with universal faults this is equal to FaultId
        /// </summary>
        public int UniversalizedFaultId { get; set; }
        /// <summary>
        /// Is fault active
        /// </summary>
        public bool IsActive { get; set; }
        /// <summary>
        /// Is this a universal fault
        /// </summary>
        public bool IsUniversalFault { get; set; }
        /// <summary>
        /// Software version this fault was detected with
        /// </summary>
        public string SoftwareVersion { get; set; }
        /// <summary>
        /// Fault Description ID
        /// </summary>
        public int FailureTypeId { get; set; }
        /// <summary>
        /// Fault Action Needed ID
        /// </summary>
        public int ActionId { get; set; }
        /// <summary>
        /// Fault Short Description ID
        /// </summary>
        public int ShortId { get; set; }
        /// <summary>
        /// Fault Long Description ID
        /// </summary>
        public int LongId { get; set; }
        /// <summary>
        /// Fault Code ID
        /// </summary>
        public int FaultTypeId { get; set; }
        /// <summary>
        /// Engine this fault came from
        /// </summary>
        public int EnginePosition { get; set; }
        /// <summary>
        /// Fault type as string (599, P1602, etc.)
        /// </summary>
        public string FaultTypeText { get; set; }
        /// <summary>
        /// Fault Description as string (Generic failure, water intrusion)
        /// </summary>
        public string FailureTypeText { get; set; }
        /// <summary>
        /// Fault Action needed as string (Engine stopped, power derated)
        /// </summary>
        public string ActionText { get; set; }
        /// <summary>
        /// Fault Short Description as string (Remote control unavailable)
        /// </summary>
        public string ShortText { get; set; }
        /// <summary>
        /// Fault Long Description as string (Remote control unavailable)
        /// </summary>
        public string LongText { get; set; }
        /// <summary>
        /// Is the fault cached translation complete
        /// </summary>
        public bool IsTranslationComplete { get; set; } //if using API, was all data translated to proper language?
        /// <summary>
        /// Time stamp
        /// </summary>
        public DateTimeOffset TimeStamp { get; set; }
        /// <summary>
        /// Engine runtime when fault was detected
        /// </summary>
        public double EngineRuntime { get; set; }
        /// <summary>
        /// Base fault from vehicle
        /// </summary>
        public BaseFault Base { get; set; }

        /// <summary>
        /// Constructor that takes a raw Fault
        /// </summary>
        /// <param name="fault"></param>
        public Fault(IFault fault)
        {
            // The cast requires the fault to derive from BaseFault; any other IFault
            // implementation throws InvalidCastException here.
            Base = (BaseFault)fault;
            IsUniversalFault = fault.FaultType == FaultType.Universal;
            FaultKey = DependencyService.Get<IFaultService>().GetFaultKey(fault);

            // Only universal faults carry their description IDs in the raw record; legacy faults
            // leave them at zero until a decode response supplies them.
            if (IsUniversalFault)
            {
                FailureTypeId = ((UniversalFault)fault).FailureTypeId;
                ActionId = ((UniversalFault)fault).ActionId;
                ShortId = ((UniversalFault)fault).ShortId;
                LongId = ((UniversalFault)fault).LongId;
            }

            // No translated text exists yet, so callers must treat this fault as still needing a
            // decode.
            IsTranslationComplete = false;
            
            FaultId = fault.FaultId;
            EnginePosition = FaultHelper.GetFaultEngineIdByPosition(fault.Position);
            // The raw timestamp is marked as UTC without conversion, so it must already hold UTC
            // ticks.
            TimeStamp = DateTime.SpecifyKind(fault.TimeStamp, DateTimeKind.Utc);
            EngineRuntime = fault.Runtime;
            IsActive = fault.IsActive;
            SoftwareVersion = FaultHelper.GetSoftwareVersionForFault(fault);
        }

        /// <summary>
        /// Constructor that takes a stored fault
        /// </summary>
        /// <param name="fault"></param>
        /// <param name="previousFault"></param>
        public Fault(IFault fault, GenericDataAccess.Faults.IStoredFault previousFault)
        {
            // Only the timestamp and active flag come from the live fault; everything else is
            // restored from the stored copy so cached translations survive.
            Base = (BaseFault)fault;
            TimeStamp = DateTime.SpecifyKind(fault.TimeStamp, DateTimeKind.Utc);
            IsActive = fault.IsActive;
            IsUniversalFault = previousFault.IsUniversalFault;
            FaultKey = previousFault.FaultKey;
            FailureTypeId = previousFault.FailureTypeId;
            ActionId = previousFault.ActionId;
            ShortId = previousFault.ShortId;
            LongId = previousFault.LongId;
            IsTranslationComplete = previousFault.IsTranslationComplete;
            // A stored FaultId of zero means it was never set, so the live fault's ID is used
            // instead.
            FaultId = previousFault.FaultId != 0 ? previousFault.FaultId : fault.FaultId;
            EnginePosition = previousFault.EnginePosition;
            EngineRuntime = previousFault.EngineRuntime;
            SoftwareVersion = previousFault.SoftwareVersion;
            FaultTypeId = previousFault.FaultTypeId;
            FaultTypeText = previousFault.FaultTypeText;
            FailureTypeText = previousFault.FailureTypeText;
            ActionText = previousFault.ActionText;
            ShortText = previousFault.ShortText;
            LongText = previousFault.LongText;
        }

        /// <summary>
        /// Constructor that takes a raw Fault and the CD2 response
        /// </summary>
        /// <param name="fault"></param>
        /// <param name="decodeResponse"></param>
        public Fault(IFault fault, DecodeFaultResponse decodeResponse, bool translationComplete = true)
        {
            // Set by any missing field below; a single gap forces IsTranslationComplete to false
            // even if the caller passed true.
            bool isIncomplete = false;

            Base = (BaseFault)fault;
            IsUniversalFault = fault.FaultType == FaultType.Universal;
            FaultKey = DependencyService.Get<IFaultService>().GetFaultKey(fault);

            // Universal faults keep their own IDs; the decode response only fills them for legacy
            // faults.
            if (IsUniversalFault)
            {
                FailureTypeId = ((UniversalFault)fault).FailureTypeId;
                ActionId = ((UniversalFault)fault).ActionId;
                ShortId = ((UniversalFault)fault).ShortId;
                LongId = ((UniversalFault)fault).LongId;
            }
            else
            {
                FailureTypeId = decodeResponse.FailureTypeId;
                ActionId = decodeResponse.ActionId;
                ShortId = decodeResponse.ShortDescriptionId;
                LongId = decodeResponse.LongDescriptionId;     
            }

            IsTranslationComplete = translationComplete;

            // Universal faults can arrive with FaultId zero, so the decoded fault type ID stands
            // in.
            FaultId = fault.FaultId != 0 ? fault.FaultId : decodeResponse.FaultTypeId;
            EnginePosition = FaultHelper.GetFaultEngineIdByPosition(fault.Position);
            TimeStamp = DateTime.SpecifyKind(fault.TimeStamp, DateTimeKind.Utc);
            IsActive = fault.IsActive;
			SoftwareVersion = FaultHelper.GetSoftwareVersionForFault(fault);

			// Covers a universal fault whose record held no failure type: the decoded value fills
			// the gap.
			if(FailureTypeId == 0)
			{
				FailureTypeId = decodeResponse.FailureTypeId;
			}

            UniversalizedFaultId = decodeResponse.FaultTypeId;
            if (!String.IsNullOrEmpty(decodeResponse.ActionDescription))
            {
                ActionText = decodeResponse.ActionDescription;
            }
            else
            {
                isIncomplete = true;
                // A missing action still shows a readable message, but the fault is flagged for
                // another translation attempt.
                ActionText = AppResources.FaultCheckWithTechnicianForMoreInfo;
            }

            if (!String.IsNullOrEmpty(decodeResponse.FailureTypeDescription))
            {
                FailureTypeText = decodeResponse.FailureTypeDescription;
            }
            else
            {
                isIncomplete = true;
                FailureTypeText = "";
            }

            if (!String.IsNullOrEmpty(decodeResponse.FaultTypeDescription))
            {
                FaultTypeText = decodeResponse.FaultTypeDescription;
            }
            else
            {
                isIncomplete = true;
                FaultTypeText = "";
            }

            if (decodeResponse.FaultTypeId != 0)
            {
                FaultTypeId = decodeResponse.FaultTypeId;
            }
            else
            {
                isIncomplete = true;
                FaultTypeId = 0;
            }

            // Legacy faults fall back to the failure type text as the long description; universal
            // faults go straight to the generic message.
            if (!String.IsNullOrEmpty(decodeResponse.LongDescription))
            {
                LongText = decodeResponse.LongDescription;
            }
            else if (!String.IsNullOrEmpty(decodeResponse.FailureTypeDescription) && !IsUniversalFault)
            {
                LongText = decodeResponse.FailureTypeDescription;
            }
            else
            {
                isIncomplete = true;
                LongText = AppResources.FaultNoDetailedInfoAvailable;
            }

            // Same fallback order as the long text, using the fault type text for legacy faults
            // only.
            if (!String.IsNullOrEmpty(decodeResponse.ShortDescription))
            {
                ShortText = decodeResponse.ShortDescription;
            }
            else if (!String.IsNullOrEmpty(decodeResponse.FaultTypeDescription) && !IsUniversalFault)
            {
                ShortText = decodeResponse.FaultTypeDescription;
            }
            else
            {
                isIncomplete = true;
                ShortText = AppResources.Engine + " " + AppResources.Fault;
            }

            // Only downgrades; a caller passing false stays false even when every field was
            // filled.
            if (isIncomplete)
            {
                IsTranslationComplete = false;
            }
        }
    }
}
