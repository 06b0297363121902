/*
 * Turns an OptionalSensors value into a fixed English label through one static switch, with no
 * state kept between calls. Each label is a string literal, so it comes out the same whatever
 * language the app is running in. Several labels do not follow their member names, so searching
 * for a label's text will not always find the matching member.
 */
using System;


namespace MobileDiagnosticApp.Core.Models.Enums
{
    public static class OptionalSensor
    {
        /// <summary>
        /// Returns display names for logging and UI; an unlisted value throws, so every new enum
        /// member needs a case.
        /// </summary>
        public static string GetOptionalSensorName(OptionalSensors sensor)
        {
            // Every case returns straight away, so no case falls through and their order has no
            // effect on the result.
            switch (sensor)
            {
                case OptionalSensors.RPM:
                    return "RPM";
                case OptionalSensors.Battery:
                    return "Battery";
                case OptionalSensors.ManifoldPressure:
                    return "Manifold Pressure";
                case OptionalSensors.OilPressure:
                    return "Oil Pressure";
                case OptionalSensors.ThrottlePosition:
                    return "Throttle Position";
                case OptionalSensors.FuelPressure:
                    return "Fuel Pressure";
                case OptionalSensors.Guardian:
                    return "Guardian";
                case OptionalSensors.PowerSetPoint:
                    return "Power Set Point";
                case OptionalSensors.ManifoldTemp:
                    return "Manifold Temp";
                case OptionalSensors.OilTemp:
                    return "Oil Temp";
                // This label does not follow the member name, so a search for "Current Fuel Flow"
                // will not lead to FuelFlowTotal.
                case OptionalSensors.FuelFlowTotal:
                    return "Current Fuel Flow";
                case OptionalSensors.BlockPressure:
                    return "Block Pressure";
                // SeawaterTemperature and SeaWaterTemp below are separate members with separate
                // labels; EngineData also keeps them as two distinct properties.
                case OptionalSensors.SeawaterTemperature:
                    return "Seawater Temperature";
                case OptionalSensors.EngineRunTime:
                    return "Engine Runtime";
                case OptionalSensors.EngineRunTimePerm:
                    return "Engine Runtime Perm";
                case OptionalSensors.ActualGear:
                    return "Actual Gear";
                case OptionalSensors.ManifoldVacuum:
                    return "Manifold Vacuum";
                case OptionalSensors.PitotSpeed:
                    return "Pitot Speed";
                case OptionalSensors.PaddleSpeed:
                    return "Paddle Speed";
                case OptionalSensors.TrimPosition:
                    return "Trim Position";
                case OptionalSensors.SteeringPosition:
                    return "Steering Position";
                case OptionalSensors.PercentLoad:
                    return "Percent Load";
                case OptionalSensors.HornOn:
                    return "Horn On";
                case OptionalSensors.MIL:
                    return "MIL";
                case OptionalSensors.EngineState:
                    return "Engine State";
                case OptionalSensors.GearPressure:
                    return "Gear Pressure";
                case OptionalSensors.GearTemperature:
                    return "Gear Temperature";
                case OptionalSensors.BreakInTimeReq:
                    return "Break In Time Req";
                case OptionalSensors.AccumBreakInTime:
                    return "Accum Break In Time";
                case OptionalSensors.FuelLevel1:
                    return "Fuel Level 1";
                case OptionalSensors.FuelLevel2:
                    return "Fuel Level 2";
                case OptionalSensors.OilLevel:
                    return "Oil Level";
                // The enum member spells out Stbd while the EngineData property is named
                // StarboardCoolantTemp, so the two names cannot be matched by text alone.
                case OptionalSensors.StbdCoolantTemperature:
                    return "Stbd Coolant Temperature";
                case OptionalSensors.PortCoolantTemperature:
                    return "Port Coolant Temperature";
                case OptionalSensors.StbdEMCT:
                    return "Stbd EMCT";
                case OptionalSensors.PortEMCT:
                    return "Port EMCT";
                case OptionalSensors.BaroPress:
                    return "Baro Press";
                // This label is close to "Seawater Temperature" above, so a list showing both will
                // show two very similar names.
                case OptionalSensors.SeaWaterTemp:
                    return "Sea Water Temp";
                case OptionalSensors.RevLimit:
                    return "Rev Limit";
                case OptionalSensors.Depth:
                    return "Depth";
                case OptionalSensors.FuelRemaining:
                    return "Fuel Remaining";
                // An integer cast to OptionalSensors that matches no defined member also lands
                // here, not only a newly added member.
                default:
                    // Passing the value as the second argument puts the bad sensor into the
                    // exception, and the null message leaves the default wording in place.
                    throw new ArgumentOutOfRangeException("sensor", sensor, null);
            }
        }
    }
}
