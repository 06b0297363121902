/*
 * Drives one live engine data carousel page for up to four engines. The constructor restores this
 * page's sensor list from JSON in the current session, sets the unit labels, reads which engines
 * are active, refreshes fault flags, and then subscribes to MessagingCenter messages before
 * building its view. After that, engine data messages are copied by reflection into the four
 * EngineDisplayData objects. Active-engine, fault, BLE disconnect and unit-setting messages update
 * flags, dashes and labels, and CleanUp removes the subscriptions. Engine1 to Engine4 must exist
 * before any handler runs, so StartYourEngines is called first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using MobileDiagnosticApp.Controls.Carousel;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Core.Models.Enums;
using MobileDiagnosticApp.Core.Models.Faults;
using MobileDiagnosticApp.Core.Services;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MobileDiagnosticApp.ViewModels
{
    public class LiveDataPrimaryViewModel : BasePageViewModel, ICarouselViewModel
    {
        #region **************************** Private Props

        /// <summary>
        /// Starts as "-", the same placeholder text that ShowDisconnectedData writes back when
        /// engines drop out.
        /// </summary>
        private string _fuelRemaining = "-";


        /// <summary>
        /// Selects which saved SensorPage this page shows, and is passed on to the selection page
        /// by AddSensorDataCommand.
        /// </summary>
        private int _pageId;
        /// <summary>
        /// While false, every engine data message asks the engine service again through
        /// CheckActiveEngines. Being false does not stop the data from being copied into the
        /// engines.
        /// </summary>
        private bool _hasActiveEngines;

        private IFaultService _faultService;
        private IEngineService _engineService;
        private IProfileService _profileService;
        /// <summary>
        /// Cached from the settings service each time SetDefaultUnitOfMeasureText runs. It picks
        /// the SpeedUnitsText label.
        /// </summary>
        private SpeedUnits _speedUnit;


        private bool _isMetric;
        private int _engineId;
        private ContentView _view;
        private string _totalFuelFlow;

        private string _speed;


        private string _coolantUnitText;
        private string _voltageUnitText;
        private string _rpmUnitText;
        private string _pressureUnitText;
        private string _volumeUnitText;
        private string _positionUnitText;
        private string _shortDistanceUnitText;
        private string _speedUnitsText;
        private string _fuelFlowUnitsText;
        private string _engineHoursUnitsText;
        private string _timeUnitsText;

        private ICommand _addSensorDataCommand;
        private ObservableCollection<OptionalSensors> _activeSensors;

        #endregion

        #region ************************** Public Props

        public bool IsScrollLocked { get; set; }

        public ContentView View { get { return _view; } set { _view = value; OnPropertyChanged("View"); } }

        public int PageId { get { return _pageId;} set { _pageId = value; } }

        public EngineDisplayData Engine1 { get; set; }
        public EngineDisplayData Engine2 { get; set; }
        public EngineDisplayData Engine3 { get; set; }
        public EngineDisplayData Engine4 { get; set; }

        public string FuelRemaining
        {
            get { return _fuelRemaining; }
            set
            {
                if (value != _fuelRemaining)
                {
                    _fuelRemaining = value;
                    OnPropertyChanged(nameof(FuelRemaining));
                }
            }
        }

        public string TotalFuelFlow
        {
            get { return _totalFuelFlow; }
            set
            {
                if (value != _totalFuelFlow)
                {
                    _totalFuelFlow = value;
                    OnPropertyChanged(nameof(TotalFuelFlow));
                }

            }
        }

        public string Speed
        {
            get { return _speed; }
            set
            {
                if (value != _speed)
                {
                    _speed = value;
                    OnPropertyChanged(nameof(Speed));
                }
            }
        }


        public string CoolantUnitText
        {
            get { return _coolantUnitText; }
            set
            {
                if (value != _coolantUnitText)
                {
                    _coolantUnitText = value;
                    OnPropertyChanged(nameof(CoolantUnitText));
                }
            }
        }

        public string VoltageUnitText
        {
            get { return _voltageUnitText; }
            set
            {
                if (value != _voltageUnitText)
                {
                    _voltageUnitText = value;
                    OnPropertyChanged(nameof(VoltageUnitText));
                }
            }
        }

        public string RPMUnitText
        {
            get { return _rpmUnitText; }
            set
            {
                if (value != _rpmUnitText)
                {
                    _rpmUnitText = value;
                    OnPropertyChanged(nameof(RPMUnitText));
                }
            }
        }

        public string PressureUnitText
        {
            get { return _pressureUnitText; }
            set
            {
                if (value != _pressureUnitText)
                {
                    _pressureUnitText = value;
                    OnPropertyChanged(nameof(PressureUnitText));
                }
            }
        }

        public string VolumeUnitText
        {
            get { return _volumeUnitText; }
            set
            {
                if (value != _volumeUnitText)
                {
                    _volumeUnitText = value;
                    OnPropertyChanged(nameof(VolumeUnitText));
                }
            }
        }

        public string PositionUnitText
        {
            get { return _positionUnitText; }
            set
            {
                if (value != _positionUnitText)
                {
                    _positionUnitText = value;
                    OnPropertyChanged(nameof(PositionUnitText));
                }
            }
        }

        public string ShortDistanceUnitText
        {
            get { return _shortDistanceUnitText; }
            set
            {
                if (value != _shortDistanceUnitText)
                {
                    _shortDistanceUnitText = value;
                    OnPropertyChanged(nameof(ShortDistanceUnitText));
                }
            }
        }

        /// <summary>
        /// Unlike the unit texts above, this setter and the three below raise PropertyChanged on
        /// every assignment, even when the value is unchanged.
        /// </summary>
        public string SpeedUnitsText
        {
            get { return _speedUnitsText; }
            set
            {
                _speedUnitsText = value;
                OnPropertyChanged(nameof(SpeedUnitsText));
            }
        }

        public string FuelFlowUnitsText
        {
            get { return _fuelFlowUnitsText; }
            set
            {
                _fuelFlowUnitsText = value;
                OnPropertyChanged(nameof(FuelFlowUnitsText));
            }
        }

        public string EngineHoursUnitsText
        {
            get { return _engineHoursUnitsText; }
            set
            {
                _engineHoursUnitsText = value;
                OnPropertyChanged(nameof(EngineHoursUnitsText));
            }
        }

        public string TimeUnitsText
        {
            get { return _timeUnitsText; }
            set
            {
                _timeUnitsText = value;
                OnPropertyChanged(nameof(TimeUnitsText));
            }
        }


        public ICommand AddSensorDataCommand { get { return _addSensorDataCommand; } set { _addSensorDataCommand = value; OnPropertyChanged("AddSensorDataCommand"); } }

        public ObservableCollection<OptionalSensors> ActiveSensors { get { return _activeSensors; } set { _activeSensors = value; OnPropertyChanged(nameof(ActiveSensors)); } }
        #endregion

        #region ***************************** Constructors
        public LiveDataPrimaryViewModel(int pageId, int engineId) :base(null)
        {
            IsScrollLocked = false;

            // Must run before InitializeActiveEngines, OnFaultAlert and any subscription, because
            // those paths dereference Engine1 to Engine4.
            StartYourEngines();
            ActiveSensors = new ObservableCollection<OptionalSensors>();
            _pageId = pageId;
            _engineId = engineId;
            _faultService = DependencyService.Get<IFaultService>();
            _engineService = DependencyService.Get<IEngineService>();
            _profileService = DependencyService.Get<IProfileService>();
            _isMetric = DependencyService.Get<IUserSettings>().IsMetric;

            // A null session or an empty ActiveSensors string skips parsing entirely. The page
            // then keeps an empty sensor list and no default page is written back.
            if (!string.IsNullOrEmpty(_profileService.CurrentSession?.ActiveSensors))
            {
                try
                {
                    List<SensorPage> savedSensors = (List<SensorPage>) JsonConvert.DeserializeObject(_profileService.CurrentSession?.ActiveSensors, typeof(List<SensorPage>));

                    // An empty saved list is replaced by one default page with PageId 0 and title
                    // "Engine". Its default sensors fill both DefaultActiveSensors and
                    // ActiveSensors, and the list is serialized back into the session so later
                    // pages see it.
                    if (savedSensors.Count < 1)
                    {
                        SensorPage page = new SensorPage() {PageId = 0, Title = "Engine"};
                        var sensors = page.GetDefaultPageConfig(0);
                        page.DefaultActiveSensors = new List<OptionalSensors>(sensors);
                        page.ActiveSensors.AddRange(sensors);
                        savedSensors.Add(page);
                        _profileService.CurrentSession.SetActiveSensors(JsonConvert.SerializeObject(savedSensors));
                    }

                    // Only the page whose PageId equals this page's id is used. If none matches,
                    // ActiveSensors stays empty and Title is left unchanged.
                    var current = savedSensors.FirstOrDefault(x => x.PageId == _pageId);

                    if (current != null)
                    {
                        foreach (OptionalSensors sensor in current.ActiveSensors)
                        {
                            ActiveSensors.Add(sensor);
                        }

                        Title = current.Title;
                    }


                }
                catch (Exception ex)
                {
                    // Any exception while parsing or writing the saved sensors is logged with the
                    // raw JSON. Construction then continues with whatever sensors were added
                    // before the failure.
                    SystemLog.Instance.Error("LiveDataPrimaryViewModel constructor failure to parse active sensor [" + _profileService.CurrentSession.ActiveSensors + "] error: " + ex.Message);
                }
            }

            SetDefaultUnitOfMeasureText();
            InitializeActiveEngines();
            WireUpEvents();
            // Passing null is fine because OnFaultAlert ignores its argument. This gives the
            // initial fault flags using the IsActive values just set by InitializeActiveEngines.
            OnFaultAlert(null);

            // Unsubscribing first means a second SubscribeToMessages call on the same instance
            // does not register each handler twice.
            UnsubscribeFromMessages();
            SubscribeToMessages();

            // Created last so the view sees the restored sensors, unit texts and engine flags
            // already in place.
            View = new Views.LiveDataPrimaryView(this, engineId);
        }

        #endregion

        #region ************************** Private Methods

        //Set up the view models for each engine carousel (display data)
        private void StartYourEngines()
        {
            Engine1 = new EngineDisplayData(1);
            Engine2 = new EngineDisplayData(2);
            Engine3 = new EngineDisplayData(3);
            Engine4 = new EngineDisplayData(4);

        }

        //Initializes which engine modules are active
        private void InitializeActiveEngines()
        {
            // A null engine service yields null, which OnEngineActiveEngineUpdate treats as "no
            // active engines" without disconnecting the displays.
            var newData = _engineService?.GetCurrentActiveEngines();
            OnEngineActiveEngineUpdate(newData);
        }

        //Active Engines from broadcast message
        private void OnEngineActiveEngineUpdate(Core.Models.Engine.ActiveEngines newdata)
        {
            // On null, only the flag is cleared. The engines' IsActive values and displayed data
            // stay as they were.
            if (newdata == null)
            {
                _hasActiveEngines = false;
                return;
            }

            // Zero active engines blanks all four displays and the fuel totals. Otherwise, each
            // engine's IsActive is copied from the payload.
            if (newdata.Count == 0)
            {
                _hasActiveEngines = false;
                ShowDisconnectedData();
            } 
            else
            {
                _hasActiveEngines = true;
                SetActiveEngines(newdata);
            }        
        }

        //set a toggle which tells us if the engine is connected and being broadcast
        private void SetActiveEngines(Core.Models.Engine.ActiveEngines newData)
        {
            // Only IsActive changes here. HasActiveFault keeps its old value until the next fault
            // alert refreshes it.
            Engine1.IsActive = newData.Engine1;
            Engine2.IsActive = newData.Engine2;
            Engine3.IsActive = newData.Engine3;
            Engine4.IsActive = newData.Engine4;
        }

        private void ShowDisconnectedData()
        {
            Engine1.Disconnect();
            Engine2.Disconnect();
            Engine3.Disconnect();
            Engine4.Disconnect();

            FuelRemaining = "-";
            TotalFuelFlow = "-";
        }

    #endregion

        #region ************************ Message Subscriptions

        public void SubscribeToMessages()
        {
            // MessagingCenter delivers a message only when the sender type and message key match
            // the publisher's. Each subscription therefore names the service interface or class
            // that sends it.
            MessagingCenter.Subscribe<IEngineService, Core.Models.Engine.ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED, (sender, payload) => OnEngineActiveEngineUpdate(payload));
            MessagingCenter.Subscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT, (sender, arg) => OnFaultAlert(arg));

            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED, (sender, arg) => UpdateBLEStatus(arg));
            MessagingCenter.Subscribe<IEngineService, EngineDataEventArgs>(this, BLEConstants.ENGINE_DATA_CHANGED, (sender, payload) => UpdateEngineData(payload));

            MessagingCenter.Subscribe<UserSettings, bool>(this, UserSettings.Messages.UnitsOfMeasureUpdated, (sender, arg) => UnitOfMeasureSettingChanged(arg));

        }
        

        public override void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IEngineService, Core.Models.Engine.ActiveEngines>(this, BLEConstants.ENGINE_DATA_ACTIVE_ENGINES_CHANGED);
            MessagingCenter.Unsubscribe<IFaultService, IFault>(this, FaultConstants.NEW_FAULT_ALERT);

            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED);
            MessagingCenter.Unsubscribe<IEngineService, EngineDataEventArgs>(this, BLEConstants.ENGINE_DATA_CHANGED);
            // The sender and argument types must be those of the UserSettings/bool subscription
            // above, or nothing is removed.
            MessagingCenter.Unsubscribe<UserSettings, bool>(this, UserSettings.Messages.UnitsOfMeasureUpdated);

        }

        #endregion
        #region **************************** event handler / public functions

        private void UnitOfMeasureSettingChanged(bool isMetric)
        {
           // The field is updated, but SetDefaultUnitOfMeasureText reads IsMetric from the
           // settings service again rather than using this argument.
           _isMetric = isMetric;
            SetDefaultUnitOfMeasureText();         
        }

        private void SetDefaultUnitOfMeasureText()
        {
           
            // Metric and imperial differ only in coolant, distance, volume, fuel flow and pressure
            // labels. The remaining labels below are set the same way in both cases.
            if (DependencyService.Get<IUserSettings>().IsMetric)
            {
                CoolantUnitText = "°C";
                ShortDistanceUnitText = "M";
                VolumeUnitText = "L";
                FuelFlowUnitsText = "L/h";
                PressureUnitText = AppResources.PressureUnitsMetric;
            }
            else
            {
                CoolantUnitText = "°F";
                ShortDistanceUnitText = "FT";
                VolumeUnitText = "GAL";
                FuelFlowUnitsText = "GPH";
                PressureUnitText = AppResources.PressureUnits;
            }

            PositionUnitText = "%";
            RPMUnitText = AppResources.RPM;
            VoltageUnitText = AppResources.VoltageUnits;
            EngineHoursUnitsText = AppResources.Hours;
            TimeUnitsText = AppResources.HoursAbbreviation.ToUpper();

            _speedUnit = DependencyService.Get<IUserSettings>().SpeedUnitsSelection;
            // Knots uses a localized abbreviation and Kph a fixed "KPH". Any other value falls
            // through to "MPH".
            switch (_speedUnit)
            {
                case SpeedUnits.Knots:
                    SpeedUnitsText = AppResources.KnotsAbbreviation;
                    break;
                case SpeedUnits.Kph:
                    SpeedUnitsText = "KPH";
                    break;
                default:
                    SpeedUnitsText = "MPH";
                    break;

            }
        }

      
        private void OnFaultAlert(IFault arg)
        {
            // The try covers only posting the work to the main thread. ShowFaultAlerts itself runs
            // later, outside this handler.
            try
            {
                //update the view on the main thread when alert triggered
                Device.BeginInvokeOnMainThread(ShowFaultAlerts);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error("LiveDataPrimaryViewModel.OnFaultAlert ERROR msg: " + ex.Message);
            }
        }

        private void ShowFaultAlerts()
        {
            // Because && short-circuits, the fault service is queried only for active engines, and
            // an inactive engine always shows no fault.
            Engine1.HasActiveFault = Engine1.IsActive && _faultService.CheckActiveFaultsByEngineId(1);
            Engine2.HasActiveFault = Engine2.IsActive && _faultService.CheckActiveFaultsByEngineId(2);
            Engine3.HasActiveFault = Engine3.IsActive && _faultService.CheckActiveFaultsByEngineId(3);
            Engine4.HasActiveFault = Engine4.IsActive && _faultService.CheckActiveFaultsByEngineId(4);
         }

        private void UpdateBLEStatus(string bleStatus)
        {
            // Only the exact, case-sensitive string "DISCONNECTED" blanks the displays. Any other
            // status is ignored, and _hasActiveEngines is left unchanged.
            if (bleStatus == "DISCONNECTED")
                ShowDisconnectedData();
        }


        private void WireUpEvents()
        {
            AddSensorDataCommand = new Command(async () => await AddSensorDataExecuted());
        }



        private void UpdateEngineData(EngineDataEventArgs e)
        {
            if (!_hasActiveEngines)
            {
                CheckActiveEngines();
            }
           
            // The channel name must equal a property name declared directly on EngineDisplayData.
            // A channel with no such property is ignored entirely.
            PropertyInfo propertyInfo = typeof(EngineDisplayData).GetTypeInfo().DeclaredProperties.FirstOrDefault(item => item.Name == e.Channel.ToString());
           
            if (propertyInfo != null)
            {
                if (Engine1 != null)
                {
                    try
                    {
                        // e.Data is indexed 0 to 3 for engines 1 to 4. The value must be a boxed
                        // double, because any other type fails the cast. Formatting with "0.#"
                        // keeps at most one decimal, so 12.34 becomes "12.3" and 7.0 becomes "7".
                        double dval = (double) e.Data[0].GetType().GetProperty(propertyInfo.Name).GetValue(e.Data[0]);
                        propertyInfo.SetValue(Engine1, dval.ToString("0.#"));
                    }
                    catch (Exception ex)
                    {
                        // Each engine has its own try, so a missing entry, a missing property or a
                        // bad cast for one engine is logged and the others are still updated.
                        SystemLog.Instance.Debug("Error in EnginePrimaryViewModel:UpdateEngineData Engine1." + propertyInfo.Name + " " + ex.Message);
                    }
                }
                if (Engine2 != null)
                {
                    try
                    {
                        double dval = (double)e.Data[1].GetType().GetProperty(propertyInfo.Name).GetValue(e.Data[1]);
                        propertyInfo.SetValue(Engine2, dval.ToString("0.#"));
                    }
                    catch (Exception ex)
                    {
                        SystemLog.Instance.Debug("Error in EnginePrimaryViewModel:UpdateEngineData Engine2." + propertyInfo.Name + " " + ex.Message);
                    }
                }
                if (Engine3 != null)
                {
                    try
                    {
                        double dval = (double)e.Data[2].GetType().GetProperty(propertyInfo.Name).GetValue(e.Data[2]);
                        propertyInfo.SetValue(Engine3, dval.ToString("0.#"));
                    }
                    catch (Exception ex)
                    {
                        SystemLog.Instance.Debug("Error in EnginePrimaryViewModel:UpdateEngineData Engine3." + propertyInfo.Name + " " + ex.Message);
                    }
                }
                if (Engine4 != null)
                {
                    try
                    {
                        double dval = (double)e.Data[3].GetType().GetProperty(propertyInfo.Name).GetValue(e.Data[3]);
                        propertyInfo.SetValue(Engine4, dval.ToString("0.#"));
                    }
                    catch (Exception ex)
                    {
                        SystemLog.Instance.Debug("Error in EnginePrimaryViewModel:UpdateEngineData Engine4." + propertyInfo.Name + " " + ex.Message);
                    }
                }
            }

        }

        private void CheckActiveEngines()
        {
            // A null engine service makes the lifted comparison false, so the page counts as
            // having no active engines.
            _hasActiveEngines = _engineService?.ActiveEngineCount > 0;

            if (!_hasActiveEngines)
            {
                // With no active engines, all faults are cleared through the fault service. This
                // runs on every data message until an engine is found.
                _faultService.ClearAllActiveFaults();
            }
        }

     
        private async System.Threading.Tasks.Task AddSensorDataExecuted()
        {
            // Opens the sensor selection for this page's id, with no animation.
            await Shell.Current.Navigation.PushModalAsync(new Views.LiveDataSelectionPage(_pageId), false);
        }
        #endregion

        public void CleanUp()
        {
            // Removes all five MessagingCenter subscriptions, after which this view model stops
            // receiving engine, fault, BLE and unit updates.
            UnsubscribeFromMessages();
        }
    }
}
