/*
 * Wraps a fault record for display by copying its fields once in one of two constructors and
 * deriving display strings from them. Live faults arrive as Fault, and logged or stored ones
 * arrive as IStoredFault. Only the stored path sets the log flag, fault count, engine runtime and
 * the composite display key. Ignore and block state are not copied; they are asked of the fault
 * service by FaultKey and EngineId on each read, so ImageSource and FaultColor follow the
 * service's current answer. Text is formatted with the culture fetched when the instance is built.
 */
using System;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.Faults;
using MobileDiagnosticApp.Globalization;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.ViewModels;
using Xamarin.Forms;
using GenericDataAccess.Faults;
using MobileDiagnosticApp.Core.Models;
using Microsoft.AppCenter.Analytics;
using System.Globalization;

namespace MobileDiagnosticApp.Models
{
    public class DisplayFault : BasePageViewModel
    {
        /// <summary>
        /// The culture is read once per instance, so timestamps keep the formatting of the culture
        /// that was active at construction.
        /// </summary>
        private readonly CultureInfo ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
        /// <summary>
        /// This stays false for faults built from Fault, because only the stored-fault constructor
        /// sets it; when true, ConvertedTimestamp shows engine runtime instead of the timestamp.
        /// </summary>
        private bool _cameFromLog;

        public DisplayFault(Fault fault)
        {
            var authenticated = DependencyService.Get<ICloudService>().IsUserAuthenticated;
            // Action text supplied by the fault wins; otherwise the fallback message depends on
            // whether a user is signed in to the cloud service.
            if (!string.IsNullOrEmpty(fault.ActionText))
            {
                Action = fault.ActionText;

            }
            else if (authenticated)
            {
                Action = AppResources.FaultCheckWithTechnicianForMoreInfo;
            }
            else
            {
                Action = AppResources.FaultLogInToAccessDetailedInfo;
            }

            EngineId = fault.EnginePosition;
            FaultId = fault.FaultId;
            FaultKey = fault.FaultKey;
            ShortDescription = fault.ShortText;
            IsProcessed = fault.IsTranslationComplete;
            TimeStamp = fault.TimeStamp;
            LongDescription = fault.LongText;
            IsUniversalFault = fault.IsUniversalFault;
            SoftwareVersion = fault.SoftwareVersion;
            FaultType = fault.FaultTypeText;
            FailureType = fault.FailureTypeText;
            // Unlike the stored-fault path, this constructor shows the raw fault key whatever the
            // translation or universal state.
            DisplayFaultKey = fault.FaultKey;
            Title = AppResources.FaultDetail;
        }
        public DisplayFault(IStoredFault fault)
        {
            _cameFromLog = fault.RetrievedFromLog;

            var authenticated = DependencyService.Get<ICloudService>().IsUserAuthenticated;
            if (!string.IsNullOrEmpty(fault.ActionText))
            {
                Action = fault.ActionText;

            }
            else if (authenticated)
            {
                Action = AppResources.FaultCheckWithTechnicianForMoreInfo;
            }
            else
            {
                Action = AppResources.FaultLogInToAccessDetailedInfo;
            }

            FaultCount = fault.FaultCount; // set for instances where multiple faults of same type
            EngineId = fault.EnginePosition;
            FaultId = fault.FaultId;
            FaultKey = fault.FaultKey;
            ShortDescription = fault.ShortText;
            IsProcessed = fault.IsTranslationComplete;
            TimeStamp = fault.TimeStamp;
            LongDescription = fault.LongText;
            IsUniversalFault = fault.IsUniversalFault;
            SoftwareVersion = fault.SoftwareVersion;
            FaultType = fault.FaultTypeText;
            FailureType = fault.FailureTypeText;
            EngineRuntime = fault.EngineRuntime;
            // Universal or untranslated faults keep their raw key, while translated ones show the
            // type and failure ids joined by a dash; for example, FaultTypeId 12 and FailureTypeId
            // 3 give "12-3".
            DisplayFaultKey = IsUniversalFault || !IsProcessed ? fault.FaultKey : (fault.FaultTypeId.ToString() + "-" + fault.FailureTypeId.ToString());
            Title = AppResources.FaultDetail;
        }
        public int FaultId { get; set; }

        public int EngineId { get; set; }

        public int FaultCount { get; set; }

        public string FaultType { get; set; }

        public string FailureType { get; set; }

        public string EngineDisplayName => BaseViewModel.GetEngineNameById(EngineId);


        public string Action { get; set; }

        public string ActionTrimmed
        {
            get
            {
                var value = Action;
                // Longer text is cut to its first 85 characters plus an ellipsis, so the result is
                // at most 88 characters; null, empty or shorter text passes through unchanged.
                if (!string.IsNullOrEmpty(Action) && Action.Length > 85)
                {
                    value = Action.Substring(0, 85) + "...";
                }
                return value;
            }
        }

        public string ShortDescription { get; set; }
        public bool IsProcessed { get; set; }
        public string ImageSource => IsIgnored ? "FaultSilencedIcon.png" : "fault_icon.png";

        /// <summary>
        /// This is queried from the fault service on every read rather than cached, so it reflects
        /// ignore changes made after construction.
        /// </summary>
        public bool IsIgnored =>
            DependencyService.Get<IFaultService>().CheckFaultIgnored(FaultKey, EngineId);

        public bool IsBlocked =>
                DependencyService.Get<IFaultService>().CheckFaultBlocked(FaultKey, EngineId);

        public string FaultKey { get; set; }

        public string DisplayFaultKey { get; set; }

        public Color FaultColor => IsIgnored ? Color.Gray : Color.FromRgb(255, 165, 0);

        public bool IsUniversalFault { get; set; }

        public DateTimeOffset TimeStamp { get; set; }

        /// <summary>
        /// Logged faults show engine runtime as a culture-formatted number; other faults show the
        /// timestamp's date and time in the general "G" pattern.
        /// </summary>
        public string ConvertedTimestamp => !_cameFromLog ? TimeStamp.DateTime.ToString("G", ci) : EngineRuntime.ToString(ci);

        public double EngineRuntime { get; set; }

        public string SoftwareVersion { get; set; }

        public string SoftwareVersionDisplay => AppResources.SoftwareVersion + " : " + SoftwareVersion;
        public string LongDescription { get; set; }
    }
}
