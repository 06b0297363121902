/*
 * Pairs a BLE characteristic with a SmartCraft data item. Both stay null until a caller assigns
 * them.
 */
using MobileDiagnosticApp.Core.Models.BLE;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class ChannelDataItemPair
    {
        public BLECharacteristicInfo Channel { get; set; }
        public SmartCraftDataItem SCDataItem { get; set; }

        public ChannelDataItemPair() { }
    }
}
