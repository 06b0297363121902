/*
 * Wraps a list of engine data items, which the constructor creates empty instead of leaving null.
 */
using System.Collections.Generic;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class SmartcraftProfile
    {
        public SmartcraftProfile()
        {
            Vardecs = new List<EngineDataItem>();
        }

        public List<EngineDataItem> Vardecs { get; set; }
    }
}
