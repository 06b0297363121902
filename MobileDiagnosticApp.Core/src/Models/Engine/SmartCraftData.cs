/*
 * Wraps a list of SmartCraft data items that starts null.
 */
using System.Collections.Generic;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class SmartCraftData
    {
        public List<SmartCraftDataItem> DataItems { get; set; }
    }
}
