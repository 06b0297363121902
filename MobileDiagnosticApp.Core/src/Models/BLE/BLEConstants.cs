/*
 * Holds fixed event-name strings for BLE state, engine data changes, device discovery,
 * characteristic traffic and connection control. These strings match by value, and their texts
 * differ from the same-named fields of BLEDeviceConstants ("BLE State Changed" against
 * "BLEStateChanged"). So a key from one class never equals the matching key from the other. The
 * fields are public and static, and the constructor only makes an empty instance.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public class BLEConstants
    {
        public BLEConstants()
        {
        }

        /// <summary>
        /// This is the single key for BLE state changes in this class.
        /// </summary>
        public static string BLE_STATE_CHANGED = "BLE State Changed";

        /// <summary>
        /// This is the general engine data key. Its text, "Engine Data Changed", is not shared by
        /// any other field.
        /// </summary>
        public static string ENGINE_DATA_CHANGED = "Engine Data Changed";
        /// <summary>
        /// Each key for a single reading follows the pattern "Engine Data &lt;reading&gt; Changed",
        /// so a listener on one of these strings gets only that reading's key.
        /// </summary>
        public static string ENGINE_DATA_RPM_CHANGED = "Engine Data RPM Changed";
        public static string ENGINE_DATA_VOLTAGE_CHANGED = "Engine Data Voltage Changed";
        public static string ENGINE_DATA_TEMP_CHANGED = "Engine Data Temp Changed";
        public static string ENGINE_DATA_RUNTIME_CHANGED = "Engine Data Runtime Changed";
        public static string ENGINE_DATA_FUEL_CHANGED = "Engine Data Fuel Changed";
        public static string ENGINE_DATA_OFFLINE_FUEL_ADJUSTED = "Engine Data Fuel Changed";
        public static string ENGINE_DATA_ACTIVE_ENGINES_CHANGED = "Engine Data Active Engines Changed";
        public static string ENGINE_DATA_OIL_PRESS_CHANGED = "Engine Data Oil Pressure Changed";
        public static string ENGINE_DATA_OIL_TEMP_CHANGED = "Engine Data Oil Temperature Changed";
        public static string ENGINE_DATA_BLOCK_PRESS_CHANGED = "Engine Data Block Pressure Changed";
        /// <summary>
        /// This text ("Seawater Temperature") differs from ENGINE_DATA_SEAWATER_TEMP_CHANGED below
        /// ("Sea Water Temp"), so the two keys are not equal.
        /// </summary>
        public static string ENGINE_DATA_SEAWATER_TEMPERATURE_CHANGED = "Engine Data Seawater Temperature Changed";
        public static string ENGINE_DATA_ACTUAL_GEAR_CHANGED = "Engine Data Actual Gear Changed";
        public static string ENGINE_DATA_MANIFOLD_PRESSURE_CHANGED = "Engine Data Manifold Pressure Changed";
        public static string ENGINE_DATA_FUEL_FLOW_TOTAL_CHANGED = "Engine Data Fuel Flow Total Changed";
        public static string ENGINE_DATA_FUEL_PRESSURE_CHANGED = "Engine Data Fuel Pressure Changed";
        public static string ENGINE_DATA_MANIFOLD_VACUUM_CHANGED = "Engine Data Manifold Vacuum Changed";
        public static string ENGINE_DATA_PITOT_SPEED_CHANGED = "Engine Data Pitot Speed Changed";
        public static string ENGINE_DATA_PADDLE_SPEED_CHANGED = "Engine Data Paddle Speed Changed";
        public static string ENGINE_DATA_TRIM_POSITION_CHANGED = "Engine Data Trim Position Changed";
        public static string ENGINE_DATA_STEERING_POSITION_CHANGED = "Engine Data Steering Position Changed";
        public static string ENGINE_DATA_THROTTLE_POSITION_CHANGED = "Engine Data Throttle Position Changed";
        public static string ENGINE_DATA_PERCENT_LOAD_CHANGED = "Engine Data Percent Load Changed";
        public static string ENGINE_DATA_GUARDIAN_CHANGED = "Engine Data Guardian Changed";
        public static string ENGINE_DATA_HORN_ON_CHANGED = "Engine Data Horn On Changed";
        public static string ENGINE_DATA_MIL_CHANGED = "Engine Data MIL Changed";
        public static string ENGINE_DATA_ENGINE_STATE_CHANGED = "Engine Data Engine State Changed";
        public static string ENGINE_DATA_POWER_SET_POINT_CHANGED = "Engine Data Power Set Point Changed";
        public static string ENGINE_DATA_GEAR_PRESSURE_CHANGED = "Engine Data Gear Pressure Changed";
        public static string ENGINE_DATA_GEAR_TEMP_CHANGED = "Engine Data Gear Temp Changed";
        public static string ENGINE_DATA_MANIFOLD_TEMP_CHANGED = "Engine Data Manifold Temp Changed";
        /// <summary>
        /// The break-in time key and the accumulated break-in key below use different texts, so
        /// each is separate.
        /// </summary>
        public static string ENGINE_DATA_BREAK_IN_TIME_CHANGED = "Engine Data Break In Time Changed";
        public static string ENGINE_DATA_ACCUM_BREAK_IN_CHANGED = "Engine Data Accum Break In Time Changed";
        public static string ENGINE_DATA_FUEL_LEVEL_2_CHANGED = "Engine Data Fuel Level 2 Changed";
        public static string ENGINE_DATA_OIL_LEVEL_CHANGED = "Engine Data Oil Level Changed";
        /// <summary>
        /// The port and starboard readings each have their own key, so each side is reported on its
        /// own.
        /// </summary>
        public static string ENGINE_DATA_PORT_COOLANT_TEMP_CHANGED = "Engine Data Port Coolant Temp Changed";
        public static string ENGINE_DATA_STBD_EMCT_CHANGED = "Engine Data Stbd EMCT Changed";
        public static string ENGINE_DATA_PORT_EMCT_CHANGED = "Engine Data Port EMCT Changed";
        public static string ENGINE_DATA_BARO_PRESSURE_CHANGED = "Engine Data Baro Pressure Changed";
        /// <summary>
        /// This is the second seawater key. Its text differs from
        /// ENGINE_DATA_SEAWATER_TEMPERATURE_CHANGED above.
        /// </summary>
        public static string ENGINE_DATA_SEAWATER_TEMP_CHANGED = "Engine Data Sea Water Temp Changed";
        public static string ENGINE_DATA_REV_LIMIT_CHANGED = "Engine Data Rev Limit Changed";
        public static string ENGINE_DATA_DEPTH_CHANGED = "Engine Data Depth Changed";
        /// <summary>
        /// The permanent runtime key is separate from ENGINE_DATA_RUNTIME_CHANGED. The same holds
        /// for fuel remaining and ENGINE_DATA_FUEL_CHANGED.
        /// </summary>
        public static string ENGINE_DATA_ENGINE_RUNTIME_PERM_CHANGED = "Engine Data Engine Runtime Perm Changed";
        public static string ENGINE_DATA_FUEL_REMAINING_CHANGED = "Engine Data Fuel Remaining Changed";

        /// <summary>
        /// These are the device discovery keys. The RSSI variant has its own string, separate from
        /// plain discovery.
        /// </summary>
        public static string BLE_DEVICE_DISCOVERED = "BLE Device Discovered";
        public static string BLE_DEVICE_DISCOVERED_RSSI = "BLE Device Discovered RSSI";
        /// <summary>
        /// Characteristic changes, reads and writes, and descriptor writes each have a separate
        /// key.
        /// </summary>
        public static string BLE_CHARACTERISTIC_CHANGED = "BLE Characteristic Changed";
        public static string BLE_CHARACTERISTIC_READ = "BLE Characteristic Read";
        public static string BLE_CHARACTERISTIC_WRITE = "BLE Characteristic Write";
        public static string BLE_DESCRIPTOR_WRITE = "BLE Descriptor Write";

        /// <summary>
        /// The module disconnect text differs from FORCED_BLE_DISCONNECT, so the two keys stay
        /// separate.
        /// </summary>
        public static string MODULE_DISCONNECTED = "Module Disconnected";

        /// <summary>
        /// These keys control the connection: a forced disconnect, a reconnect trigger and a reset
        /// of data channels.
        /// </summary>
        public static string FORCED_BLE_DISCONNECT = "BLE Forced Disconnect";
        public static string TRIGGER_BLE_RECONNECT = "Trigger BLE Reconnect";
        public static string RESET_DATA_CHANNELS = "Reset Data Channels";
    }
}
