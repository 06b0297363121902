/*
 * Carries a batch of engine readings together with the active-engine flags and the channel type
 * they arrived on.
 */
using System.Collections.Generic;
using MobileDiagnosticApp.Core.Services.Helpers;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class EngineDataEventArgs
    {
        public List<EngineData> Data { get; set; }
        public ActiveEngines ActiveEngines { get; set; }
        public EngineChannelType Channel { get; set; } //SC2 or SC3
    }
}
