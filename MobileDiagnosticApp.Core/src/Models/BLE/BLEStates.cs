/*
 * Link steps, grouped by blank lines: scan, device found, connect, service discovery,
 * configuration, communicating, disconnect, bond and loss.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    /// <summary>
    /// BLE connection state for registered service
    /// </summary>
    public enum BLEStates
    {
        /// <summary>
        /// Values are implicit, counting from 0 here, so inserting a member renumbers every one
        /// after it.
        /// </summary>
        INACTIVE,
        SCANNING,
        TIMEOUT,

        DEVICE_FOUND,
        TARGET_DEVICE_FOUND,

        CONNECTING,
        CONNECTED,

        DISCOVERING_SERVICES,
        SERVICES_DISCOVERED,

        START_CONFIGURATION,
        CONFIGURING,

        COMMUNICATING,

        DISCONNECTING,
        DISCONNECTED,

        DISCONNECT,
        BONDED,

        CONNECTION_LOST,
        STOPPED_SCANNING,
    }
}
