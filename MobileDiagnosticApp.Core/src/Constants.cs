namespace MobileDiagnosticApp.Core
{
    public static class Constants
    {
        /// <summary>
        /// Sensors one live data page shows at most.
        /// </summary>
        public const int MAX_ENGINE_SENSOR_COUNT_FOR_LIVE_DATA = 7;
    }
}
