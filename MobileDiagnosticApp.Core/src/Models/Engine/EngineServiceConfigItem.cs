/*
 * Pairs a universal identifier with a name for one configured item.
 */
namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class EngineServiceConfigItem
    {
        public uint UniversalId { get; set; }

        public string Name { get; set; }
    }
} 
