/*
 * Pairs an engine count with an ActiveEngines flag set, each assigned independently.
 */
namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class ActiveEngineData
    {
        public int NumberOfEngines { get; set; }
        public ActiveEngines ActiveEngines { get; set; }

        public ActiveEngineData() { }
    }
}
