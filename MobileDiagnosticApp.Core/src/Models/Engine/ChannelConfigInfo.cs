/*
 * Describes one channel to configure and keeps its configuration both as a hex string and as raw
 * bytes. Nothing here keeps the two forms in step.
 */
using System;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class ChannelConfigInfo
    {
        public ushort UniversalId { get; set; }
        public string Name { get; set; }
        public byte Samples { get; set; }
        public UInt16 Rate { get; set; }
        public byte Min { get; set; }
        public byte Max { get; set; }
        public string ConfigHexString { get; set; }
        public byte[] ConfigBytes { get; set; }

        public ChannelConfigInfo() { }
    }
}
