/*
 * Defines reassignable static string keys for fault events, each equal to its field name.
 */
namespace MobileDiagnosticApp.Core.Models.Faults
{
    public class FaultConstants
    {
        public FaultConstants()
        {
        }

        public static string NEW_FAULT_ALERT = "NEW_FAULT_ALERT";
        public static string START_FAULT_SERVICE = "START_FAULT_SERVICE";
        public static string FAULT_BLOCKED = "FAULT_BLOCKED";
    }
}
