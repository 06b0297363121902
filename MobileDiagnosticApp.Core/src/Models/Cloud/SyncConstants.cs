/*
 * Holds key strings for sync start, completion and error, and for last-sync and last-modified
 * dates. Each value spells its own field name, so renaming a field leaves its value unchanged
 * unless the string is edited too. Most areas have five keys: SYNC_START, SYNC_COMPLETE,
 * SYNC_ERROR, LAST_SYNC_DATE and LAST_MODIFIED_DATE. ALL has no LAST_MODIFIED_DATE, VESSEL has
 * only a completion key, and BOAT_PROFILE adds a silent completion key.
 */
namespace MobileDiagnosticApp.Core.Models.Cloud
{
    public static class SyncConstants
    {
        /// <summary>
        /// These keys cover a sync of every area. There is no last-modified key for all areas
        /// together.
        /// </summary>
        public static string ALL_SYNC_START = "ALL_SYNC_START";
        public static string ALL_SYNC_COMPLETE = "ALL_SYNC_COMPLETE";
        public static string ALL_SYNC_ERROR = "ALL_SYNC_ERROR";
        public static string ALL_LAST_SYNC_DATE = "ALL_LAST_SYNC_DATE";

        /// <summary>
        /// The vessel area has only this completion key, with no start, error or date keys.
        /// </summary>
        public static string VESSEL_SYNC_COMPLETE = "VESSEL_SYNC_COMPLETE";

        /// <summary>
        /// These blocked-fault keys are separate from the IGNORED_FAULTS, OBSERVED_FAULTS and plain
        /// FAULTS sets further down.
        /// </summary>
        public static string BLOCKED_FAULTS_SYNC_START = "BLOCKED_FAULTS_SYNC_START";
        public static string BLOCKED_FAULTS_SYNC_COMPLETE = "BLOCKED_FAULTS_SYNC_COMPLETE";
        public static string BLOCKED_FAULTS_SYNC_ERROR = "BLOCKED_FAULTS_SYNC_ERROR";
        public static string BLOCKED_FAULTS_LAST_SYNC_DATE = "BLOCKED_FAULTS_LAST_SYNC_DATE";
        public static string BLOCKED_FAULTS_LAST_MODIFIED_DATE = "BLOCKED_FAULTS_LAST_MODIFIED_DATE";

        /// <summary>
        /// The boat profile set has the full five keys, plus the extra completion key below.
        /// </summary>
        public static string BOAT_PROFILE_SYNC_START = "BOAT_PROFILE_SYNC_START";
        public static string BOAT_PROFILE_SYNC_COMPLETE = "BOAT_PROFILE_SYNC_COMPLETE";
        /// <summary>
        /// This second completion key differs from BOAT_PROFILE_SYNC_COMPLETE, so a listener keyed
        /// on one string does not match the other.
        /// </summary>
        public static string BOAT_PROFILE_SYNC_COMPLETE_SILENT = "BOAT_PROFILE_SYNC_COMPLETE_SILENT";
        public static string BOAT_PROFILE_SYNC_ERROR = "BOAT_PROFILE_SYNC_ERROR";
        public static string BOAT_PROFILE_LAST_SYNC_DATE = "BOAT_PROFILE_LAST_SYNC_DATE";
        public static string BOAT_PROFILE_LAST_MODIFIED_DATE = "BOAT_PROFILE_LAST_MODIFIED_DATE";

        /// <summary>
        /// The DAY_CHECKLISTS set below is separate, and its strings start with "DAY_", so none of
        /// them matches any string here.
        /// </summary>
        public static string CHECKLISTS_SYNC_START = "CHECKLISTS_SYNC_START";
        public static string CHECKLISTS_SYNC_COMPLETE = "CHECKLISTS_SYNC_COMPLETE";
        public static string CHECKLISTS_SYNC_ERROR = "CHECKLISTS_SYNC_ERROR";
        public static string CHECKLISTS_LAST_SYNC_DATE = "CHECKLISTS_LAST_SYNC_DATE";
        public static string CHECKLISTS_LAST_MODIFIED_DATE = "CHECKLISTS_LAST_MODIFIED_DATE";
        
