/*
 * Builds a live-data screen that lists the user's chosen engine sensors, one row each, with a
 * name, a bound value and a bound unit text. The constructor sets the view model as the binding
 * context and then builds two grids, one for portrait and one for landscape, each inside its own
 * ScrollView. Both scroll views share one cell, and visual states named PortraitState and
 * LandscapeState switch which one is visible. Value bindings use the path prefix "Engine{n}.", so
 * each value is read from one engine's object on the view model. The row builders below lay out
 * one to four engine columns, with font sizes taken from a table keyed by engine count and the
 * stored row count.
 */
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Controls;
using MobileDiagnosticApp.Core;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.Enums;
using MobileDiagnosticApp.Core.Services;
using MobileDiagnosticApp.ViewModels;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileDiagnosticApp.Globalization.Resx;

namespace MobileDiagnosticApp.Views
{
    /// <summary>
    /// A ContentView whose whole layout is built in code at construction. Its binding context is
    /// the view model passed in, and the child labels inherit it to resolve their bindings.
    /// </summary>
    public class LiveDataPrimaryView : ContentView, IDisposable
    {
        #region Fields
        /// <summary>
        /// Number of sensor rows built, capped at Constants.MAX_ENGINE_SENSOR_COUNT_FOR_LIVE_DATA.
        /// CreateContentGrid sets it, and GetIdealFontSize reads it, so it must be set before any
        /// row asks for a font size.
        /// </summary>
        private int _sensorRowCount;

        /// <summary>
        /// Fill for the BoxView placed behind every other row when a row builder is told to shade
        /// its background.
        /// </summary>
        private static readonly Color DarkGrayBackground = Color.FromHex("#221E1F");
        /// <summary>
        /// Colour for the smaller unit and header text, and for the thin vertical dividers between
        /// engine columns.
        /// </summary>
        private static readonly Color LightGrayForeground = Color.FromHex("#B2B2B2");

        /// <summary>
        /// Besides selecting the engine, it becomes the binding prefix, e.g. 2 gives "Engine2." in
        /// CreateContentGrid and the single-engine row.
        /// </summary>
        private int _engineId; // If multiengine, which engineID
        /// <summary>
        /// Portrait grid, hosted by a ScrollView. OnOrientationChanged finds that ScrollView
        /// through this grid's Parent.
        /// </summary>
        private Grid _contentGrid;
        /// <summary>
        /// Landscape grid, built by the same steps as the portrait one but as a separate instance.
        /// Its ScrollView parent is also reached through Parent.
        /// </summary>
        private Grid _landscapeContentGrid;
        #endregion

        /// <summary>
        /// The order matters. BindingContext and _engineId are set before the grids are built
        /// because CreateContentGrid reads the view model's ActiveSensors and writes _engineId into
        /// every value binding path.
        /// </summary>
        public LiveDataPrimaryView(LiveDataPrimaryViewModel vm, int engineId)
        {
            // Set Bindings.
            BindingContext = vm;
            // Stored before the grids are built so that the "Engine{0}." paths get the right
            // number. If it were assigned later, the paths would use 0.
            _engineId = engineId;

            // The primary container for all our content.
            Grid grid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                }
            };

            // One star column and one star row give the single cell that holds both scroll
            // containers.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Builds the portrait grid. It needs BindingContext to be a LiveDataPrimaryViewModel
            // already; otherwise ActiveSensors is null and the grid stays empty.
            _contentGrid = CreateContentGrid();
            // A second call builds a new set of labels, because one view can sit in only one
            // parent.
            _landscapeContentGrid = CreateLandscapeContentGrid();

            // Begin scroll wrapper.
            ScrollView portraitContainer = new ScrollView();
            // Each orientation gets its own ScrollView so that a long sensor list can scroll in
            // either layout.
            ScrollView landscapeContainer = new ScrollView();
            // Assigning Content makes this ScrollView the grid's Parent, which is the link
            // OnOrientationChanged later follows.
            portraitContainer.Content = _contentGrid;
            landscapeContainer.Content = _landscapeContentGrid;
            // Hidden at start, so only the portrait layout shows until a visual state is applied.
            landscapeContainer.IsVisible = false;

            // Orientation changing.
            VisualStateGroup portraitContainerGroup = new VisualStateGroup();
            // Each ScrollView gets its own group, because a VisualStateGroup is attached to one
            // element, and the Setters act on that element.
            VisualStateGroup landscapeContainerGroup = new VisualStateGroup();

            // Attaches the groups to the ScrollViews themselves, so IsVisible setters toggle the
            // whole portrait or landscape container.
            VisualStateManager.GetVisualStateGroups(portraitContainer).Add(portraitContainerGroup);
            VisualStateManager.GetVisualStateGroups(landscapeContainer).Add(landscapeContainerGroup);

            // Portrait.
            VisualState portrait = new VisualState() { Name = "PortraitState" };
            // In PortraitState the portrait container applies the show setter added below.
            portraitContainerGroup.States.Add(portrait);

            // Both groups need a state with the same name, so one GoToState name can be sent to
            // each container and each reacts its own way.
            VisualState portrait2 = new VisualState() { Name = "PortraitState" };
            // In PortraitState the landscape container applies the hide setter.
            landscapeContainerGroup.States.Add(portrait2);

            // Landscape
            VisualState landscape = new VisualState() { Name = "LandscapeState" };
            // In LandscapeState the portrait container applies the hide setter.
            portraitContainerGroup.States.Add(landscape);

            VisualState landscape2 = new VisualState() { Name = "LandscapeState" };
            // In LandscapeState the landscape container applies the show setter, so exactly one
            // container is visible in each named state.
            landscapeContainerGroup.States.Add(landscape2);

