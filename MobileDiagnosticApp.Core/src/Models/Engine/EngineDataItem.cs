/*
 * Describes one engine data item with a float gain and separate standard and metric conversion
 * values.
 */
namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class EngineDataItem
    {
        public string Name { get; set; }
        public int ID { get; set; }
        public float Gain { get; set; }
        public double StandardConversion { get; set; }
        public double MetricConversion { get; set; }

        public EngineDataItem()
        {
        }
    }
}
