namespace MobileDiagnosticApp.Core.Models
{
    /// <summary>
    /// Status of the connection to the device
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>
        /// The enum order follows connection progress, from no link, to a link without engine data,
        /// to a full connection.
        /// </summary>
        Disconnected,
        ConnectedNoEngine,
        ConnectedComplete
    }
}
