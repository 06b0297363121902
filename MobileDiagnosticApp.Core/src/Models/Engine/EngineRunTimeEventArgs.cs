/*
 * Event payload that pairs an engine identifier with its engine hours.
 */
namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class EngineRunTimeEventArgs
    {
        public int EngineID { get; set; }
        public double EngineHours { get; set; }
    }
}
