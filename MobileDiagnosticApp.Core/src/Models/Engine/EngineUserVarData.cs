/*
 * Holds per-module values as plain properties: active engines as text, fuel onboard as an integer,
 * and software, calibration and serial identifiers for exactly four engine slots, plus a module
 * identifier. Every identifier is a string, and nothing here checks or parses them.
 */
namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class EngineUserVarData
    {
        public string ActiveEngines { get; set; }

        public int FuelOnboard { get; set; }

        public string Engine1SoftwareId { get; set; }

        public string Engine2SoftwareId { get; set; }

        public string Engine3SoftwareId { get; set; }

        public string Engine4SoftwareId { get; set; }

        public string Engine1CalibrationId { get; set; }

        public string Engine2CalibrationId { get; set; }

        public string Engine3CalibrationId { get; set; }

        public string Engine4CalibrationId { get; set; }
        
        public string Engine1SerialNumber { get; set; }

        public string Engine2SerialNumber { get; set; }

        public string Engine3SerialNumber { get; set; }

        public string Engine4SerialNumber { get; set; }

        public string ModuleID { get; set; }
    }
}
