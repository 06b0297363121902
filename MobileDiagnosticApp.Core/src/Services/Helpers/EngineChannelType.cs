/*
 * Channel codes in hex. Every OptionalSensors value also appears here; for example, 0xB5 is 181
 * for OilPressure in both. Misc (0), Fuel (0x1770 = 6000) and ActiveEngines (0x2710 = 10000) exist
 * only here.
 */
namespace MobileDiagnosticApp.Core.Services.Helpers
{
    public enum EngineChannelType
    {
        Misc = 0x00,
        RPM = 0x01,
        ActualGear = 0x02,
        ManifoldPressure = 0x03,
        FuelFlowTotal = 0x0A,
        FuelPressure = 0x0B,
        ManifoldVacuum = 0x0C,
        PitotSpeed = 0x14,
        PaddleSpeed = 0x15,
        TrimPosition = 0x1E,
        SteeringPosition = 0x32,
        /// <summary>
        /// 0x393 is 915, the value of OptionalSensors.ThrottlePosition, though it sits between 0x32
        /// and 0x34 in the list.
        /// </summary>
        ThrottlePosition = 0x393,
        PercentLoad = 0x34,
        Guardian = 0x57,
        HornOn = 0x59,
        MIL = 0x6A,
        EngineState = 0x82,
        PowerSetPoint = 0x8C,
        GearPressure = 0x8d,
        GearTemperature = 0x8E,
        ManifoldTemp = 0x8F,
        EngineRunTime = 0x96,
        BreakInTimeReq = 0xA0,
        AccumBreakInTime = 0xA1,
        FuelLevel1 = 0xAA,
        FuelLevel2 = 0xAB,
        OilLevel = 0xB4,
        OilPressure = 0xB5,
        OilTemperature = 0xB6,
        StarboardCoolantTemp = 0xD2,
        PortCoolantTemp = 0xD3,
        BlockPressure = 0xD4,
        StbdEMCT = 0xDC,
        PortEMCT = 0xDD,
        BaroPress = 0xE6,
        SeaWaterTemp = 0xE7,
        /// <summary>
        /// 0xE8 (232) shares its value with OptionalSensors.Battery.
        /// </summary>
        Voltage = 0xE8,
        RevLimit = 0xF3,
        Depth = 0xFA,
        SeawaterTemperature = 0xFB,
        EngineRunTimePerm = 0x012C,
        Fuel = 0x1770,
        FuelRemaining = 0x1F40,
        ActiveEngines = 0x00002710,
    }
}
