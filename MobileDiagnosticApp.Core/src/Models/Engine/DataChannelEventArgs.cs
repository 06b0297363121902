/*
 * Event payload that names a data channel and carries nothing else.
 */
using System;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class DataChannelEventArgs : EventArgs
    {
        public string ChannelName { get; set; }

        public DataChannelEventArgs() { }
    }
}
