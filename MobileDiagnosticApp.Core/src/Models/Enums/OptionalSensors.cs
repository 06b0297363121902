/*
 * Explicit sensor ids, none of them 0. Each value equals an EngineChannelType value, so a cast
 * keeps the number: OilPressure 181 is EngineChannelType.OilPressure 0xB5. A few names differ
 * between the two enums.
 */
namespace MobileDiagnosticApp.Core.Models.Enums
{
    public enum OptionalSensors
    {
        RPM = 1,

        ActualGear = 2,

        ManifoldPressure = 3,

        FuelFlowTotal = 10,

        FuelPressure = 11,

        ManifoldVacuum = 12,

        PitotSpeed = 20,

        PaddleSpeed = 21,

        TrimPosition = 30,

        SteeringPosition = 50,

        /// <summary>
        /// Listed between 50 and 52 but valued 915 (0x393); the explicit values make listing order
        /// irrelevant.
        /// </summary>
        ThrottlePosition = 915,

        PercentLoad = 52,

        Guardian = 87,

        HornOn = 89,

        MIL = 106,

        EngineState = 130,

        PowerSetPoint = 140,

        GearPressure = 141,

        GearTemperature = 142,

        ManifoldTemp = 143,

        EngineRunTime = 150,

        BreakInTimeReq = 160,

        AccumBreakInTime = 161,

        FuelLevel1 = 170,

        FuelLevel2 = 171,

        OilLevel = 180,

        OilPressure = 181,

        OilTemp = 182,

        StbdCoolantTemperature = 210,

        PortCoolantTemperature = 211,

        BlockPressure = 212,

        StbdEMCT = 220,

        PortEMCT = 221,

        BaroPress = 230,

        SeaWaterTemp = 231,

        /// <summary>
        /// 232 is EngineChannelType.Voltage (0xE8), not a member named Battery.
        /// </summary>
        Battery = 232,

        RevLimit = 243,

        Depth = 250,

        SeawaterTemperature = 251,

        EngineRunTimePerm = 300,

        FuelRemaining = 8000,
    }
}
