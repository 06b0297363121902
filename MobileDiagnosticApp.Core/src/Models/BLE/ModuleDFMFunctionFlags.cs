/*
 * Byte codes for DFM functions, numbered explicitly from 0x01 to 0x20 with no gaps and no zero, so
 * default(ModuleDFMFunctionFlags) matches no member.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    public enum ModuleDFMFunctionFlags : byte
    {
        /// <summary>
        /// Because the values are written out, reordering lines keeps each code. Member n in order
        /// has value n; for example, CLEAR_FAULT_HISTORY is fourth, at 0x04.
        /// </summary>
        PSEUDO_ANGLE_EVENT_CONTROL = 0x01,
        PSEUDO_TACHOMETER = 0x02,
        CLEAR_SYSTEM_STATUS = 0x03,
        CLEAR_FAULT_HISTORY = 0x04,
        CLEAR_RUNTIME_HISTORY = 0x05,
        INITIATE_OIL_PRIME = 0x06,
        PSEUDO_OIL_PUMP_CONTROL = 0x07,
        ALTER_OIL_INITIALIZATION_STATUS = 0x08,
        INDUCED_MISFIRE = 0x09,
        ALTER_BREAKIN_OILING_STRATEGY_STATUS = 0x0A,
        CLEAR_MANUFACTURER_HISTORY = 0x0B,
        MAIN_POWER_RELAY_TEST_LEGACY = 0x0C,
        FUEL_PUMP_RELAY_TEST_LEGACY = 0x0D,
        ALTER_DESIRED_ENGINE_LOCATION = 0x0E,
        READ_CURRENT_ENGINE_LOCATION = 0x0F,
        HORN_TEST_LEGACY = 0x10,
        PSEUDO_START_LEGACY = 0x11,
        PSEUDO_STOP_LEGACY = 0x12,
        OUTPUT_DEVICE_CTRL = 0x13,
        PSEUDO_FUNCTIONS_CTRL = 0x14,
        ALTER_TRIM_LIMIT_THRESHOLD = 0x15,
        ALTER_TRAILER_LIMIT_THRESHOLD = 0x16,
        CONFIGURE_EZ_LINK_GAUGES = 0x17,
        GET_TDC_OFFSET = 0x18,
        SET_TDC_OFFSET = 0x19,
        SET_TRIM_DELTA = 0x1A,
        AUTO_SYNC_DISABLE = 0x1B,
        ENCODER_TOOTH_ERROR_RESET_AND_LEARN = 0x1C,
        MAINTENANCE_INFORMATION_RESET = 0x1D,
        GET_PSEUDO_BOAT_SPEED_SHIFT_LOCKOUT = 0x1E,
        SET_PSEUDO_BOAT_SPEED_SHIFT_LOCKOUT = 0x1F,
        /// <summary>
        /// Every code fits in one byte, the type of the function parameter of
        /// IModuleService.ExecuteDFMCommand.
        /// </summary>
        WRITE_EEPROM_ITEM_VALUE = 0x20,
    }
}
