using System.Collections.Generic;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    /// <summary>
    /// Both lists stay null unless the caller assigns them.
    /// </summary>
    public class EngineServiceConfig
    {
        /// <summary>
        /// List of user channels to configure in the engine
        /// </summary>
        public List<ChannelConfigInfo> Channels { get; set; }

        /// <summary>
        /// List of user vars to include in ChannelData notification
        /// </summary>
        public List<EngineServiceConfigItem> UserVars { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public EngineServiceConfig()
        {
        }
    }
}
