/*
 * Holds the live readings of one engine as display strings for binding, where "-" marks a reading
 * with no value. The constructor and Disconnect set the readings to "-", and other code feeds raw
 * values through the setters, most of which raise PropertyChanged only when the text changes.
 * Several getters turn stored numeric codes into labels, so a reader sees "FORWARD" where "2" was
 * stored. Turning IsActive from true to false calls Disconnect, which blanks the readings and asks
 * the fault service to clear this engine's active faults. EngineId decides both the Shell route
 * used by the faults tap command and the localized location label.
 */
using MobileDiagnosticApp.Core.AppCenter;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Services;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Models
{
    public class EngineDisplayData : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Engine number, meant to be 1 to 4, set by the constructor. It has no change
        /// notification, so ShellRoute and EngineLocation, which are computed from it on each read,
        /// do not refresh their bindings if it is reassigned.
        /// </summary>
        public int EngineId { get; set; }

        private bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            set
            {
                // Only a real change is applied. A change to false also runs Disconnect. Because
                // Disconnect sets IsActive to false again, that inner assignment finds the value
                // unchanged and returns, which stops the recursion. The field starts false and the
                // constructor never sets it, so creating an instance does not trigger Disconnect.
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged(nameof(IsActive));
                    if (!value)
                    {
                        Disconnect();
                    }
                }
            }
        }

        /// <summary>
        /// Property for showing the Fault Tiles
        /// </summary>
        private bool _hasActiveFault;
        /// <summary>
        /// In this class it is only ever assigned false, by the constructor and by Disconnect;
        /// setting it to true is left to callers.
        /// </summary>
        public bool HasActiveFault
        {
            get => _hasActiveFault;
            set
            {
                if (_hasActiveFault != value)
                {
                    _hasActiveFault = value;
                    OnPropertyChanged(nameof(HasActiveFault));
                }
            }
        }

        /// <summary>
        /// Not assigned anywhere in this class, so it starts at 0 and Disconnect leaves its value
        /// unchanged.
        /// </summary>
        private int _activeFaultCount;
        public int ActiveFaultCount
        {
            get => _activeFaultCount;
            set
            {
                if (_activeFaultCount != value)
                {
                    _activeFaultCount = value;
                    OnPropertyChanged(nameof(ActiveFaultCount));
                }
            }
        }

        /// <summary>
        /// Most reading setters follow this pattern. String == compares by value, so assigning the
        /// same text again, such as a repeated "1200", raises no PropertyChanged. The first
        /// assignment over the initial null always notifies.
        /// </summary>
        private string _rpm;
        public string RPM
        {
            get => _rpm;
            set
            {
                if (_rpm != value)
                {
                    _rpm = value;
                    OnPropertyChanged(nameof(RPM));
                }
            }
        }

        private string _actualGear;
        public string ActualGear
        {
            get
            {
                // The field holds the raw gear code, and the getter maps it on every read; for
                // example, a stored "1" reads as "REVERSE". Any code outside "0" to "5", and null,
                // falls through to "-".
                switch (_actualGear)
                {
                    case "-":
                        return "-";
                    case "0":
                        return "DIAG SHORT";
                    case "1":
                        return "REVERSE";
                    case "2":
                        return "FORWARD";
                    case "3":
                        return "DIAG OPEN";
                    case "4":
                        return "NEUTRAL";
                    case "5":
                        return "IN GEAR";
                    default:
                        return "-";
                }
            }
            // This setter has no equality check, so every assignment notifies even when the code
            // is unchanged.
            set
            {
                _actualGear = value;
                OnPropertyChanged(nameof(ActualGear));
            }
        }

        /// <summary>
        /// FuelRemaining also notifies on every assignment, unlike the guarded readings around it.
        /// </summary>
        private string _fuelRemaining;
        public string FuelRemaining
        {
            get => _fuelRemaining;
            set
            {
                _fuelRemaining = value;
                OnPropertyChanged(nameof(FuelRemaining));
            }
        }

        /// <summary>
        /// Distinct from PortCoolantTemperature. Each side has its own field, and the constructor
        /// and Disconnect reset both.
        /// </summary>
        private string _starboardCoolantTemp;
        public string StarboardCoolantTemp
        {
            get => _starboardCoolantTemp;
            set
            {
                if (_starboardCoolantTemp != value)
                {
                    _starboardCoolantTemp = value;
                    OnPropertyChanged(nameof(StarboardCoolantTemp));
                }
            }
        }

        private string _voltage;
        public string Voltage
        {
            get => _voltage;
            set
            {
                if (_voltage != value)
                {
                    _voltage = value;
                    OnPropertyChanged(nameof(Voltage));
                }
            }
        }

        private string _fuelFlow;
        public string FuelFlowTotal
        {
            get => _fuelFlow;
            set
            {
                if (value != _fuelFlow)
                {
                    _fuelFlow = value;
                    OnPropertyChanged(nameof(FuelFlowTotal));
                }
            }
        }

        private string _oilPressure;
        public string OilPressure
        {
            get => _oilPressure;
            set
            {
                if (value != _oilPressure)
                {
                    _oilPressure = value;
                    OnPropertyChanged(nameof(OilPressure));
                }
            }
        }

        private string _oilTemperature;
        public string OilTemperature
        {
            get => _oilTemperature;
            set
            {
                if (value != _oilTemperature)
                {
                    _oilTemperature = value;
                    OnPropertyChanged(nameof(OilTemperature));
                }
            }
        }

        private string _fuelPressure;
        public string FuelPressure
        {
            get => _fuelPressure;
            set
            {
                if (value != _fuelPressure)
                {
                    _fuelPressure = value;
                    OnPropertyChanged(nameof(FuelPressure));
                }
            }
        }

        private string _throttlePosition;
        public string ThrottlePosition
        {
            get => _throttlePosition;
            set
            {
                if (value != _throttlePosition)
                {
                    _throttlePosition = value;
                    OnPropertyChanged(nameof(ThrottlePosition));
                }
            }
        }

        /// <summary>
        /// IntakeManifoldTemperature and ManifoldTemp are separate properties with separate fields;
        /// updating one does not touch the other.
        /// </summary>
        private string _intakeManifoldTemperature;
        public string IntakeManifoldTemperature
        {
            get => _intakeManifoldTemperature;
            set
            {
                if (value != _intakeManifoldTemperature)
                {
                    _intakeManifoldTemperature = value;
                    OnPropertyChanged(nameof(IntakeManifoldTemperature));
                }
            }
        }

        private string _manifoldPressure;
        public string ManifoldPressure
        {
            get => _manifoldPressure;
            set
            {
                if (value != _manifoldPressure)
                {
                    _manifoldPressure = value;
                    OnPropertyChanged(nameof(ManifoldPressure));
                }
            }
        }

        /// <summary>
        /// SeawaterTemperature and SeaWaterTemp further down are two separate properties with
        /// separate fields. Both start as "-" and Disconnect blanks both, so a binding shows only
        /// the one its source actually writes.
        /// </summary>
        private string _seawaterTemperature;
        public string SeawaterTemperature
        {
            get => _seawaterTemperature;
            set
            {
                if (value != _seawaterTemperature)
                {
                    _seawaterTemperature = value;
                    OnPropertyChanged(nameof(SeawaterTemperature));
                }
            }
        }

        private string _blockPressure;
        public string BlockPressure
        {
            get => _blockPressure;
            set
            {
                if (value != _blockPressure)
                {
                    _blockPressure = value;
                    OnPropertyChanged(nameof(BlockPressure));
                }
            }
        }

        private string _demandPercent;
        public string DemandPercent
        {
            get => _demandPercent;
            set
            {
                if (value != _demandPercent)
                {
                    _demandPercent = value;
                    OnPropertyChanged(nameof(DemandPercent));
                }
            }
        }

        private string _percentLoad;
        public string PercentLoad
        {
            get => _percentLoad;
            set
            {
                if (value != _percentLoad)
                {
                    _percentLoad = value;
                    OnPropertyChanged(nameof(PercentLoad));
                }
            }
        }

        /// <summary>
        /// EngineRunTime and EngineRunTimePerm are independent fields; the constructor and
        /// Disconnect blank both.
        /// </summary>
        private string _engineRunTime;
        public string EngineRunTime
        {
            get => _engineRunTime;
            set
            {
                if (value != _engineRunTime)
                {
                    _engineRunTime = value;
                    OnPropertyChanged(nameof(EngineRunTime));
                }
            }
        }

        private string _engineRunTimePerm;
        public string EngineRunTimePerm
        {
            get => _engineRunTimePerm;
            set
            {
                if (value != _engineRunTimePerm)
                {
                    _engineRunTimePerm = value;
                    OnPropertyChanged(nameof(EngineRunTimePerm));
                }
            }
        }

        private string _powerLimitSetPointLatched;
        public string PowerLimitSetPointLatched
        {
            get => _powerLimitSetPointLatched;
            set
            {
                if (value != _powerLimitSetPointLatched)
                {
                    _powerLimitSetPointLatched = value;
                    OnPropertyChanged(nameof(PowerLimitSetPointLatched));
                }
            }
        }

        private string _guardian;
        public string Guardian
        {
            get
            {
                // The stored value is a numeric code as text, and the getter returns its label:
                // "4" reads as "Low Oil" and "12" as "Exhaust Manifold Coolant Temperature". Codes
                // above "18", text that is not one of these exact strings (such as "04" or " 4")
                // and null all read as "-".
                switch (_guardian)
                {
                    case "-":
                        return "-";
                    case "0":
                        return "None";
                    case "1":
                        return "Pedal Control Module";
                    case "2":
                        return "Block Pressure Low";
                    case "3":
                        return "Temperature High";
                    case "4":
                        return "Low Oil";
                    case "5":
                        return "Critical Oil";
                    case "6":
                        return "Battery Voltage";
                    case "7":
                        return "Break In";
                    case "8":
                        return "Sensor Fault";
                    case "9":
                        return "Forced Idle";
                    case "10":
                        return "Oil PumpFault";
                    case "11":
                        return "Oil Pressure";
                    case "12":
                        return "Exhaust Manifold Coolant Temperature";
                    case "13":
                        return "Display Offset";
                    case "14":
                        return "Oil Temperature";
                    case "15":
                        return "Supercharger Temperature";
                    case "16":
                        return "Charge Temperature";
                    case "17":
                        return "Trailer Limit";
                    case "18":
                        return "Airflow Group";
                    default:
                        return "-";
                }
            }
            set
            {
                // The equality check compares the raw code, not the label. So two different codes
                // that would both read as "-", such as "19" and "20", still raise a notification
                // when one replaces the other.
                if (value != _guardian)
                {
                    _guardian = value;
                    OnPropertyChanged(nameof(Guardian));
                }
            }
        }

        private string _manifoldVacuum;
        public string ManifoldVacuum
        {
            get => _manifoldVacuum;
            set
            {
                if (value != _manifoldVacuum)
                {
                    _manifoldVacuum = value;
                    OnPropertyChanged(nameof(ManifoldVacuum));
                }
            }
        }

        private string _pitotSpeed;
        public string PitotSpeed
        {
            get => _pitotSpeed;
            set
            {
                if (value != _pitotSpeed)
                {
                    _pitotSpeed = value;
                    OnPropertyChanged(nameof(PitotSpeed));
                }
            }
        }

        private string _paddleSpeed;
        public string PaddleSpeed
        {
            get => _paddleSpeed;
            set
            {
                if (value != _paddleSpeed)
                {
                    _paddleSpeed = value;
                    OnPropertyChanged(nameof(PaddleSpeed));
                }
            }
        }

        private string _trimPosition;
        public string TrimPosition
        {
            get => _trimPosition;
            set
            {
                if (value != _trimPosition)
                {
                    _trimPosition = value;
                    OnPropertyChanged(nameof(TrimPosition));
                }
            }
        }

        private string _steeringPosition;
        public string SteeringPosition
        {
            get => _steeringPosition;
            set
            {
                if (value != _steeringPosition)
                {
                    _steeringPosition = value;
                    OnPropertyChanged(nameof(SteeringPosition));
                }
            }
        }

        private string _hornOn;
        public string HornOn
        {
            get
            {
                // Only "0" and "1" have labels, OFF and ON; anything else, including null, reads
                // as "-". MIL below uses the same mapping.
                switch (_hornOn)
                {
                    case "-":
                        return "-";
                    case "0":
                        return "OFF";
                    case "1":
                        return "ON";
                    default:
                        return "-";
                }
            }
            set
            {
                if (value != _hornOn)
                {
                    _hornOn = value;
                    OnPropertyChanged(nameof(HornOn));
                }
            }
        }

        private string _MIL;
        public string MIL
        {
            get
            {
                switch (_MIL)
                {
                    case "-":
                        return "-";
                    case "0":
                        return "OFF";
                    case "1":
                        return "ON";
                    default:
                        return "-";
                }
            }
            set
            {
                if (value != _MIL)
                {
                    _MIL = value;
                    OnPropertyChanged(nameof(MIL));
                }
            }
        }

        private string _engineState;
        public string EngineState
        {
            get
            {
                // Engine state codes "0" to "4" map to DEAD, STALL, CRANK, RUN and POWER OFF, so a
                // stored "3" reads as "RUN". Any other code reads as "-".
                switch (_engineState)
                {
                    case "-":
                        return "-";
                    case "0":
                        return "DEAD";
                    case "1":
                        return "STALL";
                    case "2":
                        return "CRANK";
                    case "3":
                        return "RUN";
                    case "4":
                        return "POWER OFF";
                    default:
                        return "-";
                }
            }
            set
            {
                if (value != _engineState)
                {
                    _engineState = value;
                    OnPropertyChanged(nameof(EngineState));
                }
            }
        }

        private string _gearPressure;
        public string GearPressure
        {
            get => _gearPressure;
            set
            {
                if (value != _gearPressure)
                {
                    _gearPressure = value;
                    OnPropertyChanged(nameof(GearPressure));
                }
            }
        }

        private string _gearTemp;
        public string GearTemperature
        {
            get => _gearTemp;
            set
            {
                if (value != _gearTemp)
                {
                    _gearTemp = value;
                    OnPropertyChanged(nameof(GearTemperature));
                }
            }
        }

        private string _manifoldTemp;
        public string ManifoldTemp
        {
            get => _manifoldTemp;
            set
            {
                if (value != _manifoldTemp)
                {
                    _manifoldTemp = value;
                    OnPropertyChanged(nameof(ManifoldTemp));
                }
            }
        }

        /// <summary>
        /// BreakInTimeReq and AccumBreakInTime are kept as separate text values; this class does no
        /// arithmetic between them.
        /// </summary>
        private string _breakInTimeReq;
        public string BreakInTimeReq
        {
            get => _breakInTimeReq;
            set
            {
                if (value != _breakInTimeReq)
                {
                    _breakInTimeReq = value;
                    OnPropertyChanged(nameof(BreakInTimeReq));
                }
            }
        }

        private string _accumBreakInTime;
        public string AccumBreakInTime
        {
            get => _accumBreakInTime;
            set
            {
                if (value != _accumBreakInTime)
                {
                    _accumBreakInTime = value;
                    OnPropertyChanged(nameof(AccumBreakInTime));
                }
            }
        }

        /// <summary>
        /// FuelLevel1 and FuelLevel2 are independent of each other and of FuelRemaining. The
        /// constructor and Disconnect reset all three to "-" together.
        /// </summary>
        private string _fuelLevel1;
        public string FuelLevel1
        {
            get => _fuelLevel1;
            set
            {
                if (value != _fuelLevel1)
                {
                    _fuelLevel1 = value;
                    OnPropertyChanged(nameof(FuelLevel1));
                }
            }
        }

        private string _fuelLevel2;
        public string FuelLevel2
        {
            get => _fuelLevel2;
            set
            {
                if (value != _fuelLevel2)
                {
                    _fuelLevel2 = value;
                    OnPropertyChanged(nameof(FuelLevel2));
                }
            }
        }

        private string _oilLevel;
        public string OilLevel
        {
            get => _oilLevel;
            set
            {
                if (value != _oilLevel)
                {
                    _oilLevel = value;
                    OnPropertyChanged(nameof(OilLevel));
                }
            }
        }

        private string _portCoolantTemperature;
        public string PortCoolantTemperature
        {
            get => _portCoolantTemperature;
            set
            {
                if (value != _portCoolantTemperature)
                {
                    _portCoolantTemperature = value;
                    OnPropertyChanged(nameof(PortCoolantTemperature));
                }
            }
        }

        private string _stbdEMCT;
        public string StbdEMCT
        {
            get => _stbdEMCT;
            set
            {
                if (value != _stbdEMCT)
                {
                    _stbdEMCT = value;
                    OnPropertyChanged(nameof(StbdEMCT));
                }
            }
        }

        private string _portEMCT;
        public string PortEMCT
        {
            get => _portEMCT;
            set
            {
                if (value != _portEMCT)
                {
                    _portEMCT = value;
                    OnPropertyChanged(nameof(PortEMCT));
                }
            }
        }

        private string _baroPress;
        public string BaroPress
        {
            get => _baroPress;
            set
            {
                if (value != _baroPress)
                {
                    _baroPress = value;
                    OnPropertyChanged(nameof(BaroPress));
                }
            }
        }

        private string _seaWaterTemp;
        public string SeaWaterTemp
        {
            get => _seaWaterTemp;
            set
            {
                if (value != _seaWaterTemp)
                {
                    _seaWaterTemp = value;
                    OnPropertyChanged(nameof(SeaWaterTemp));
                }
            }
        }

        private string _depth;
        public string Depth
        {
            get => _depth;
            set
            {
                if (value != _depth)
                {
                    _depth = value;
                    OnPropertyChanged(nameof(Depth));
                }
            }
        }

        /// <summary>
        /// The constructor sets RevLimit to "-", but Disconnect does not reset it, so the last
        /// value stays visible after the engine goes inactive.
        /// </summary>
        private string _revLimit;
        public string RevLimit
        {
            get => _revLimit;
            set
            {
                if (value != _revLimit)
                {
                    _revLimit = value;
                    OnPropertyChanged(nameof(RevLimit));
                }
            }
        }

        /// <summary>
        /// Calibration and SerialNumber notify on every assignment. The constructor does not set
        /// them, so they start null, and Disconnect leaves them unchanged.
        /// </summary>
        private string _calibration;
        public string Calibration
        {
            get => _calibration;
            set
            {
                _calibration = value;
                OnPropertyChanged(nameof(Calibration));
            }
        }

        private string _serial;
        public string SerialNumber
        {
            get => _serial;
            set
            {
                _serial = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        /// <summary>
        /// Bound command for tapping the fault tiles. The constructor points it at
        /// TapFaultsExecuted, and assigning a new command notifies bindings.
        /// </summary>
        private ICommand _tapFaultsCommand;
        public ICommand TapFaultsCommand
        {
            get => _tapFaultsCommand;
            set
            {
                _tapFaultsCommand = value;
                OnPropertyChanged(nameof(TapFaultsCommand));
            }
        }

        #endregion

        #region read-only Properties

        /// <summary>
        /// Recomputed on every read from EngineId. For an id outside 1 to 4, reading it throws
        /// ArgumentException from GetRouteFromEngineId.
        /// </summary>
        public string ShellRoute
        {
            get
            {
                return GetRouteFromEngineId(EngineId);
            }
        }
        /// <summary>
        /// Returns the localized side label for engine numbers 1 to 4 and the literal "ERROR" for
        /// anything else, so unlike ShellRoute it never throws.
        /// </summary>
        public string EngineLocation
        {
            get
            {
                if (EngineId == 1)
                {
                    return Globalization.Resx.AppResources.Stbd;
                }
                else if (EngineId == 2)
                {
                    return Globalization.Resx.AppResources.Port;
                }
                else if (EngineId == 3)
                {
                    return Globalization.Resx.AppResources.StbdCenter;
                }
                else if (EngineId == 4)
                {
                    return Globalization.Resx.AppResources.PortCenter;
                }
                else
                {
                    return "ERROR";
                }
            }
        }


#endregion


#region Constructor

        /// <summary>
        /// Every reading is assigned "-" through its setter, and since the fields start null, each
        /// assignment raises PropertyChanged. IsActive is left at false, and no fault service call
        /// is made here.
        /// </summary>
        public EngineDisplayData(int engineId)
        {
            EngineId = engineId;

            HasActiveFault = false;

            RPM = "-";
            ActualGear = "-";
            ManifoldPressure = "-";
            ManifoldVacuum = "-";
            PitotSpeed = "-";
            PaddleSpeed = "-";
            TrimPosition = "-";
            SteeringPosition = "-";
            HornOn = "-";
            MIL = "-";
            EngineState = "-";
            GearPressure = "-";
            GearTemperature = "-";
            ManifoldTemp = "-";
            EngineRunTime = "-";
            BreakInTimeReq = "-";
            AccumBreakInTime = "-";
            FuelLevel1 = "-";
            FuelLevel2 = "-";
            OilLevel = "-";
            PortCoolantTemperature = "-";
            StbdEMCT = "-";
            PortEMCT = "-";
            BaroPress = "-";
            SeaWaterTemp = "-";
            Depth = "-";
            RevLimit = "-";
            EngineRunTimePerm = "-";
           FuelRemaining = "-";
           StarboardCoolantTemp = "-";
           Voltage = "-";
           FuelFlowTotal = "-";
           OilPressure = "-";
           OilTemperature = "-";
           FuelPressure = "-";
           ThrottlePosition = "-";
           Guardian = "-";
           DemandPercent = "-";
           PercentLoad = "-";
           SeawaterTemperature = "-";
           BlockPressure = "-";
           IntakeManifoldTemperature = "-";
           PowerLimitSetPointLatched = "-";

        // The command is created once per instance and bound to TapFaultsExecuted.
        TapFaultsCommand = new Command(TapFaultsExecuted);
        }
        #endregion

        /// <summary>
        /// Blanks the readings and clears this engine's active faults. If it is called directly
        /// while IsActive is true, the first line goes through the setter, which runs Disconnect a
        /// second time before this call continues. The reset and ClearActiveFaultsByEngine then run
        /// twice, and on the second pass only the unguarded setters, ActualGear and FuelRemaining,
        /// notify again.
        /// </summary>
        public void Disconnect()
        {
            IsActive = false;
            HasActiveFault = false;

            // Compared with the constructor, this list omits RevLimit. Neither list touches
            // Calibration, SerialNumber or ActiveFaultCount.
            RPM = "-";
            ActualGear = "-";
            ManifoldPressure = "-";
            ManifoldVacuum = "-";
            PitotSpeed = "-";
            PaddleSpeed = "-";
            TrimPosition = "-";
            SteeringPosition = "-";
            HornOn = "-";
            MIL = "-";
            EngineState = "-";
            GearPressure = "-";
            GearTemperature = "-";
            ManifoldTemp = "-";
            EngineRunTime = "-";
            BreakInTimeReq = "-";
            AccumBreakInTime = "-";
            FuelLevel1 = "-";
            FuelLevel2 = "-";
            OilLevel = "-";
            PortCoolantTemperature = "-";
            StbdEMCT = "-";
            PortEMCT = "-";
            BaroPress = "-";
            SeaWaterTemp = "-";
            Depth = "-";
            EngineRunTimePerm = "-";
            FuelRemaining = "-";
            StarboardCoolantTemp = "-";
            Voltage = "-";
            FuelFlowTotal = "-";
            OilPressure = "-";
            OilTemperature = "-";
            FuelPressure = "-";
            ThrottlePosition = "-";
            Guardian = "-";
            DemandPercent = "-";
            PercentLoad = "-";
            SeawaterTemperature = "-";
            BlockPressure = "-";
            IntakeManifoldTemperature = "-";
            PowerLimitSetPointLatched = "-";

            // Fault clearing runs last, and any exception from it is caught and not rethrown. The
            // display reset above therefore always stands, and callers such as the IsActive setter
            // see no error.
            try
            {
                ClearActiveFaultsByEngine();
            }
            catch (Exception e)
            {
                var x = e.Message;
            }
        }

        private void ClearActiveFaultsByEngine()
        {
            // The fault service is resolved from DependencyService on each call and told which
            // engine, by EngineId, to clear.
            Xamarin.Forms.DependencyService.Get<IFaultService>().ClearActiveFaultsByEngine(EngineId);
        }
        private async void TapFaultsExecuted()
        {
            // When AcquireTapLock returns false, the handler does nothing, including tracking no
            // metric event.
            if (this.AcquireTapLock())
            {
                try
                {
                    // The route is the engine's Shell route plus "/FAULTS", so EngineId 2 gives
                    // "//PORT/FAULTS". An out-of-range EngineId makes ShellRoute throw inside this
                    // try, so the error is logged instead of escaping.
                    GoToPageCommand.Execute(ShellRoute + "/FAULTS");
                }
                catch (Exception e)
                {
                    // Failures are written to the system log with the exception message instead of
                    // propagating out of the command.
                    SystemLog.Instance.Error("Error entering Active Fault screen. Message: " + e.Message);
                }

                // The lock is released after the try block whether navigation succeeded or a
                // caught exception was logged, and the navigation metric is tracked in both cases.
                this.ReleaseTapLock();

                MetricsManager.TrackEvent(eEventCategory.Navigation, "Active Faults Page Requested");
            }
        }

        /// <summary>
        /// This method will return the route based on the engine id
        /// </summary>
        /// <param name="engineId">1 for stbd, 2 for port, 3 for stbd center, 4 for port center</param>
        public string GetRouteFromEngineId(int engineId)
        {
            // Maps 1 to 4 to absolute Shell routes starting with "//"; TapFaultsExecuted appends
            // "/FAULTS" to the result.
            if (engineId == 1)
            {
                return "//STBD";
            }
            else if(engineId == 2)
            {
                return "//PORT";
            }
            else if (engineId == 3)
            {
                return "//STBDCENTER";
            }
            else if (engineId == 4)
            {
                return "//PORTCENTER";
            }
            else
            {
                // Any other id, such as 0 or 5, throws ArgumentException rather than returning a
                // route.
                throw new ArgumentException("Engine id outside of bounds");
            };
        }
    }
}