        /// <summary>
        /// Full five-key set for configuration.
        /// </summary>
        public static string CONFIGURATION_SYNC_START = "CONFIGURATION_SYNC_START";
        public static string CONFIGURATION_SYNC_COMPLETE = "CONFIGURATION_SYNC_COMPLETE";
        public static string CONFIGURATION_SYNC_ERROR = "CONFIGURATION_SYNC_ERROR";
        public static string CONFIGURATION_LAST_SYNC_DATE = "CONFIGURATION_LAST_SYNC_DATE";
        public static string CONFIGURATION_LAST_MODIFIED_DATE = "CONFIGURATION_LAST_MODIFIED_DATE";
        
        /// <summary>
        /// Full five-key set for day checklists.
        /// </summary>
        public static string DAY_CHECKLISTS_SYNC_START = "DAY_CHECKLISTS_SYNC_START";
        public static string DAY_CHECKLISTS_SYNC_COMPLETE = "DAY_CHECKLISTS_SYNC_COMPLETE";
        public static string DAY_CHECKLISTS_SYNC_ERROR = "DAY_CHECKLISTS_SYNC_ERROR";
        public static string DAY_CHECKLISTS_LAST_SYNC_DATE = "DAY_CHECKLISTS_LAST_SYNC_DATE";
        public static string DAY_CHECKLISTS_LAST_MODIFIED_DATE = "DAY_CHECKLISTS_LAST_MODIFIED_DATE";
        
        /// <summary>
        /// Full five-key set for engines.
        /// </summary>
        public static string ENGINES_SYNC_START = "ENGINES_SYNC_START";
        public static string ENGINES_SYNC_COMPLETE = "ENGINES_SYNC_COMPLETE";
        public static string ENGINES_SYNC_ERROR = "ENGINES_SYNC_ERROR";
        public static string ENGINES_LAST_SYNC_DATE = "ENGINES_LAST_SYNC_DATE";
        public static string ENGINES_LAST_MODIFIED_DATE = "ENGINES_LAST_MODIFIED_DATE";
        
        /// <summary>
        /// Full five-key set for ignored faults.
        /// </summary>
        public static string IGNORED_FAULTS_SYNC_START = "IGNORED_FAULTS_SYNC_START";
        public static string IGNORED_FAULTS_SYNC_COMPLETE = "IGNORED_FAULTS_SYNC_COMPLETE";
        public static string IGNORED_FAULTS_SYNC_ERROR = "IGNORED_FAULTS_SYNC_ERROR";
        public static string IGNORED_FAULTS_LAST_SYNC_DATE = "IGNORED_FAULTS_LAST_SYNC_DATE";
        public static string IGNORED_FAULTS_LAST_MODIFIED_DATE = "IGNORED_FAULTS_LAST_MODIFIED_DATE";
      
        /// <summary>
        /// Full five-key set for maintenance.
        /// </summary>
        public static string MAINTENANCE_SYNC_START = "MAINTENANCE_SYNC_START";
        public static string MAINTENANCE_SYNC_COMPLETE = "MAINTENANCE_SYNC_COMPLETE";
        public static string MAINTENANCE_SYNC_ERROR = "MAINTENANCE_SYNC_ERROR";
        public static string MAINTENANCE_LAST_SYNC_DATE = "MAINTENANCE_LAST_SYNC_DATE";
        public static string MAINTENANCE_LAST_MODIFIED_DATE = "MAINTENANCE_LAST_MODIFIED_DATE";
        
        /// <summary>
        /// Full five-key set for moments.
        /// </summary>
        public static string MOMENTS_SYNC_START = "MOMENTS_SYNC_START";
        public static string MOMENTS_SYNC_COMPLETE = "MOMENTS_SYNC_COMPLETE";
        public static string MOMENTS_SYNC_ERROR = "MOMENTS_SYNC_ERROR";
        public static string MOMENTS_LAST_SYNC_DATE = "MOMENTS_LAST_SYNC_DATE";
        public static string MOMENTS_LAST_MODIFIED_DATE = "MOMENTS_LAST_MODIFIED_DATE";
        
