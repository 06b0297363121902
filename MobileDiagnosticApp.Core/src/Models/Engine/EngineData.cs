/*
 * Holds the latest readings for one engine as settable properties, and most of them are stored
 * unchanged. EngineRunTime divides its input by 60. RPM rounds its input to the nearest ten and
 * then updates a running average and a peak. The average and peak accumulate for the life of the
 * object and nothing here resets them, so starting a new tally needs a fresh instance.
 */
using System;
using MobileDiagnosticApp.Core.Models.Enums;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    public class EngineData
    {
        #region Private Members

        /// <summary>
        /// Running count and sum of the positive RPM samples. Only SetAverageRPM updates them.
        /// </summary>
        private int _RPMSampleCount;
        private double _RPMTotal;
        private double _EngineRunTime;
        private double _RPM;

        #endregion

        public int EngineID { get; set; }
        public double Voltage { get; set; }
        public double FuelUsed { get; set; }
        public double FuelBurnedTripA { get; set; }
        public double FuelFlowTotal { get; set; } //Momentary GPH (Following pages use 'FuelBurned')
        public double StarboardCoolantTemp { get; set; }
        public double OilPressure { get; set; }

        public double OilTemperature { get; set; }

        public double BlockPressure { get; set; } //Intake Manifold 1 Pressure
        public double SeawaterTemperature { get; set; } //Engine Intercoolant Temp. Used for Seawater  Temp as well.
        public double EngineRunTime
        {
            get
            {
                return _EngineRunTime;
            }
            set
            {
                // The getter never returns the assigned value: assigning 7200 reads back 120.
                _EngineRunTime = value/60;
            }
        }
        public double RPM
        {
            get
            {
                return _RPM;
            }
            set
            {
                _RPM = value;
                // Rounds before the average and peak see the value. 2347 becomes 2350, and 2345
                // becomes 2340 because Math.Round rounds the midpoint 234.5 to even.
                _RPM = (int)(Math.Round(_RPM / 10.0) * 10);

                // Both helpers read the rounded value. Every assignment counts as one sample, so
                // writing the same reading repeatedly weights the average toward it.
                SetAverageRPM();
                SetPeakRPM();
            }
        }
        /// <summary>
        /// Public setters let outside writes bypass the tally, and a write to PeakRPM changes the
        /// threshold that SetPeakRPM compares against.
        /// </summary>
        public double AverageRPM { get; set; }
        public double PeakRPM { get; set; }


        public double FuelRemaining { get; set; } //Fuel Level 1

        // CT-130
        public double ActualGear { get; set; }
        public double ManifoldPressure { get; set; }
        public double ManifoldVacuum { get; set; }
        public double PitotSpeed { get; set; }
        public double PaddleSpeed { get; set; }
        public double TrimPosition { get; set; }
        public double SteeringPosition { get; set; }
        public double HornOn { get; set; }
        public double MIL { get; set; }
        public double EngineState { get; set; }
        public double GearPressure { get; set; }
        public double GearTemperature { get; set; }

        public double ManifoldTemp { get; set; }
        public double BreakInTimeReq { get; set; }
        public double AccumBreakInTime { get; set; }
        public double FuelLevel1 { get; set; }
        public double FuelLevel2 { get; set; }
        // ST4 and CT-200
        public double OilLevel { get; set; }
        // CT-200
        public double PortCoolantTemperature { get; set; }
        public double StbdEMCT { get; set; }
        public double PortEMCT { get; set; }
        public double BaroPress { get; set; }
        public double SeaWaterTemp { get; set; }
        public double Depth { get; set; }

        // User Vars
        public double RevLimit { get; set; }

        public double EngineRunTimePerm { get; set; }

        public double FuelPressure { get; set; }

        public double ThrottlePosition { get; set; }

        public double Guardian { get; set; }

        public double DemandPercent { get; set; }

        public double PercentLoad { get; set; }

        public double IntakeManifoldTemperature { get; set; }

        public double PowerLimitSetPointLatched { get; set; }


        private void SetAverageRPM()
        {
            // Zero and negative readings are skipped, so idle samples do not pull the average down
            // and the count is never zero at the division. Samples 1000, 0 and 2000 give an
            // average of 1500.
            if (RPM > 0)
            {
                _RPMTotal += RPM;
                _RPMSampleCount++;
                AverageRPM = (_RPMTotal / _RPMSampleCount);
            }
        }
        private void SetPeakRPM()
        {
            // PeakRPM starts at 0, so only a positive reading can become the peak.
            if (RPM > PeakRPM)
            {
                PeakRPM = RPM;
            }
        }
    }
}
