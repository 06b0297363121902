/*
 * Represents one selectable engine sensor entry with a display label, a unit-of-measure string, a
 * checked flag and an enabled flag. One constructor takes the label and unit as given. The other
 * derives both from the sensor enum and the user's metric preference, which it reads through
 * Xamarin's DependencyService. Only Enabled raises a property-change notification. Drag permission
 * for the IDraggable contract follows Checked directly.
 */
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Models.Enums;
using Xamarin.Forms;
using Resx = MobileDiagnosticApp.Globalization.Resx;

namespace MobileDiagnosticApp.ViewModels
{
  public class EngineSensorItem : BaseViewModel, IDraggable
  {
    /// <summary>
    /// Display label for the sensor. Like Uom, it is normally set once in a constructor and has no
    /// change notification, so later assignments won't refresh a bound view.
    /// </summary>
    public string Text { get; set; }
    public string Uom { get; set; }

    public OptionalSensors Sensor { get; set; }
    /// <summary>
    /// Plain auto-property without notification; CanBeDragged reads it on every access, so drag
    /// permission always matches the current value.
    /// </summary>
    public bool Checked { get; set; }
    /// <summary>
    /// Defaults to true, so items built by either constructor start enabled.
    /// </summary>
    private bool _enabled = true;
    public bool Enabled 
    { 
      get { return _enabled; }
      set
      {
        _enabled = value;
        // Raised on every set, even when the value is unchanged, so bound controls re-read Enabled
        // each time.
        OnPropertyChanged(nameof(Enabled));
      } 
    }
    /// <summary>
    /// Takes the label and unit verbatim, with no resource lookup and no read of user settings.
    /// </summary>
    public EngineSensorItem(OptionalSensors sensor, string text, string uom, ImageSource icon, bool isChecked)
    {
      Sensor = sensor;
      Text = text;
      Uom = uom;
      Checked = isChecked;
    }
    public EngineSensorItem(OptionalSensors sensor, bool isChecked)
    {
      // Requires an IUserSettings implementation registered with DependencyService before this
      // constructor runs, because IsMetric is read from it here.
      var isMetric = DependencyService.Get<IUserSettings>().IsMetric;
      var speedUnit = DependencyService.Get<IUserSettings>().SpeedUnitsSelection;

      Sensor = sensor;
      Checked = isChecked;
      // Each case sets a label, from resources or a literal, and picks a unit from isMetric where
      // one applies. For example, OilTemp with IsMetric false gives Text "*" plus the OilTemp
      // resource and Uom "°F"; with IsMetric true, Uom becomes "°C".
      switch (sensor)
      {
        case OptionalSensors.FuelFlowTotal:
          Text = Resx.AppResources.CurrentFuelFlow;
          // Metric users see litres per hour; otherwise GPH.
          Uom = isMetric ? "L/h" : "GPH";
          break;
        case OptionalSensors.Battery:
          Text = Resx.AppResources.Battery;
          Uom = Resx.AppResources.VoltageUnits;
          break;
        case OptionalSensors.RPM:
          Text = Resx.AppResources.RPM;
          // The same RPM resource string serves as both label and unit.
          Uom = Resx.AppResources.RPM;
          break;
        case OptionalSensors.ManifoldPressure:
          Text = "* Intake Pressure";
          Uom = isMetric ? "Kpa" : "PSI";
          break;
        case OptionalSensors.OilPressure:
          Text = "*" + Resx.AppResources.OilPressure;
          // Oil pressure takes its units from localized resources, while other pressures here use
          // literal "Kpa"/"PSI".
          Uom = isMetric ? Resx.AppResources.PressureUnitsMetric : Resx.AppResources.PressureUnits;
          break;
        case OptionalSensors.OilTemp:
          Text = "*" + Resx.AppResources.OilTemp;
          Uom = isMetric ? "°C" : "°F";
          break;
        case OptionalSensors.ManifoldTemp:
          Text = "* Intake Temperature";
          Uom = isMetric ? "°C" : "°F";
          break;
        case OptionalSensors.PowerSetPoint:
          Text = "Guardian Power Limit";
          Uom = "On/Off";
          break;
        case OptionalSensors.Guardian:
          Text = "Guardian Power Available";
          Uom = "%";
          break;
        case OptionalSensors.SeawaterTemperature:
          Text = "Seawater Temperature";
          Uom = isMetric ? "°C" : "°F";
          break;
        case OptionalSensors.BlockPressure:
          Text = "Block Pressure";
          Uom = isMetric ? "Kpa" : "PSI";
          break;
        case OptionalSensors.StbdCoolantTemperature:
          Text = Resx.AppResources.CoolantTemperature;
          Uom = isMetric ? "°C" : "°F";
          break;
        case OptionalSensors.EngineRunTime:
          Text = "Engine Hours";
          Uom = "h";
          break;
        case OptionalSensors.BreakInTimeReq:
          Text = "Break In Time Req";
          // The localized hours abbreviation is upper-cased, unlike EngineRunTime, which uses a
          // literal "h".
          Uom = Resx.AppResources.HoursAbbreviation.ToUpper();
          break;
        case OptionalSensors.AccumBreakInTime:
          Text = "Accumulated Break In Time";
          Uom = Resx.AppResources.HoursAbbreviation.ToUpper();
          break;
        case OptionalSensors.FuelPressure:
          Text = "*" + "Fuel Pressure";
          Uom = isMetric ? "Kpa" : "PSI";
          break;
        case OptionalSensors.FuelLevel1:
          Text = "Fuel Level 1";
          Uom = isMetric ? "%" : "%";
          break;
        case OptionalSensors.FuelLevel2:
          Text = "Fuel Level 2";
          Uom = isMetric ? "%" : "%";
          break;
        case OptionalSensors.ThrottlePosition:
          Text = "* Throttle Position";
          Uom = "%";
          break;
        case OptionalSensors.OilLevel:
          Text = Resx.AppResources.OilLevel;
          Uom = "%";
          break;
        case OptionalSensors.PortCoolantTemperature:
          Text = "Port Coolant Temp";
          Uom = isMetric ? "°C" : "°F";
          break;
        case OptionalSensors.StbdEMCT:
          Text = "Stbd EMCT";
          Uom = isMetric ? "°C" : "°F";
          break;
        case OptionalSensors.PortEMCT:
          Text = "Port EMCT";
          Uom = isMetric ? "°C" : "°F";
          break;
        case OptionalSensors.BaroPress:
          Text = "Barometric Pressure";
          Uom = isMetric ? "Kpa" : "PSI";
          break;
        case OptionalSensors.SeaWaterTemp:
          Text = "Sea temp";
          Uom = isMetric ? "°C" : "°F";
          break;
        case OptionalSensors.RevLimit:
          Text = "Rev Limit";
          Uom = Resx.AppResources.RPM;
          break;
        case OptionalSensors.TrimPosition:
          Text = "Trim Position";
          Uom = "%";
          break;
        case OptionalSensors.Depth:
          Text = "Depth";
          Uom = isMetric ? "M" : "FT";
          break;
        case OptionalSensors.EngineRunTimePerm:
          // Appends "Perm" straight onto the EngineHours resource, with no separator added.
          Text = Resx.AppResources.EngineHours + "Perm";
          Uom = Resx.AppResources.HoursAbbreviation.ToUpper();
          break;
        case OptionalSensors.ManifoldVacuum:
          Text = "Manifold Vacuum";
          Uom = isMetric ? "Kpa" : "PSI";
          break;
        case OptionalSensors.PitotSpeed:
          Text = "Pitot Speed";
          Uom = "%";
          break;
        case OptionalSensors.PaddleSpeed:
          Text = "Paddle Speed";
          Uom = "hz";
          break;
        case OptionalSensors.SteeringPosition:
          Text = "Steering Position";
          Uom = "%";
          break;
        case OptionalSensors.PercentLoad:
          Text = "Percent Load";
          Uom = "%";
          break;
        case OptionalSensors.HornOn:
          Text = "Horn On";
          Uom = "On/Off";
          break;
        case OptionalSensors.MIL:
          Text = "Malfunction Indicator";
          Uom = "On/Off";
          break;
        case OptionalSensors.EngineState:
          Text = "Engine State";
          // Empty unit for state values with no unit; callers showing Uom get an empty string, not
          // null.
          Uom = "";
          break;
        case OptionalSensors.GearPressure:
          Text = "Gear Pressure";
          Uom = isMetric ? "Kpa" : "PSI";
          break;
        case OptionalSensors.GearTemperature:
          Text = "Gear Temp";
          Uom = isMetric ? "°C" : "°F";
          break;
        case OptionalSensors.ActualGear:
          Text = "Actual Gear";
          Uom = "";
          break;
        case OptionalSensors.FuelRemaining:
          Text = "Fuel Remaining";
          // "gal" is used whatever the metric setting.
          Uom = "gal";
          break;
        default:
          // Any OptionalSensors value without a case here throws ArgumentOutOfRangeException, so a
          // newly added enum member must get a case before this constructor can build an item for
          // it.
          throw new System.ArgumentOutOfRangeException(nameof(sensor), sensor, null);
      }
    }

    /// <summary>
    /// Only checked items can be dragged; unchecking an item makes it non-draggable on the next
    /// read.
    /// </summary>
    public bool CanBeDragged => Checked;
  }
}
