/*
 * Groups a service's name and UUID with its characteristics and channel configurations. The
 * constructor creates empty Characteristics and Channels lists, but UserVars stays null until it
 * is assigned.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    using MobileDiagnosticApp.Core.Models.Engine;
    using System.Collections.Generic;

    public class BLEServiceInfo
    {
        public string Name { get; set; }
        public string UUID { get; set; }

        public List<BLECharacteristicInfo> Characteristics { get; set; }
        public List<ChannelConfigInfo> Channels { get; set; }
        public List<ChannelConfigInfo> UserVars { get; set; }

        public BLEServiceInfo()
        {
            Characteristics = new List<BLECharacteristicInfo>();
            Channels = new List<ChannelConfigInfo>();
        }
    }
}