            // Portrait changes.
            Setter hide = new Setter() { Property = IsVisibleProperty, Value = false };
            // The two setters target VisualElement.IsVisibleProperty. Each is applied to whichever
            // ScrollView owns the state it sits in.
            Setter show = new Setter() { Property = IsVisibleProperty, Value = true };
            // Portrait container: visible in PortraitState and hidden in LandscapeState.
            portrait.Setters.Add(show);
            landscape.Setters.Add(hide);
            // Landscape container: hidden in PortraitState and visible in LandscapeState, the
            // opposite of the portrait pairing.
            portrait2.Setters.Add(hide);
            landscape2.Setters.Add(show);

            // Both containers go in cell (0,0) and overlap. Visibility alone decides which one the
            // user sees.
            grid.Children.Add(portraitContainer, 0, 0);
            grid.Children.Add(landscapeContainer, 0, 0);
            // Setting Content last puts the finished tree on screen in one assignment.
            Content = grid;
        }

        #region Content
        /// <summary>
        /// Builds a three-column table, with the label, a large value and the units, holding one
        /// row per active sensor up to the cap. It also sets _sensorRowCount, which the font-size
        /// table reads.
        /// </summary>
        public Grid CreateContentGrid()
        {
            // Counts the engines seen in the current profile session; the result is always between
            // 1 and 4.
            CheckProfileForNumberOfEngines();
            // The ?. and the as cast yield null when BindingContext is not a
            // LiveDataPrimaryViewModel. The method then returns an empty grid with only its
            // margin.
            ObservableCollection<OptionalSensors> sensors = (BindingContext as LiveDataPrimaryViewModel)?.ActiveSensors;
            // A horizontal margin of 10 keeps the sensor text away from the screen edges. Rows and
            // columns are added only when sensors exist.
            Grid grid = new Grid
            {
                Margin = new Thickness(10, 0)
            };
            
            // When there is no sensor list, no columns or rows are defined, and the returned grid
            // has no children.
            if (sensors != null)
            {
                bool alternateRow = true;
                // Starts at the full list length and is clamped below, so only the first sensors
                // in list order are shown when the list is too long.
                _sensorRowCount = sensors.Count;

                // When the count goes over the cap, the extra sensors at the end of the list are
                // dropped. An empty list gives 0 rows.
                if(sensors.Count > Constants.MAX_ENGINE_SENSOR_COUNT_FOR_LIVE_DATA)
                {
                    _sensorRowCount = Constants.MAX_ENGINE_SENSOR_COUNT_FOR_LIVE_DATA;
                }

                // Column 0 is a star column, so the sensor name takes all the width the value and
                // units columns leave.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Columns 1 and 2 are Auto, so they size to the value text and the units text.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

                // Begin creating rows based on user preferences in sensors.
                for (int index = 0; index < _sensorRowCount; index++)
                {
                    // Every row is a one-star row, so visible rows share the grid's height
                    // equally.
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                    // Each of the three lookups throws ArgumentOutOfRangeException for an enum
                    // value with no case. That exception escapes this method and the constructor.
                    string labelText = GetEngineDataLabel(sensors[index]);
                    // The property name read on the engine object, e.g. RPM gives "RPM". Combined
                    // with the prefix below it becomes "Engine1.RPM".
                    string binding = GetEngineDataBinding(sensors[index]);
                    // The path of a unit-text property read on the view model itself, e.g.
                    // "PressureUnitText".
                    string bindingUnits = GetEngineDataUnitText(sensors[index]);

                    // Device.GetNamedSize picks the platform's Large size for Label. The "as
                    // Style" cast yields null if the resource is not a Style.
                    ExtendedLabel sensorLabel = new ExtendedLabel()
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        Text = labelText,
                        VerticalOptions = LayoutOptions.Center,
                        Style = Application.Current.Resources["HandsetFontStyle"] as Style
                    };
                    // The value label uses a fixed size of 50 and sits at the end of its Auto
                    // column.
                    ExtendedLabel sensorValue = new ExtendedLabel()
                    {
                        FontSize = 50,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.End,
                        Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
                    };
                    // Example: _engineId 1 and sensor OilTemp give the path
                    // "Engine1.OilTemperature", which is resolved through the inherited binding
                    // context.
                    sensorValue.SetBinding(ExtendedLabel.TextProperty, string.Format("Engine{0}.", _engineId) + binding);

                    ExtendedLabel sensorUnits = new ExtendedLabel()
                    {
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        VerticalOptions = LayoutOptions.Center,
                        Style = Application.Current.Resources["HandsetFontStyle"] as Style
                    };
                    // The units path has no engine prefix, so every engine's view shows the same
                    // unit text from the view model.
                    sensorUnits.SetBinding(ExtendedLabel.TextProperty, bindingUnits);

                    // The three labels go in columns 0, 1 and 2 of the row whose index matches the
                    // sensor's position in the list.
                    grid.Children.Add(sensorLabel, 0, index);
                    grid.Children.Add(sensorValue, 1, index);
                    grid.Children.Add(sensorUnits, 2, index);

                    alternateRow = !alternateRow;
                }
            }
            // The grid is not yet parented. The constructor wraps it in a ScrollView.
            return grid;
        }

        /// <summary>
        /// Returns a new grid built exactly like the portrait one, and it resets _sensorRowCount to
        /// the same value along the way.
        /// </summary>
        public Grid CreateLandscapeContentGrid()
        {
            return CreateContentGrid();
        }

        /// <summary>
        /// Maps each sensor to its display name. Some come from localized AppResources strings and
        /// the rest are literal English text. Every value needs a case here and in the two methods
        /// below, or construction throws ArgumentOutOfRangeException.
        /// </summary>
        private string GetEngineDataLabel(OptionalSensors sensor)
        {
            switch (sensor)
            {
                case OptionalSensors.RPM: return AppResources.RPM; break;
                case OptionalSensors.ActualGear: return "Actual Gear"; break;
                case OptionalSensors.ManifoldPressure: return "Manifold Pressure"; break;
                // AppResources entries give text in the current UI culture, while literal cases
                // such as "Manifold Pressure" stay in English.
                case OptionalSensors.FuelFlowTotal: return AppResources.TotalFuelFlow; break;
                case OptionalSensors.FuelPressure: return "Fuel Pressure"; break;
                case OptionalSensors.ManifoldVacuum: return "Manifold Vacuum"; break;
                case OptionalSensors.PitotSpeed: return "Pitot Speed"; break;
                case OptionalSensors.PaddleSpeed: return "Paddle Speed"; break;
                case OptionalSensors.TrimPosition: return "Trim Position"; break;
                case OptionalSensors.SteeringPosition: return "Steering Position"; break;
                case OptionalSensors.ThrottlePosition: return "Throttle Position"; break;
                case OptionalSensors.PercentLoad: return "Percent Load"; break;
                case OptionalSensors.Guardian: return "Guardian"; break;
                case OptionalSensors.HornOn: return "Horn On"; break;
                case OptionalSensors.MIL: return "Malfunction Indicator"; break;
                case OptionalSensors.EngineState: return "Engine State"; break;
                case OptionalSensors.PowerSetPoint: return "Power Set Point"; break;
                case OptionalSensors.GearPressure: return "Gear Pressure"; break;
                case OptionalSensors.GearTemperature: return "Gear Temp"; break;
                case OptionalSensors.ManifoldTemp: return "Manifold Temp"; break;
                case OptionalSensors.EngineRunTime: return AppResources.EngineHours; break;
                case OptionalSensors.BreakInTimeReq: return "Break In Time Req"; break;
                case OptionalSensors.AccumBreakInTime: return "Accumulated Break In Time"; break;
                case OptionalSensors.FuelLevel1: return "Fuel Level 1"; break;
                case OptionalSensors.FuelLevel2: return "Fuel Level 2"; break;
                case OptionalSensors.OilLevel: return AppResources.OilLevel; break;
                case OptionalSensors.OilPressure: return AppResources.OilPressure; break;
                case OptionalSensors.OilTemp: return AppResources.OilTemp; break;
                // StbdCoolantTemperature uses the general coolant temperature resource, while the
                // port side uses a literal name.
                case OptionalSensors.StbdCoolantTemperature: return AppResources.CoolantTemperature; break;
                case OptionalSensors.PortCoolantTemperature: return "Port Coolant Temp"; break;
                case OptionalSensors.BlockPressure: return "Block Pressure"; break;
                case OptionalSensors.StbdEMCT: return "Stbd EMCT"; break;
                case OptionalSensors.PortEMCT: return "Port EMCT"; break;
                case OptionalSensors.BaroPress: return "Barometric Pressure"; break;
                // SeaWaterTemp and SeawaterTemperature are two separate enum values that show the
                // same SeaTemp resource text.
                case OptionalSensors.SeaWaterTemp: return AppResources.SeaTemp; break;
                case OptionalSensors.Battery: return AppResources.BatteryVoltage; break;
                case OptionalSensors.RevLimit: return "Rev Limit"; break;
                case OptionalSensors.Depth: return "Depth"; break;
                case OptionalSensors.SeawaterTemperature: return AppResources.SeaTemp; break;
                // "Perm" is added straight onto the resource text with no space in between.
                case OptionalSensors.EngineRunTimePerm: return AppResources.EngineHours + "Perm"; break;
                case OptionalSensors.FuelRemaining: return AppResources.FuelLevel; break;
                // Any enum value not listed throws here, carrying the parameter name "sensor" and
                // the value itself.
                default: throw new ArgumentOutOfRangeException("sensor", sensor, null);
            }
        }

        /// <summary>
        /// Maps each sensor to the property name looked up after "Engine{n}.". Most names match the
        /// enum member, but some do not, so a rename on either side must be matched here. An
        /// unresolved path leaves the value text empty instead of throwing.
        /// </summary>
        private string GetEngineDataBinding(OptionalSensors sensor)
        {
            switch (sensor)
            {
                case OptionalSensors.RPM: return "RPM"; break;
                case OptionalSensors.ActualGear: return "ActualGear"; break;
                case OptionalSensors.ManifoldPressure: return "ManifoldPressure"; break;
                case OptionalSensors.FuelFlowTotal: return "FuelFlowTotal"; break;
                case OptionalSensors.FuelPressure: return "FuelPressure"; break;
                case OptionalSensors.ManifoldVacuum: return "ManifoldVacuum"; break;
                case OptionalSensors.PitotSpeed: return "PitotSpeed"; break;
                case OptionalSensors.PaddleSpeed: return "PaddleSpeed"; break;
                case OptionalSensors.TrimPosition: return "TrimPosition"; break;
                case OptionalSensors.SteeringPosition: return "SteeringPosition"; break;
                case OptionalSensors.ThrottlePosition: return "ThrottlePosition"; break;
                case OptionalSensors.PercentLoad: return "PercentLoad"; break;
                case OptionalSensors.Guardian: return "Guardian"; break;
                case OptionalSensors.HornOn: return "HornOn"; break;
                case OptionalSensors.MIL: return "MIL"; break;
                case OptionalSensors.EngineState: return "EngineState"; break;
                // The bound property name differs from the enum name: PowerSetPoint reads
                // PowerLimitSetPointLatched.
                case OptionalSensors.PowerSetPoint: return "PowerLimitSetPointLatched"; break;
                case OptionalSensors.GearPressure: return "GearPressure"; break;
                case OptionalSensors.GearTemperature: return "GearTemperature"; break;
                case OptionalSensors.ManifoldTemp: return "ManifoldTemp"; break;
                case OptionalSensors.EngineRunTime: return "EngineRunTime"; break;
                case OptionalSensors.BreakInTimeReq: return "BreakInTimeReq"; break;
                case OptionalSensors.AccumBreakInTime: return "AccumBreakInTime"; break;
                case OptionalSensors.FuelLevel1: return "FuelLevel1"; break;
                case OptionalSensors.FuelLevel2: return "FuelLevel2"; break;
                case OptionalSensors.OilLevel: return "OilLevel"; break;
                case OptionalSensors.OilPressure: return "OilPressure"; break;
                // OilTemp reads OilTemperature, and StbdCoolantTemperature below reads
                // StarboardCoolantTemp.
                case OptionalSensors.OilTemp: return "OilTemperature"; break;
                case OptionalSensors.StbdCoolantTemperature: return "StarboardCoolantTemp"; break;
                case OptionalSensors.PortCoolantTemperature: return "PortCoolantTemperature"; break;
                case OptionalSensors.BlockPressure: return "BlockPressure"; break;
                case OptionalSensors.StbdEMCT: return "StbdEMCT"; break;
                case OptionalSensors.PortEMCT: return "PortEMCT"; break;
                case OptionalSensors.BaroPress: return "BaroPress"; break;
                case OptionalSensors.SeaWaterTemp: return "SeaWaterTemp"; break;
                // Battery reads a property named Voltage.
                case OptionalSensors.Battery: return "Voltage"; break;
                case OptionalSensors.RevLimit: return "RevLimit"; break;
                case OptionalSensors.Depth: return "Depth"; break;
                case OptionalSensors.SeawaterTemperature: return "SeawaterTemperature"; break;
                case OptionalSensors.EngineRunTimePerm: return "EngineRunTimePerm"; break;
                case OptionalSensors.FuelRemaining: return "FuelRemaining"; break;
                default: throw new ArgumentOutOfRangeException("sensor", sensor, null);
            }
        }

        /// <summary>
        /// Maps each sensor to the name of a unit-text property on the view model. Several sensors
        /// share one unit property, e.g. every pressure uses PressureUnitText.
        /// </summary>
        private string GetEngineDataUnitText(OptionalSensors sensor)
        {
            switch (sensor)
            {
                case OptionalSensors.RPM: return "RPMUnitText"; break;
                // The on/off and state sensors (ActualGear, Guardian, HornOn, MIL, EngineState)
                // bind their unit text to a property named Flag.
                case OptionalSensors.ActualGear: return "Flag"; break;
                case OptionalSensors.ManifoldPressure: return "PressureUnitText"; break;
                case OptionalSensors.FuelFlowTotal: return "FuelFlowUnitsText"; break;
                case OptionalSensors.FuelPressure: return "PressureUnitText"; break;
                case OptionalSensors.ManifoldVacuum: return "PressureUnitText"; break;
                case OptionalSensors.PitotSpeed: return "PositionUnitText"; break;
                case OptionalSensors.PaddleSpeed: return "FrequencyUnitText"; break;
                case OptionalSensors.TrimPosition: return "PositionUnitText"; break;
                case OptionalSensors.SteeringPosition: return "PositionUnitText"; break;
                case OptionalSensors.ThrottlePosition: return "PositionUnitText"; break;
                case OptionalSensors.PercentLoad: return "PositionUnitText"; break;
                case OptionalSensors.Guardian: return "Flag"; break;
                case OptionalSensors.HornOn: return "Flag"; break;
                case OptionalSensors.MIL: return "Flag"; break;
                case OptionalSensors.EngineState: return "Flag"; break;
                case OptionalSensors.PowerSetPoint: return "PositionUnitText"; break;
                case OptionalSensors.GearPressure: return "PressureUnitText"; break;
                // Gear, manifold, oil, coolant, exhaust-manifold and sea temperatures all share
                // CoolantUnitText as their temperature unit.
                case OptionalSensors.GearTemperature: return "CoolantUnitText"; break;
                case OptionalSensors.ManifoldTemp: return "CoolantUnitText"; break;
                case OptionalSensors.EngineRunTime: return "TimeUnitsText"; break;
                case OptionalSensors.BreakInTimeReq: return "TimeUnitsText"; break;
                case OptionalSensors.AccumBreakInTime: return "TimeUnitsText"; break;
                case OptionalSensors.FuelLevel1: return "PositionUnitText"; break;
                case OptionalSensors.FuelLevel2: return "PositionUnitText"; break;
                case OptionalSensors.OilLevel: return "PositionUnitText"; break;
                case OptionalSensors.OilPressure: return "PressureUnitText"; break;
                case OptionalSensors.OilTemp: return "CoolantUnitText"; break;
                case OptionalSensors.StbdCoolantTemperature: return "CoolantUnitText"; break;
                case OptionalSensors.PortCoolantTemperature: return "CoolantUnitText"; break;
                case OptionalSensors.BlockPressure: return "PressureUnitText"; break;
                case OptionalSensors.StbdEMCT: return "CoolantUnitText"; break;
                case OptionalSensors.PortEMCT: return "CoolantUnitText"; break;
                case OptionalSensors.BaroPress: return "PressureUnitText"; break;
                case OptionalSensors.SeaWaterTemp: return "CoolantUnitText"; break;
                case OptionalSensors.Battery: return "VoltageUnitText"; break;
                case OptionalSensors.RevLimit: return "RPMUnitText"; break;
                case OptionalSensors.Depth: return "ShortDistanceUnitText"; break;
                case OptionalSensors.SeawaterTemperature: return "CoolantUnitText"; break;
                case OptionalSensors.EngineRunTimePerm: return "TimeUnitsText"; break;
                case OptionalSensors.FuelRemaining: return "VolumeUnitText"; break;
                default: throw new ArgumentOutOfRangeException("sensor", sensor, null);
            }
        }

        /// <summary>
        /// Builds one shaded-or-plain row for a sensor. It lays out the single-engine case here and
        /// hands two, three or four engines to the helpers below. Each layout uses four rows
        /// weighted 2:1:6:1, with the header in row 0 and values in row 2.
        /// </summary>
        private Grid GenerateEngineDataRow(OptionalSensors sensor, string labelText, string valueBinding, string valueUnitBinding, int numberOfEngines, bool alternateRowBackground)
        {
            #region Single Engine Row
            // Single engine: two equal star columns. The unit header sits in the right half of row
            // 0, and the value spans both columns in row 2.
            if (numberOfEngines == 1)
            {
                // Outer Grid.
                Grid grid = new Grid
                {
                    BackgroundColor = Color.Black,
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(6, GridUnitType.Star)},
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    }
                };

                // Sensor Name
                ExtendedLabel name = new ExtendedLabel
                {
                    FontSize = 17,
                    Margin = new Thickness(5, 0),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = LightGrayForeground,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
                };
                // The header's text comes from the unit-text property named by valueUnitBinding,
                // e.g. PressureUnitText.
                name.SetBinding(Label.TextProperty, valueUnitBinding);
                // The ViewBox holds the label and scales it to fit the space it is given, aligned
                // to the start of its cell.
                ViewBox nameBox = new ViewBox
                {
                    Content = name,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };

                // Sensor Value
                ExtendedLabel value = new ExtendedLabel
                {
                    FontSize = GetIdealFontSize(1),
                    Margin = new Thickness(5, -4),
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
                };
                // Example: _engineId 1 and valueBinding "Depth" give "Engine1.Depth".
                value.SetBinding(Label.TextProperty, string.Format("Engine{0}.", _engineId) + valueBinding); // Custom binding string indicating engine number.
                ViewBox valueBox = new ViewBox
                {
                    Content = value,
                };

                // Add alternate background color to every other row.

                if (alternateRowBackground)
                {
                    // The shading BoxView is added before the other children, so it is drawn
                    // behind them.
                    BoxView box = new BoxView
                    {
                        BackgroundColor = DarkGrayBackground,
                        HeightRequest = 25
                    };

                    // It starts at (0,0) and is then spread over both columns and all four rows so
                    // that it covers the whole row.
                    grid.Children.Add(box, 0, 0);
                    Grid.SetColumnSpan(box, 2);
                    Grid.SetRowSpan(box, 4);
                }
                // Header placed at column 1, row 0.
                grid.Children.Add(nameBox, 1, 0);
                // The five-argument Add takes left, right, top and bottom with exclusive ends, so
                // the value covers columns 0–1 in row 2.
                grid.Children.Add(valueBox, 0, 2, 2, 3);

                return grid;
            }
            #endregion

            #region Twin Engine Row
            // For two, three or four engines the helper builds its own columns and binds Engine1
            // to Engine4 directly, without using _engineId.
            if (numberOfEngines == 2)
            {
                return GenerateTwinEngineDataRow(sensor, labelText, valueBinding, valueUnitBinding, alternateRowBackground);
            }
            #endregion

            #region Triple Engine Row
            if (numberOfEngines == 3)
            {
                return GenerateTripleEngineDataRow(sensor, labelText, valueBinding, valueUnitBinding, alternateRowBackground);
            }
            #endregion Triple Engine Row

            #region Quad Engine Row
            if (numberOfEngines == 4)
            {
                return GenerateQuadEngineDataRow(sensor, labelText, valueBinding, valueUnitBinding, alternateRowBackground);
            }
            #endregion

            // Any engine count other than 1 to 4, including 0, is logged and gives an empty Grid,
            // so the caller still gets a non-null view.
            SystemLog.Instance.Error("LiveDataPrimaryView Error! Invalid number of engines reported.");
            return new Grid();
        }

        /// <summary>
        /// Twin-engine row: two star columns with a one-pixel divider in the Auto column between
        /// them. Engine 2 is in the left column and engine 1 in the right, and the unit header sits
        /// over engine 1.
        /// </summary>
        private Grid GenerateTwinEngineDataRow(OptionalSensors sensor, string labelText, string valueBinding, string valueUnitBinding, bool alternateRowBackground)
        {
            #region Setup
            // Outer Grid
            var grid = new Grid
            {
                BackgroundColor = Color.Black,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(6, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                }
            };
            #endregion

            #region Engine Labels
            // Sensor Name Engine 1
            var nameEng1 = new ExtendedLabel
            {
                FontSize = 17,
                Margin = new Thickness(5, 0),
                FontAttributes = FontAttributes.Bold,
                TextColor = LightGrayForeground,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            // The header shows the unit text read from the view-model property named by
            // valueUnitBinding.
            nameEng1.SetBinding(Label.TextProperty, valueUnitBinding);

            ViewBox nameBoxEng1 = new ViewBox
            {
                Content = nameEng1,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            // GetIdealFontSize(2) reads _sensorRowCount, e.g. 4 rows give 70. The ViewBox may
            // scale this further.
            var valueEng1 = new ExtendedLabel
            {
                FontSize = GetIdealFontSize(2),
                Margin = new Thickness(5, -4),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            // The engine prefix is fixed as "Engine1." here, not built from _engineId.
            valueEng1.SetBinding(Label.TextProperty, "Engine1." + valueBinding);

            ViewBox valueBoxEng1 = new ViewBox
            {
                Content = valueEng1,
            };

            // Sensor 2
            var valueEng2 = new ExtendedLabel
            {
                FontSize = GetIdealFontSize(2),
                Margin = new Thickness(5, -4),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            valueEng2.SetBinding(Label.TextProperty, "Engine2." + valueBinding);
            ViewBox valueBoxEng2 = new ViewBox
            {
                Content = valueEng2,
            };
            #endregion

            #region Add Backgrounds
            // Add Background color to even elements
            if (alternateRowBackground)
            {
                BoxView backgroundRow = new BoxView
                {
                    BackgroundColor = DarkGrayBackground,
                    HeightRequest = 25
                };

                // The shading is added first so that it stays behind the labels, then spread over
                // 3 columns and 4 rows.
                grid.Children.Add(backgroundRow, 0, 0);
                Grid.SetColumnSpan(backgroundRow, 3);
                Grid.SetRowSpan(backgroundRow, 4);
            }
            #endregion

            #region Add Children

            // Add Children
            grid.Children.Add(nameBoxEng1, 2, 0);

            // WidthRequest 1 makes the Auto column 1 unit wide. The vertical margin of 10 keeps
            // the line shorter than the rows it spans.
            BoxView divider = new BoxView
            {
                BackgroundColor = LightGrayForeground,
                WidthRequest = 1,
                Margin = new Thickness(0, 10)
            };

            // Column 1 only (right end 2 is exclusive), rows 1–2 (bottom 3 is exclusive).
            grid.Children.Add(divider, 1, 2, 1, 3);
            // Engine 2 on the left and engine 1 on the right. Swapping the column numbers would
            // swap the engines on screen.
            grid.Children.Add(valueBoxEng2, 0, 2);
            grid.Children.Add(valueBoxEng1, 2, 2);
            #endregion

            return grid;
        }

        /// <summary>
        /// Three-engine row: five columns that alternate star columns for values with Auto columns
        /// for dividers. From left to right the values are engines 2, 3 and 1, and the unit header
        /// is centred over the middle column.
        /// </summary>
        private Grid GenerateTripleEngineDataRow(OptionalSensors sensor, string labelText, string valueBinding, string valueUnitBinding, bool alternateRowBackground)
        {
            #region Setup
            // Outer Grid
            var grid = new Grid
            {
                BackgroundColor = Color.Black,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(6, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                }
            };
            #endregion

            #region Engine Labels
            // Sensor Name Engine 1
            var nameEng1 = new ExtendedLabel
            {
                FontSize = 17,
                Margin = new Thickness(5, 0),
                ResizeTextMaxLines = 1,
                FontAttributes = FontAttributes.Bold,
                TextColor = LightGrayForeground,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            nameEng1.SetBinding(Label.TextProperty, valueUnitBinding);

            ViewBox nameBoxEng1 = new ViewBox
            {
                Content = nameEng1,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            var valueEng1 = new ExtendedLabel
            {
                FontSize = GetIdealFontSize(3),
                Margin = new Thickness(5, -4),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            valueEng1.SetBinding(Label.TextProperty, "Engine1." + valueBinding);
            // ScaleMode.Uniform keeps the text's aspect ratio when the ViewBox scales it into its
            // column.
            ViewBox valueBoxEng1 = new ViewBox
            {
                Content = valueEng1,
                ScaleMode = ScaleMode.Uniform
            };

            // Sensor 2
            var valueEng2 = new ExtendedLabel
            {
                FontSize = GetIdealFontSize(3),
                Margin = new Thickness(5, -4),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            valueEng2.SetBinding(Label.TextProperty, "Engine2." + valueBinding);
            ViewBox valueBoxEng2 = new ViewBox
            {
                Content = valueEng2,
                ScaleMode = ScaleMode.Uniform,
            };

            // Sensor 3
            var valueEng3 = new ExtendedLabel
            {
                FontSize = GetIdealFontSize(3),
                Margin = new Thickness(5, -4),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            valueEng3.SetBinding(Label.TextProperty, "Engine3." + valueBinding);
            ViewBox valueBoxEng3 = new ViewBox
            {
                Content = valueEng3,
                ScaleMode = ScaleMode.Uniform
            };
            #endregion

            #region Add Backgrounds
            // Add Background color to even elements
            if (alternateRowBackground)
            {
                BoxView backgroundRow = new BoxView
                {
                    BackgroundColor = DarkGrayBackground,
                    HeightRequest = 25
                };

                grid.Children.Add(backgroundRow, 0, 0);
                // Spread over all 5 columns and 4 rows, behind the children added afterwards.
                Grid.SetColumnSpan(backgroundRow, 5);
                Grid.SetRowSpan(backgroundRow, 4);
            }
            #endregion

            #region Add Children

            // Add Children
            var engineLabelCont = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    nameBoxEng1
                }
            };

            grid.Children.Add(engineLabelCont, 2, 0);

            // Add dividers
            BoxView divider1 = new BoxView
            {
                BackgroundColor = LightGrayForeground,
                WidthRequest = 1,
                Margin = new Thickness(0, 10)
            };
            BoxView divider2 = new BoxView
            {
                BackgroundColor = LightGrayForeground,
                WidthRequest = 1,
                Margin = new Thickness(0, 10)
            };

            // The dividers occupy the Auto columns 1 and 3, spanning rows 1–2.
            grid.Children.Add(divider1, 1, 2, 1, 3);
            grid.Children.Add(divider2, 3, 4, 1, 3);
            // Columns 0, 2 and 4 hold engines 2, 3 and 1 in that order.
            grid.Children.Add(valueBoxEng2, 0, 2);
            grid.Children.Add(valueBoxEng3, 2, 2);
            grid.Children.Add(valueBoxEng1, 4, 2);
            #endregion

            return grid;
        }

        /// <summary>
        /// Four-engine row: seven columns, with star value columns at 0, 2, 4 and 6 and Auto
        /// divider columns between them. The unit header spans the right three columns.
        /// </summary>
        private Grid GenerateQuadEngineDataRow(OptionalSensors sensor, string labelText, string valueBinding, string valueUnitBinding, bool alternateRowBackground)
        {
            #region Setup
            // Outer Grid
            var grid = new Grid
            {
                BackgroundColor = Color.Black,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(6, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                }
            };
            #endregion

            #region Engine Unit Labels
            // Sensor Name Engine 1
            var nameEng1 = new ExtendedLabel
            {
                FontSize = 17,
                Margin = new Thickness(5, 0),
                ResizeTextMaxLines = 1,
                FontAttributes = FontAttributes.Bold,
                TextColor = LightGrayForeground,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            nameEng1.SetBinding(Label.TextProperty, valueUnitBinding);

            ViewBox nameBoxEng1 = new ViewBox
            {
                Content = nameEng1,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            #endregion

            #region Engine Value Labels
            // A horizontal margin of 2 instead of 5 leaves more width for four values side by
            // side.
            var valueEng1 = new ExtendedLabel
            {
                FontSize = GetIdealFontSize(4),
                Margin = new Thickness(2, -4),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            valueEng1.SetBinding(Label.TextProperty, "Engine1." + valueBinding);
            ViewBox valueBoxEng1 = new ViewBox
            {
                Content = valueEng1,
                ScaleMode = ScaleMode.Uniform
            };

            // Sensor 2
            var valueEng2 = new ExtendedLabel
            {
                FontSize = GetIdealFontSize(4),
                Margin = new Thickness(2, -4),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            valueEng2.SetBinding(Label.TextProperty, "Engine2." + valueBinding);
            ViewBox valueBoxEng2 = new ViewBox
            {
                Content = valueEng2,
                ScaleMode = ScaleMode.Uniform
            };

            // Sensor 3
            var valueEng3 = new ExtendedLabel
            {
                FontSize = GetIdealFontSize(4),
                Margin = new Thickness(2, -4),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            valueEng3.SetBinding(Label.TextProperty, "Engine3." + valueBinding);
            ViewBox valueBoxEng3 = new ViewBox
            {
                Content = valueEng3,
                ScaleMode = ScaleMode.Uniform
            };

            // Sensor 4
            var valueEng4 = new ExtendedLabel
            {
                FontSize = GetIdealFontSize(4),
                Margin = new Thickness(2, -4),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            valueEng4.SetBinding(Label.TextProperty, "Engine4." + valueBinding);
            ViewBox valueBoxEng4 = new ViewBox
            {
                Content = valueEng4,
                ScaleMode = ScaleMode.Uniform
            };

            #endregion

            #region Add Backgrounds
            // Add Background color to even elements
            if (alternateRowBackground)
            {
                BoxView backgroundRow = new BoxView
                {
                    BackgroundColor = DarkGrayBackground,
                    HeightRequest = 25
                };

                grid.Children.Add(backgroundRow, 0, 0);
                // Seven columns and four rows, so the shading covers the whole row.
                Grid.SetColumnSpan(backgroundRow, 7);
                Grid.SetRowSpan(backgroundRow, 4);
            }
            #endregion

            #region Add Children

            // Add dividers
            BoxView divider1 = new BoxView
            {
                BackgroundColor = LightGrayForeground,
                WidthRequest = 1,
                Margin = new Thickness(0, 10)
            };
            BoxView divider2 = new BoxView
            {
                BackgroundColor = LightGrayForeground,
                WidthRequest = 1,
                Margin = new Thickness(0, 10)
            };
            BoxView divider3 = new BoxView
            {
                BackgroundColor = LightGrayForeground,
                WidthRequest = 1,
                Margin = new Thickness(0, 10)
            };

            // Add Children
            grid.Children.Add(nameBoxEng1, 4, 0);

            Grid.SetColumnSpan(nameBoxEng1, 3);

            grid.Children.Add(divider1, 1, 2, 1, 3);
            grid.Children.Add(divider2, 3, 4, 1, 3);
            grid.Children.Add(divider3, 5, 6, 1, 3);
            // From left to right the values are engines 2, 4, 3 and 1, in columns 0, 2, 4 and 6.
            grid.Children.Add(valueBoxEng2, 0, 2);
            grid.Children.Add(valueBoxEng4, 2, 2);
            grid.Children.Add(valueBoxEng3, 4, 2);
            grid.Children.Add(valueBoxEng1, 6, 2);
            #endregion

            return grid;
        }

        /// <summary>
        /// Builds a two-column row of fuel remaining and speed, each with an icon and a unit label
        /// above its value. The fuel and speed values bind to view-model properties with no engine
        /// prefix.
        /// </summary>
        private Grid GenerateFuelSpeedDataRow(bool alternateRowBackground)
        {
            #region Setup
            // Outer Grid
            var grid = new Grid
            {
                BackgroundColor = Color.Black,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                }
            };
            #endregion

            #region Engine Unit Labels
            // Units labels for Fuel & Speed
            // Fuel
            var unitLabelFuel = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Source = "FuelGray.png",
                HeightRequest = 18,
                Margin = new Thickness(5, 2)
            };

            // Speed
            var unitLabelSpeed = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Source = "SpeedGray.png",
                HeightRequest = 18,
                Margin = new Thickness(5, 2)
            };

            // Fuel Used Value and Unit
            var fuelUnits = new ExtendedLabel
            {
                FontSize = 17,
                Margin = new Thickness(5, 0),
                ResizeTextMaxLines = 1,
                FontAttributes = FontAttributes.Bold,
                TextColor = LightGrayForeground,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            // A plain path on the view model, without an "Engine{n}." prefix.
            fuelUnits.SetBinding(Label.TextProperty, "VolumeUnitText");


            // Speed Value and Unit
            var speedUnits = new ExtendedLabel
            {
                FontSize = 17,
                Margin = new Thickness(5, 0),
                ResizeTextMaxLines = 1,
                FontAttributes = FontAttributes.Bold,
                TextColor = LightGrayForeground,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };
            speedUnits.SetBinding(Label.TextProperty, "SpeedUnitsText");
            #endregion

            #region Engine Value Labels
            var fuelValue = new ExtendedLabel
            {
                FontSize = GetIdealFontSize(2),
                ResizeTextMaxLines = 1,
                Margin = new Thickness(5, 0),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            // Fuel and speed values read view-model properties FuelRemaining and Speed directly,
            // not an engine's object.
            fuelValue.SetBinding(Label.TextProperty, "FuelRemaining");

            var speedValue = new ExtendedLabel
            {
                FontSize = GetIdealFontSize(2),
                Margin = new Thickness(5, 0),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["HandsetBoldFontStyle"] as Style
            };

            speedValue.SetBinding(Label.TextProperty, "Speed");
            #endregion

            #region Add Backgrounds
            // Add Background color to even elements
            if (alternateRowBackground)
            {
                BoxView backgroundRow = new BoxView
                {
                    BackgroundColor = DarkGrayBackground,
                    HeightRequest = 25
                };

                grid.Children.Add(backgroundRow, 0, 0);
                Grid.SetColumnSpan(backgroundRow, 3);
                // The shading covers 3 columns and both rows of this row's own grid.
                Grid.SetRowSpan(backgroundRow, 2);
            }
            #endregion

            #region Add Children
            // Each header pairs the icon with its unit label in a horizontal StackLayout, centred
            // in its column.
            StackLayout fuelValues = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    unitLabelFuel,
                    fuelUnits
                }
            };
            StackLayout speedValues = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    unitLabelSpeed,
                    speedUnits
                }
            };

            grid.Children.Add(fuelValues, 0, 0);
            grid.Children.Add(speedValues, 2, 0);

            // Unlike the engine rows, this divider has no margin, so it runs the full height of
            // both rows.
            BoxView divider = new BoxView
            {
                BackgroundColor = LightGrayForeground,
                WidthRequest = 1,
            };

            // Placed in the Auto column 1 and spread over both rows, so the header and value rows
            // share one line.
            grid.Children.Add(divider, 1, 0);
            Grid.SetRowSpan(divider, 2);

            // Fuel goes on the left in column 0 and speed on the right in column 2, under their
            // headers.
            grid.Children.Add(fuelValue, 0, 1);
            grid.Children.Add(speedValue, 2, 1);
            #endregion

            return grid;
        }

        /// <summary>
        /// Looks up a value font size from the engine count and _sensorRowCount; fewer rows and
        /// fewer engines give larger text. Example: 1 engine with 3 rows gives 100; 3 engines with
        /// 6 rows gives 65 on a tablet and 45 otherwise.
        /// </summary>
        private int GetIdealFontSize(int numberOfEngines)
        {
            switch (numberOfEngines)
            {
                case 1:
                    // Row counts of 0 or above 7 fall to the default, which is the same as the
                    // 7-row size.
                    switch (_sensorRowCount)
                    {
                        case 1: return 150;
                        case 2: return 130;
                        case 3: return 100;
                        case 4: return 80;
                        case 5: return 60;
                        case 6: return 50;
                        case 7: return 40;
                        default: return 40;
                    }
                // Two engines: 75 for 1–2 rows, falling to 40 at 7 or more. It is the same on
                // every device.
                case 2:
                    switch (_sensorRowCount)
                    {
                        case 1: return 75;
                        case 2: return 75;
                        case 3: return 73;
                        case 4: return 70;
                        case 5: return 60;
                        case 6: return 50;
                        case 7: return 40;
                        default: return 40;
                    }
                // For three and four engines a tablet gets a fixed 20 points more than other
                // devices at every row count.
                case 3:
                    switch (_sensorRowCount)
                    {
                        // They are the same indently by design.
                        case 1: return (Device.Idiom == TargetIdiom.Tablet) ? 70 : 50;
                        case 2: return (Device.Idiom == TargetIdiom.Tablet) ? 70 : 50;
                        case 3: return (Device.Idiom == TargetIdiom.Tablet) ? 70 : 50;
                        case 4: return (Device.Idiom == TargetIdiom.Tablet) ? 70 : 50;
                        case 5: return (Device.Idiom == TargetIdiom.Tablet) ? 67 : 47;
                        case 6: return (Device.Idiom == TargetIdiom.Tablet) ? 65 : 45;
                        case 7: return (Device.Idiom == TargetIdiom.Tablet) ? 60 : 40;
                        default: return (Device.Idiom == TargetIdiom.Tablet) ? 60 : 40;
                    }
                case 4:
                    switch (_sensorRowCount)
                    {
                        case 1: return (Device.Idiom == TargetIdiom.Tablet) ? 60 : 40;
                        case 2: return (Device.Idiom == TargetIdiom.Tablet) ? 60 : 40;
                        case 3: return (Device.Idiom == TargetIdiom.Tablet) ? 60 : 40;
                        case 4: return (Device.Idiom == TargetIdiom.Tablet) ? 60 : 40;
                        case 5: return (Device.Idiom == TargetIdiom.Tablet) ? 60 : 40;
                        case 6: return (Device.Idiom == TargetIdiom.Tablet) ? 58 : 38;
                        case 7: return (Device.Idiom == TargetIdiom.Tablet) ? 55 : 35;
                        default: return (Device.Idiom == TargetIdiom.Tablet) ? 55 : 35;
                    }
                // An engine count outside 1–4 gets 60 on a tablet and 40 otherwise.
                default: return (Device.Idiom == TargetIdiom.Tablet) ? 60 : 40;
            }
        }
        #endregion Content

        // Check Service
        private int CheckProfileForNumberOfEngines()
        {
            // Reads the current session from the profile service registered with
            // DependencyService.
            var session = DependencyService.Get<IProfileService>().CurrentSession;

            if (session != null)
            {
                int numberOfEngines = 0;
                // Adds one for each EngineNSeen flag that is true. Example: engines 1 and 3 seen
                // give 2, whatever gaps there are in the numbering.
                numberOfEngines = session.Engine1Seen ? numberOfEngines + 1 : numberOfEngines;
                numberOfEngines = session.Engine2Seen ? numberOfEngines + 1 : numberOfEngines;
                numberOfEngines = session.Engine3Seen ? numberOfEngines + 1 : numberOfEngines;
                numberOfEngines = session.Engine4Seen ? numberOfEngines + 1 : numberOfEngines;

                // No engine seen gives 1, so the result is never below 1 and never above 4.
                if(numberOfEngines <= 0)
                {
                    return 1;
                }
                else
                {
                    return numberOfEngines;
                }
            }
            else
            {
                // Without a session the view falls back to a single engine.
                return 1;
            }
        }

        /// <summary>
        /// The body is empty, so disposing the view releases nothing and changes no state.
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// Sends the named state ("PortraitState" or "LandscapeState") to both scroll containers.
        /// Each one shows or hides itself by the setters in its own group.
        /// </summary>
        private void OnOrientationChanged(string state)
        {
            // Reaches each ScrollView through the grid's Parent set in the constructor. If the
            // grid were moved to a non-ScrollView parent, the cast would throw
            // InvalidCastException.
            VisualStateManager.GoToState((ScrollView)_contentGrid.Parent, state);
            // GoToState returns false and changes nothing when the name matches no state in the
            // group.
            VisualStateManager.GoToState((ScrollView)_landscapeContentGrid.Parent, state);
        }
    }
}
