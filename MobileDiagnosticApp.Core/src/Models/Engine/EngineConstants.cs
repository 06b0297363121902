/*
 * Defines string keys for engine service events and readings as static fields. They are not const,
 * so any code can reassign them. Each value must stay distinct because equal strings could not be
 * told apart.
 */
namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class EngineConstants
    {
        public EngineConstants()
        {
        }

        public static string ENGINE_SERVICE_SETUP_COMPLETE = "EngineServiceSetupComplete";
        public static string ENGINE_SERVICE_STATE_CHANGED = "EngineServiceStateChanged";

        public static string ENGINE_SERVICE_CHANNEL_CONFIGURED = "EngineServiceChannelConfigured";
        /// <summary>
        /// The value abbreviates "Config" to "Conf" unlike the field name, so match on the field
        /// and do not retype the string.
        /// </summary>
        public static string ENGINE_SERVICE_CHANNEL_CONFIG_ERROR = "EngineServiceChannelConfError";

        public static string ENGINE_MAINTENANCE_DUE = "EngineMaintenanceDue";
        public static string TOTAL_FUEL_BURNED = "TotalFuelBurned";

        public static string ENGINE_SERVICE_ACTIVE_ENGINE_COUNT = "EngineServiceActiveEngineCount";
        public static string ENGINE_SERVICE_BAD_DATA_READ = "EngineServiceBadDataRead";
        public static string ENGINES_CHANGED  = "EnginesChanged";
    }
}