        /// <summary>
        /// "FAULTS_SYNC_START" never equals "BLOCKED_FAULTS_SYNC_START" or the other prefixed fault
        /// keys, even though each of those ends with it, because matching compares whole strings.
        /// </summary>
        public static string FAULTS_SYNC_START = "FAULTS_SYNC_START";
        public static string FAULTS_SYNC_COMPLETE = "FAULTS_SYNC_COMPLETE";
        public static string FAULTS_SYNC_ERROR = "FAULTS_SYNC_ERROR";
        public static string FAULTS_LAST_SYNC_DATE = "FAULTS_LAST_SYNC_DATE";
        public static string FAULTS_LAST_MODIFIED_DATE = "FAULTS_LAST_MODIFIED_DATE";

        /// <summary>
        /// Full five-key set for observed faults.
        /// </summary>
        public static string OBSERVED_FAULTS_SYNC_START = "OBSERVED_FAULTS_SYNC_START";
        public static string OBSERVED_FAULTS_SYNC_COMPLETE = "OBSERVED_FAULTS_SYNC_COMPLETE";
        public static string OBSERVED_FAULTS_SYNC_ERROR = "OBSERVED_FAULTS_SYNC_ERROR";
        public static string OBSERVED_FAULTS_LAST_SYNC_DATE = "OBSERVED_FAULTS_LAST_SYNC_DATE";
        public static string OBSERVED_FAULTS_LAST_MODIFIED_DATE = "OBSERVED_FAULTS_LAST_MODIFIED_DATE";

        /// <summary>
        /// Full five-key set for performance runs.
        /// </summary>
        public static string PERFORMANCE_RUNS_SYNC_START = "PERFORMANCE_RUNS_SYNC_START";
        public static string PERFORMANCE_RUNS_SYNC_COMPLETE = "PERFORMANCE_RUNS_SYNC_COMPLETE";
        public static string PERFORMANCE_RUNS_SYNC_ERROR = "PERFORMANCE_RUNS_SYNC_ERROR";
        public static string PERFORMANCE_RUNS_LAST_SYNC_DATE = "PERFORMANCE_RUNS_LAST_SYNC_DATE";
        public static string PERFORMANCE_RUNS_LAST_MODIFIED_DATE = "PERFORMANCE_RUNS_LAST_MODIFIED_DATE";

        /// <summary>
        /// Full five-key set for preferred dealers.
        /// </summary>
        public static string PREFERRED_DEALERS_SYNC_START = "PREFERRED_DEALERS_SYNC_START";
        public static string PREFERRED_DEALERS_SYNC_COMPLETE = "PREFERRED_DEALERS_SYNC_COMPLETE";
        public static string PREFERRED_DEALERS_SYNC_ERROR = "PREFERRED_DEALERS_SYNC_ERROR";
        public static string PREFERRED_DEALERS_LAST_SYNC_DATE = "PREFERRED_DEALERS_LAST_SYNC_DATE";
        public static string PREFERRED_DEALERS_LAST_MODIFIED_DATE = "PREFERRED_DEALERS_LAST_MODIFIED_DATE";

        /// <summary>
        /// Full five-key set for the user profile.
        /// </summary>
        public static string USER_PROFILE_SYNC_START = "USER_PROFILE_SYNC_START";
        public static string USER_PROFILE_SYNC_COMPLETE = "USER_PROFILE_SYNC_COMPLETE";
        public static string USER_PROFILE_SYNC_ERROR = "USER_PROFILE_SYNC_ERROR";
        public static string USER_PROFILE_LAST_SYNC_DATE = "USER_PROFILE_LAST_SYNC_DATE";
        public static string USER_PROFILE_LAST_MODIFIED_DATE = "USER_PROFILE_LAST_MODIFIED_DATE";
        
        /// <summary>
        /// These three keys sit outside the per-area pattern: refreshing calendar items, refreshing
        /// menu items and resetting the sync timer.
        /// </summary>
        public static string REFRESH_CALENDAR_ITEMS = "REFRESH_CALENDAR_ITEMS";
        public static string REFRESH_MENU_ITEMS = "REFRESH_MENU_ITEMS";
        public static string RESET_SYNC_TIMER = "RESET_SYNC_TIMER";
    }
}
