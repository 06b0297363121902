/*
 * Keeps display data for four engines up to date from engine, fault, unit and Bluetooth messages
 * sent through MessagingCenter, and is reached only through the static Instance. Connect
 * subscribes to those messages and then reads a snapshot: active engines, run hours, calibration
 * and serial number, then fault state. After that, the message handlers write into the four
 * EngineDisplayData objects. Disconnect resets all four and calls UnsubscribeFromMessages. Engine
 * ids are one-based throughout, and index i of each service list feeds engine i+1. The
 * _hasActiveEngines flag is set by active-engine updates and read by UpdateEngineData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Globalization;
using MobileDiagnosticApp.Models;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Faults;
using Newtonsoft.Json;
using Xamarin.Forms;
using MD = MobileDiagnosticApp.Core;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Core.Services;

namespace MobileDiagnosticApp.ViewModels
{
    public class OnlineViewModel : BaseViewModel
    {
        /// <summary>
        /// The constructor is private, so this instance is the only one. It is built when the type
        /// is initialised and resolves its services from DependencyService then, so those services
        /// must be registered before Instance is first read.
        /// </summary>
        private static readonly OnlineViewModel _instance = new OnlineViewModel();
        
        /// <summary>
        /// Four fixed slots, created once in the constructor with ids 1 to 4 and never replaced
        /// here; EngineDataById maps ids onto them.
        /// </summary>
        public EngineDisplayData Engine1 { get; set; }
        public EngineDisplayData Engine2 { get; set; }
        public EngineDisplayData Engine3 { get; set; }
        public EngineDisplayData Engine4 { get; set; }
        
        /// <summary>
        /// True once an active-engine update reports engines. While it is false, each engine data
        /// message asks the engine service for a count, and a count of zero clears all active
        /// faults.
        /// </summary>
        private bool _hasActiveEngines;

        /// <summary>
        /// Taken from the culture current at construction and used only to format engine run hours.
        /// </summary>
        private NumberFormatInfo _nfi;
        private IFaultService _faultService;
        private IEngineService _engineService;
        
        /// <summary>
        /// Set from user settings at construction and replaced when a units-of-measure message
        /// arrives.
        /// </summary>
        private bool _isMetric;
        
        private string _totalFuelFlow;

        public string TotalFuelFlow
        {
            get => _totalFuelFlow;
            set
            {
                // Raises PropertyChanged only on a real change, so repeated identical totals do
                // not refresh bindings.
                if (value != _totalFuelFlow)
                {
                    _totalFuelFlow = value;
                    OnPropertyChanged();
                }
            }
        }

        public static OnlineViewModel Instance => _instance;

        private OnlineViewModel() : base()
        {
            var localize = DependencyService.Get<ILocalize>();
            _nfi = NumberFormatInfo.GetInstance(localize.GetCurrentCultureInfo());
            
            _faultService = DependencyService.Get<IFaultService>();
            _engineService = DependencyService.Get<IEngineService>();
            var userSettings = DependencyService.Get<IUserSettings>();
            _isMetric = userSettings.IsMetric;
            
            Engine1 = new EngineDisplayData(1);
            Engine2 = new EngineDisplayData(2);
            Engine3 = new EngineDisplayData(3);
            Engine4 = new EngineDisplayData(4);
        }

        /// <summary>
        /// With zeroBased set, 0 maps to Engine1 and 3 to Engine4. Without it, 0 or 5 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public EngineDisplayData EngineDataById(int id, bool zeroBased = false)
        {
            if (zeroBased) id++;
            
            switch (id)
            {
                case 1:
                    return Engine1;
                case 2:
                    return Engine2;
                case 3:
                    return Engine3;
                case 4:
                    return Engine4;
                default:
                    throw new ArgumentOutOfRangeException(nameof(id), id, @"Cannot find engine data with this id");
            }
        }

        public void Connect()
        {
            // Subscribing before the snapshot is read means messages published while
            // InitializeData runs are handled too.
            Subscribe();
            //Get current engine data
            InitializeData();
        }

        public void Disconnect()
        {
            Engine1.Disconnect();
            Engine2.Disconnect();
            Engine3.Disconnect();
            Engine4.Disconnect();
            UnsubscribeFromMessages();
        }

        private void InitializeData()
        {
            // Active Engines
            var activeEngines = _engineService?.GetCurrentActiveEngines();
            // A null result sets the flag to false and returns without touching IsActive, so the
            // run-hour lines below use whatever IsActive values the engines already had.
            OnEngineActiveEngineUpdate(activeEngines);

            // Engine run time data
            var engineData = _engineService.GetCurrentEngineData();
            // engineData[n] is read only when that engine is active, so the list needs an entry
            // for each active engine. Format "0.0" with the stored culture turns 1234.56 into
            // "1234.6", or "1234,6" where the culture uses a comma.
            Engine1.EngineRunTime = Engine1.IsActive ? engineData[0].EngineRunTime.ToString(@"0.0", _nfi) : @"-";
            Engine2.EngineRunTime = Engine2.IsActive ? engineData[1].EngineRunTime.ToString(@"0.0", _nfi) : @"-";
            Engine3.EngineRunTime = Engine3.IsActive ? engineData[2].EngineRunTime.ToString(@"0.0", _nfi) : @"-";
            Engine4.EngineRunTime = Engine4.IsActive ? engineData[3].EngineRunTime.ToString(@"0.0", _nfi) : @"-";

            // Engine Info
            var currentSession = DependencyService.Get<IProfileService>().CurrentSession;
            // Calibration and serial number are copied for all four ids, whether or not the engine
            // is active.
            var engineInfo = currentSession.GetEngineInfo(1);
            Engine1.Calibration = engineInfo.CalibrationId;
            Engine1.SerialNumber = engineInfo.SerialNumber;
            
            var engineInfo2 = currentSession.GetEngineInfo(2);
            Engine2.Calibration = engineInfo2.CalibrationId;
            Engine2.SerialNumber = engineInfo2.SerialNumber;

            var engineInfo3 = currentSession.GetEngineInfo(3);
            Engine3.Calibration = engineInfo3.CalibrationId;
            Engine3.SerialNumber = engineInfo3.SerialNumber;
            
            var engineInfo4 = currentSession.GetEngineInfo(4);
            Engine4.Calibration = engineInfo4.CalibrationId;
            Engine4.SerialNumber = engineInfo4.SerialNumber;
            
            // OnFaultAlert ignores its argument, so passing null just computes the starting fault
            // state for each engine.
            _faultService.EnableFaultAlerts(true);
            OnFaultAlert(null);
        }
        
        private void UnitOfMeasureSettingChanged(bool isMetric)
        {
            _isMetric = isMetric;
            SetUnitOfMeasureText();
        }

        private void SetUnitOfMeasureText()
        {
        }

        private void Subscribe()
        {
            // The sender type argument must match the type the publisher sends with, or the
            // handler is not called.
            MessagingCenter.Subscribe<IEngineService, EngineDataEventArgs>(
                this,
                BLEConstants.ENGINE_DATA_CHANGED,
                (sender, payload) => { UpdateEngineData(payload); });

            MessagingCenter.Subscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED,
                (sender, payload) => { OnEngineActiveEngineUpdate(payload); });
            
            
            // Check if engines has faults when a new one has been found
            MessagingCenter.Subscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT,
                (sender, arg) => { OnFaultAlert(arg); });

            // Update the unit of measure when the setting changes
            MessagingCenter.Subscribe<UserSettings, bool>(this, UserSettings.Messages.UnitsOfMeasureUpdated,
                (sender, arg) => { UnitOfMeasureSettingChanged(arg); });

            //-----------------
            // BLE Events
            //-----------------
            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED, (sender, arg) =>
            {
                // Only this exact payload resets the display; any other string is ignored.
                if (arg == "DISCONNECTED")
                {
                    ShowDisconnectedData();
                }
            });


        }

        public override void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IEngineService, EngineDataEventArgs>(this, BLEConstants.ENGINE_DATA_CHANGED);

            MessagingCenter.Unsubscribe<IEngineService, ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED);

            MessagingCenter.Unsubscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT);
            
            MessagingCenter.Unsubscribe<UserSettings, bool>(this, UserSettings.Messages.UnitsOfMeasureUpdated);
            

            BaseUnsubscribe();
        }

        private void CheckActiveEngines()
        {
            // If _engineService is null, the lifted comparison is false, so the flag becomes false
            // and all active faults are cleared.
            _hasActiveEngines = _engineService?.ActiveEngineCount > 0;
            if (_hasActiveEngines == false)
            {
                _faultService.ClearAllActiveFaults();
            }
        }

        public bool IsEngineActive(int engineId)
        {
            // Takes one-based ids and throws for anything outside 1 to 4.
            return EngineDataById(engineId).IsActive;
        }

        private void UpdateEngineData(EngineDataEventArgs e)
        {
            // Get active engines
            if(_hasActiveEngines == false)
            {
                CheckActiveEngines();
            }
                // Update Values
                var prop = typeof(EngineDisplayData).GetTypeInfo().DeclaredProperties.FirstOrDefault(item => item.Name == e.Channel.ToString());
                if (prop != null)
                {
                    if (Engine1 != null)
                    {
                        try
                        {
                            // A property with the same name is read from the engine's data entry
                            // and unboxed to double. A missing property, a non-double value or a
                            // short Data list throws here, and the error is logged, leaving that
                            // engine's value unchanged. "0.#" uses the current culture, so 12.34
                            // becomes "12.3" and 12.0 becomes "12".
                            var value = (double) e.Data[0].GetType().GetProperty(prop.Name).GetValue(e.Data[0]);
                            prop.SetValue(Engine1, value.ToString("0.#"));
                        }
                        catch (Exception ex)
                        {
                            SystemLog.Instance.Debug("Error in OnlineViewModel:UpdateEngineData Engine1 " + ex.Message);
                        }

                    }

                    if (Engine2 != null)
                    {
                        try
                        {
                            var value = (double) e.Data[1].GetType().GetProperty(prop.Name).GetValue(e.Data[1]);
                            prop.SetValue(Engine2, value.ToString("0.#"));
                        }
                        catch (Exception ex)
                        {
                            SystemLog.Instance.Debug("Error in OnlineViewModel:UpdateEngineData Engine2 " + ex.Message);
                        }


                    }

                    if (Engine3 != null)
                    {
                        try
                        {
                            var value = (double) e.Data[2].GetType().GetProperty(prop.Name).GetValue(e.Data[2]);
                            prop.SetValue(Engine3, value.ToString("0.#"));
                        }
                        catch (Exception ex)
                        {
                            SystemLog.Instance.Debug("Error in OnlineViewModel:UpdateEngineData Engine3 " + ex.Message);
                        }


                    }

                    if (Engine4 != null)
                    {
                        try
                        {
                            var value = (double) e.Data[3].GetType().GetProperty(prop.Name).GetValue(e.Data[3]);
                            prop.SetValue(Engine4, value.ToString("0.#"));
                        }
                        catch (Exception ex)
                        {
                            SystemLog.Instance.Debug("Error in OnlineViewModel:UpdateEngineData Engine4 " + ex.Message);
                        }
                    }

                    // The total is the active engines' fuel flow, shown as each engine's is.
                    if (prop.Name == nameof(EngineDisplayData.FuelFlowTotal))
                    {
                        // The engine array's order matches Data indices, so entry i is counted
                        // only if engine i+1 is active. For example, flows 10.2, 5, 7, 0 with
                        // engines 1 and 3 active give "17.2". Entries past the fourth are skipped.
                        var engines = new[] { Engine1, Engine2, Engine3, Engine4 };
                        TotalFuelFlow = e.Data.Where((data, i) => i < engines.Length && engines[i]?.IsActive == true).Sum(data => data.FuelFlowTotal).ToString("0.#");
                    }
                }

        }

        private void OnEngineActiveEngineUpdate(ActiveEngines newdata)
        {
                // Null leaves every IsActive value and the displayed data as they are.
                if (newdata == null)
                {
                    _hasActiveEngines = false;
                    return;
                }

                // A zero count blanks every engine and the fuel-flow total.
                if (newdata.Count == 0)
                {
                    // show offline widget
                    _hasActiveEngines = false;
                    ShowDisconnectedData();
                    return;
                }
                
                // Active flags must be set before GetEngineHours, because that method chooses
                // between hours and "-" from IsActive.
                _hasActiveEngines = true;
                SetActiveEngines(newdata);
                GetEngineHours();

        }

        private void SetActiveEngines(ActiveEngines newData)
        {
            Engine1.IsActive = newData.Engine1;
            Engine2.IsActive = newData.Engine2;
            Engine3.IsActive = newData.Engine3;
            Engine4.IsActive = newData.Engine4;
        }

        /// <summary>
        /// Run from both an empty active-engine update and a Bluetooth disconnect message; the
        /// subscriptions stay in place.
        /// </summary>
        private void ShowDisconnectedData()
        {
            Engine1.Disconnect();
            Engine2.Disconnect();
            Engine3.Disconnect();
            Engine4.Disconnect();
            TotalFuelFlow = @"-";
        }

        public void GetEngineHours()
        {
            // Index 0 to 3 of the list maps to engines 1 to 4, and only active engines' entries
            // are read.
            List<EngineData> data = _engineService.GetCurrentEngineData();

            Engine1.EngineRunTime = Engine1.IsActive ? data[0].EngineRunTime.ToString(@"0.0", _nfi) : @"-";
            Engine2.EngineRunTime = Engine2.IsActive ? data[1].EngineRunTime.ToString(@"0.0", _nfi) : @"-";
            Engine3.EngineRunTime = Engine3.IsActive ? data[2].EngineRunTime.ToString(@"0.0", _nfi) : @"-";
            Engine4.EngineRunTime = Engine4.IsActive ? data[3].EngineRunTime.ToString(@"0.0", _nfi) : @"-";
        }

        private void OnFaultAlert(IFault arg)
        {
          
                // Get Active faults for each engine
                try
                {
                    // HasActiveFault is true only for an active engine, while ActiveFaultCount is
                    // reported even for inactive ones. If any call throws, the engines after it
                    // keep their earlier fault values.
                    Engine1.HasActiveFault = Engine1.IsActive && _faultService.CheckActiveFaultsByEngineId(1);
                    Engine1.ActiveFaultCount = _faultService.GetActiveFaultsByEngineId(1).Count;
                    Engine2.HasActiveFault = Engine2.IsActive && _faultService.CheckActiveFaultsByEngineId(2);
                    Engine2.ActiveFaultCount = _faultService.GetActiveFaultsByEngineId(2).Count;
                    Engine3.HasActiveFault = Engine3.IsActive && _faultService.CheckActiveFaultsByEngineId(3);
                    Engine3.ActiveFaultCount = _faultService.GetActiveFaultsByEngineId(3).Count;
                    Engine4.HasActiveFault = Engine4.IsActive && _faultService.CheckActiveFaultsByEngineId(4);
                    Engine4.ActiveFaultCount = _faultService.GetActiveFaultsByEngineId(4).Count;
                }
                catch (Exception e)
                {
                    SystemLog.Instance.Error("OnlineViewModel.OnFaultAlert ERROR msg: " + e.Message);
                }
        }
    }
}
