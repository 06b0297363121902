/*
 * Turns Bluetooth characteristic packets into per-engine readings for up to four engines and tells
 * listeners about them through the NewEngineData event. The constructor stores the channel and
 * data item lists, then Initialize fixes the engine count, builds one EngineData per engine and a
 * lookup from universal id to channel/data item pair. Each packet goes through UpdateEngineData,
 * FormatByUnitType and ParseAndFormatEngineData to get four gain-scaled values, then
 * ConvertToUnitType, then UpdateAllEngineData, which writes them onto EngineData properties by
 * name before RaiseEngineDataEvent decides which event to raise. Shared state carries across
 * packets: the unit flag kept current by a MessagingCenter subscription, three fuel-arrival flags,
 * the last saved runtime snapshot and the last active-engine count. UnsubscribeFromMessages
 * removes the subscription that Initialize registers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using MobileDiagnosticApp.Core.Contracts;

using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Core.Models.Enums;

using MobileDiagnosticApp.Core.Extensions;
using GenericDataAccess;
using GenericDataAccess.Profile;

namespace MobileDiagnosticApp.Core.Services.Helpers
{
    public class EngineDataHelper
    {
        #region Data_Definition

        public delegate void EngineDataChanged(object sender, EngineDataEventArgs e);
        /// <summary>
        /// Raised on the update path, inside the awaited call chain. Every event passes the
        /// helper's own _EngineData list rather than a copy, so a handler that keeps it will see
        /// later packets change it.
        /// </summary>
        public event EngineDataChanged NewEngineData;

        #region Units_Constants
        //1 L = 0.264172 US gallon
        private const double LITERS_TO_GALLONS = 0.264172;
        //1 L = 0.219969 UK gallon
        private const double LITERS_TO_UKGALLONS = 0.219969;
        //1 m = 3.2808399 ft
        private const double METER_TO_FEET = 3.2808399;
        //1 km = 0.62137119 mile (statute)
        private const double KILOMETER_TO_MILE = 0.62137119;
        //1 kPa = 0.145037738 psi
        private const double KPA_TO_PSI = 0.145037738;
        #endregion

        /// <summary>
        /// Channel descriptions from the caller, read only while BuildChannelTable runs.
        /// </summary>
        private List<BLECharacteristicInfo> _channels;
        /// <summary>
        /// Data item definitions, searched by UniversalId to find the item that describes each
        /// channel.
        /// </summary>
        private List<SmartCraftDataItem> _channelData;
        /// <summary>
        /// Keyed by the data item's UniversalId. A pair is added only when that id equals the
        /// channel ID, so the id read from a packet's first two bytes finds its pair directly.
        /// </summary>
        private Dictionary<uint, ChannelDataItemPair> _ChannelLookupTable;

        /// <summary>
        /// Fixed at 4. It sets how many EngineData objects exist and how many values per packet get
        /// stored.
        /// </summary>
        private int _EngineCount;
        /// <summary>
        /// Only ever set to STANDARD, which makes UpdateEngineData always run the unit conversion.
        /// </summary>
        private UnitType _UnitConversion;
        /// <summary>
        /// Index i holds the engine with EngineID i + 1. UpdateCurrentEngineHours and
        /// UpdateBoatProfile read indexes 0 to 3 directly.
        /// </summary>
        private List<EngineData> _EngineData;
        /// <summary>
        /// Active-engine count seen on the last bitmap packet; -1 until the first one arrives.
        /// </summary>
        private int _oldEngineCount;
        /// <summary>
        /// Runtimes as they were at the last profile save. Stays null until the first EngineRunTime
        /// packet.
        /// </summary>
        private List<double> _oldEngineRuntimeData;
        /// <summary>
        /// These three flags are set by CalculateFuelUpdate as each fuel channel arrives and are
        /// cleared together once a Fuel event is raised.
        /// </summary>
        private bool _receivedFuelBurnedTripA;
        private bool _receivedFuelFlowTotal;
        private bool _receivedFuelRemaining;
        /// <summary>
        /// Read from user settings at construction, then replaced whenever the units message
        /// arrives.
        /// </summary>
        private bool _isMetric;

        private IUserSettings _userSettings;
        private ActiveEngines _activeEngines;

        #endregion Data_Definition

        /// <summary>
        /// The lists are stored by reference. The lookup table is built once here, so items added
        /// to them later are never matched. Null lists leave the table empty, and every packet is
        /// then logged as channel not found.
        /// </summary>
        public EngineDataHelper(List<BLECharacteristicInfo> channels, List<SmartCraftDataItem> dataitems)
        {
            _channels = channels;
            _channelData = dataitems;
            _userSettings = DependencyService.Get<IUserSettings>();
            _isMetric = _userSettings.IsMetric;
            Initialize();
        }

        /// <summary>
        /// After this call _isMetric keeps its last value, and unit changes no longer reach this
        /// instance.
        /// </summary>
        public void UnsubscribeFromMessages()
        {
            Xamarin.Forms.MessagingCenter.Unsubscribe<UserSettings, bool>(this, UserSettings.Messages.UnitsOfMeasureUpdated);
        }

        /// <summary>
        /// Returns the live list, so a caller's changes to it alter the helper's own state.
        /// </summary>
        public List<EngineData> GetCurrentEngineData()
        {
            return _EngineData;
        }

        /// <summary>
        /// The order matters: GetEngineSettings must set _EngineCount before BuildDataStore uses it
        /// to size the engine list.
        /// </summary>
        private void Initialize()
        {
            _EngineCount = 4;
            _UnitConversion = UnitType.STANDARD;
            _oldEngineCount = -1;

            // Unsubscribing first keeps this instance from holding two subscriptions to the same
            // message.
            Xamarin.Forms.MessagingCenter.Unsubscribe<UserSettings, bool>(this, UserSettings.Messages.UnitsOfMeasureUpdated);
            Xamarin.Forms.MessagingCenter.Subscribe<UserSettings, bool>(this, UserSettings.Messages.UnitsOfMeasureUpdated, (sender, arg) =>
            {
                // Only the flag changes. Values already stored stay in their old units, and the
                // new setting applies from the next packet.
                UnitOfMeasureSettingChanged(arg);
            });

            GetEngineSettings();
            BuildDataStore();
            BuildChannelTable();
            _activeEngines = new ActiveEngines();
        }

        private void UnitOfMeasureSettingChanged(bool isMetric)
        {
            _isMetric = isMetric;
        }

        private void GetEngineSettings()
        {
            _EngineCount = 4;
        }

        /// <summary>
        /// Creates engines with EngineID 1 to 4, the ids that GetEngineData and UpdateAllEngineData
        /// look up.
        /// </summary>
        private void BuildDataStore()
        {
            _EngineData = new List<EngineData>();
            for (var i = 0; i < _EngineCount; i++)
            {
                var ed = new EngineData() { EngineID = (i + 1) };
                _EngineData.Add(ed);
            }
        }

        private void BuildChannelTable()
        {
            try
            {
                _ChannelLookupTable = new Dictionary<uint, ChannelDataItemPair>();

                // If either list is null the table stays empty, and no packet will ever be
                // recognised.
                if (_channels != null && _channelData != null)
                {
                    for (var i = 0; i < _channels.Count; i++)
                    {
                        var cpair = new ChannelDataItemPair();
                        cpair.Channel = _channels[i];

                        //Get the Channel matching SmartCraft dataItem
                        var scdi = GetSCDataitembyID(_channels[i].ID);
                        // A channel with no matching data item gets no entry. A duplicate
                        // UniversalId throws, and the catch ends the whole table build; channels
                        // after that one get no entry.
                        if (scdi != null)
                        {
                            cpair.SCDataItem = scdi;
                            _ChannelLookupTable.Add(cpair.SCDataItem.UniversalId, cpair);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged at Info level. The table keeps the entries added
                // before the exception.
                SystemLog.Instance.Info(ex.Message);
            }
            
        }

        /// <summary>
        /// Returns the first item whose UniversalId equals the channel ID, or null if none matches
        /// or the list is null.
        /// </summary>
        private SmartCraftDataItem GetSCDataitembyID(uint id)
        {
            if (_channelData != null)
            {
                return (from sc in _channelData
                        where sc.UniversalId == id
                        select sc).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Packets that fail BluetoothHelper.CheckData are dropped without a log entry. Unknown
        /// channels are logged twice, once in FormatByUnitType and once here.
        /// </summary>
        public async Task UpdateEngineData(BLECharacteristicData bcd)
        {
            if (BluetoothHelper.CheckData(bcd))
            {
                var formatData = FormatByUnitType(bcd);
                if(formatData != null)
                {
                    var tchannelData = formatData.Item1;
                    // _UnitConversion is set to STANDARD in Initialize and never changed here, so
                    // every reading goes through ConvertToUnitType.
                    if (_UnitConversion == UnitType.STANDARD)
                    {
                        tchannelData = ConvertToUnitType(formatData);
                    }
                    // The converted values are paired with the same data item, because
                    // UpdateAllEngineData needs the item's Name to choose the property and channel
                    // type.
                    await UpdateAllEngineData(new Tuple<ChannelData, SmartCraftDataItem>(tchannelData, formatData.Item2));

                }
                else
                {
                    SystemLog.Instance.Warn("UpdateEngineData: tdata == null");
                }
            }
        }

        /// <summary>
        /// Returns null when the packet's channel ID has no entry in the lookup table.
        /// </summary>
        private Tuple<ChannelData, SmartCraftDataItem> FormatByUnitType(BLECharacteristicData bcd)
        {
            //Channel
            var raw_text = BluetoothHelper.ByteArrayToHexString(bcd.Data);
            var channelId = GetChannelID(raw_text);
            SystemLog.Instance.Debug($"ChannelID [{channelId}]");
            

            if (_ChannelLookupTable.ContainsKey(channelId))
            {
                var item = _ChannelLookupTable[channelId].SCDataItem;
                // Item1 holds the gain-scaled values, still in the device's units, and Item2 holds
                // the describing data item.
                return new Tuple<ChannelData, SmartCraftDataItem>(ParseAndFormatEngineData(bcd.Data, item), item);
            }
            
            SystemLog.Instance.Wtf($"ChannelNotFound with ID: {channelId}");
            return null;
        }

        /// <summary>
        /// Only ConvertedData is filled: ChannelID, RawDataString and RawDataDouble are left at
        /// their defaults. The list ends up with either zero or four values.
        /// </summary>
        private ChannelData ParseAndFormatEngineData(byte[] data, SmartCraftDataItem item)
        {
            ChannelData retChannelData = new ChannelData();

            // Payload layout: two bytes of channel id, then four values of this size back to back,
            // one per engine. A 2-byte type reads bytes 2-3, 4-5, 6-7 and 8-9.
            int size = BluetoothHelper.GetDataItemTypeSize(item.Type);
            int start = 2;
            // The first slice is taken before the size check, so a size of 0 yields an empty
            // ChannelData with no values and no engine gets updated.
            var seg = Extensions.Extensions.Slice(data, start, start + size);
            if (size > 0)
            {
                    // Universal id 10000 carries the active-engine bitmap, not per-engine
                    // readings, so it updates _activeEngines and returns no converted values.
                    if (item.UniversalId == 10000)
                    {
                    //Active Engines
                    	GetActiveEngines(data, item);
                    }
                    else
                    {
                        //1
                        double convertedValue = BluetoothHelper.ConvertBytesToDataItemType(seg, item);
                        // Gain scales the raw integer into engineering units; a raw 1234 with gain
                        // 0.1 becomes 123.4 before any unit conversion.
                        convertedValue = convertedValue * item.Gain;
                        retChannelData.ConvertedData.Add(convertedValue);

                        //2
                        start = start + size;
                        seg = Extensions.Extensions.Slice(data, start, start + size);
                        convertedValue = BluetoothHelper.ConvertBytesToDataItemType(seg, item);
                        convertedValue = convertedValue * item.Gain;
                        retChannelData.ConvertedData.Add(convertedValue);

                        //3
                        start = start + size;
                        seg = Extensions.Extensions.Slice(data, start, start + size);
                        convertedValue = BluetoothHelper.ConvertBytesToDataItemType(seg, item);
                        convertedValue = convertedValue * item.Gain;
                        retChannelData.ConvertedData.Add(convertedValue);

                        //4
                        start = start + size;
                        seg = Extensions.Extensions.Slice(data, start, start + size);

                        convertedValue = BluetoothHelper.ConvertBytesToDataItemType(seg, item);
                        convertedValue = convertedValue * item.Gain;
                        retChannelData.ConvertedData.Add(convertedValue);
                    }
                
            }

            return retChannelData;
        }

        /// <summary>
        /// A hex string shorter than four characters makes Substring throw. A packet therefore
        /// needs at least the two id bytes.
        /// </summary>
        private uint GetChannelID(string raw)
        {
            
            // The id is the first two bytes, read from the first four hex digits; "0A1B..." gives
            // channel 0x0A1B = 2587.
            return Convert.ToUInt16(raw.Substring(0, 4), 16);
        }

        /// <summary>
        /// Values are changed only when _isMetric is false. In metric mode the device's units are
        /// returned as they are.
        /// </summary>
        private ChannelData ConvertToUnitType(Tuple<ChannelData, SmartCraftDataItem> tdata)
        {
            // The Units string of the data item picks the conversion. Unknown strings become NA
            // and pass through unchanged.
            var uType = GetUnitType(tdata.Item2.Units);
            ChannelData orig = tdata.Item1;
            // The clone shares the same ConvertedData list as orig, so the writes below replace
            // the values in place and orig sees them too. Each loop reads index i before writing
            // index i, so the result is still right.
            ChannelData converted = CloneChannelData(orig);

            switch (uType)
            {
                case SmartCraftUnitTypes.kPa:
                    if (!_isMetric)
                    {
                        for (var i = 0; i < orig.ConvertedData.Count; i++)
                        {
                            // For example, 100 kPa becomes 14.50 psi.
                            double psi = orig.ConvertedData[i] * KPA_TO_PSI;
                            converted.ConvertedData[i] = psi;
                        }
                    }
                    break;
                case SmartCraftUnitTypes.liters:
                case SmartCraftUnitTypes.litershour:
                    if (!_isMetric)
                    {
                        for (var i = 0; i < orig.ConvertedData.Count; i++)
                        {
                            // Volume and flow go to US or UK gallons by the user's selection; 100
                            // L gives 26.42 US gal or 22.00 UK gal.
                            double conv_value = orig.ConvertedData[i] * ((_userSettings.UnitsOfMeasureSelection == UnitsOfMeasure.Imperial) ? LITERS_TO_GALLONS : LITERS_TO_UKGALLONS);
                            converted.ConvertedData[i] = conv_value;
                        }
                    }
                    break;
                case SmartCraftUnitTypes.degreesC:
                    if (!_isMetric)
                    {
                        for (var i = 0; i < orig.ConvertedData.Count; i++)
                        {
                            // Example: 90 °C becomes 1.8 × 90 + 32 = 194 °F.
                            double convTemp = ConvertCelsiusToFahrenheit(orig.ConvertedData[i]);
                            converted.ConvertedData[i] = convTemp;
                        }
                    }
                    break;
                case SmartCraftUnitTypes.meters:
                    if (!_isMetric)
                    {
                        for (var i = 0; i < orig.ConvertedData.Count; i++)
                        {
                            // For example, 10 m becomes 32.81 ft.
                            double convFeet = orig.ConvertedData[i] * METER_TO_FEET;
                            converted.ConvertedData[i] = convFeet;
                        }
                    }
                    break;
                case SmartCraftUnitTypes.kmhour:
                    if (!_isMetric)
                    {
                        for (var i = 0; i < orig.ConvertedData.Count; i++)
                        {
                            // For example, 100 km/h becomes 62.14 mph.
                            double convMph = orig.ConvertedData[i] * KILOMETER_TO_MILE;
                            converted.ConvertedData[i] = convMph;
                        }
                    }
                    break;
                // Unitless, rpm and enumerated values need no conversion in either unit system.
                case SmartCraftUnitTypes.NA:
                    break;
                case SmartCraftUnitTypes.revsminute:
                    break;
                case SmartCraftUnitTypes.enumerated:
                    break;
                default:
                    break;
            }

            return converted;
        }

        /// <summary>
        /// The new object copies the scalar fields but points at the same ConvertedData list.
        /// ConvertToUnitType depends on that for its in-place writes.
        /// </summary>
        private ChannelData CloneChannelData(ChannelData orig)
        {
            return new ChannelData()
            {
                ChannelID = orig.ChannelID,
                RawDataString = orig.RawDataString,
                RawDataDouble = orig.RawDataDouble,
                ConvertedData = orig.ConvertedData
            };
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here, so a unit string whose case differs from the enum
        /// name falls back to NA.
        /// </summary>
        private SmartCraftUnitTypes GetUnitType(string name)
        {
            // Unit strings are mapped onto enum names by removing slashes and spaces, so
            // "liters/hour" matches litershour. Anything that does not parse falls back to NA and
            // is left unconverted.
            string input = name.Replace("/", "");
            input = input.Replace(" ", "");
            try
            {
                return (SmartCraftUnitTypes)Enum.Parse(typeof(SmartCraftUnitTypes), input);
            }
            catch (Exception ex)
            {

            }
            return SmartCraftUnitTypes.NA;
        }

        /// <summary>
        /// The same stripped name serves three purposes: picking the channel type, naming the
        /// EngineData property to set, and feeding the fuel-flag checks.
        /// </summary>
        private async Task UpdateAllEngineData(Tuple<ChannelData, SmartCraftDataItem> tdata)
        {
            string prop = tdata.Item2.Name;
            // The data item name, with spaces removed, must match both a case in GetCurrentChannel
            // and an EngineData property name for the value to be stored.
            prop = prop.Replace(" ", "");
            EngineChannelType type = GetCurrentChannel(prop);

            //check engine count
            int engid = 1;
            // Values are given to engines 1 to 4 in order. Any value beyond _EngineCount is
            // skipped.
            foreach (var val in tdata.Item1.ConvertedData)
            {
                // The counter advances only inside the check, so once it passes _EngineCount every
                // later value is skipped.
                if (_EngineCount >= engid)
                {
                    // This calls the private per-engine overload, not the public packet handler.
                    UpdateEngineData(engid, prop, val);
                    engid++;
                }
            }
            // The event is raised after all four engines are updated, so listeners see one
            // consistent snapshot per packet.
            await RaiseEngineDataEvent(type, prop);
        }

        /// <summary>
        /// Matching is exact and case-sensitive on the name with spaces removed. A few names share
        /// a type, such as ThrottlePosition and TPS%, or FuelBurnedTripA and FuelBurnedCurrent.
        /// </summary>
        private EngineChannelType GetCurrentChannel(string prop)
        {
            switch (prop)
            {
                case "RPM":
                    return EngineChannelType.RPM;
                case "ActualGear":
                    return EngineChannelType.ActualGear;
                case "ManifoldPressure":
                    return EngineChannelType.ManifoldPressure;
                case "FuelFlowTotal":
                    return EngineChannelType.FuelFlowTotal;
                case "FuelPressure":
                    return EngineChannelType.FuelPressure;
                case "ManifoldVacuum":
                    return EngineChannelType.ManifoldVacuum;
                case "PitotBoatSpeed":
                    return EngineChannelType.PitotSpeed;
                case "PaddleWheelBoatSpeed":
                    return EngineChannelType.PaddleSpeed;
                case "EngineTrimPosition":
                    return EngineChannelType.TrimPosition;
                case "SteeringPosition":
                    return EngineChannelType.SteeringPosition;
                case "ThrottlePosition":
                case "TPS%":
                    return EngineChannelType.ThrottlePosition;
                case "PercentLoad":
                    return EngineChannelType.PercentLoad;
                case "Guardian":
                case "GuardianCause":
                    return EngineChannelType.Guardian;
                case "HornOn":
                    return EngineChannelType.HornOn;
                case "MIL":
                    return EngineChannelType.MIL;
                case "EngineState":
                    return EngineChannelType.EngineState;
                case "PowerLimitSetpointLatched":
                    return EngineChannelType.PowerSetPoint;
                case "GearPressure":
                    return EngineChannelType.GearPressure;
                case "GearTemperature":
                    return EngineChannelType.GearTemperature;
                case "IntakeManifoldTemperature":
                    return EngineChannelType.ManifoldTemp;
                case "EngineRunTime":
                    return EngineChannelType.EngineRunTime;
                case "Break-inTimeRequired":
                    return EngineChannelType.BreakInTimeReq;
                case "AccumulatedBreak-inTime":
                    return EngineChannelType.AccumBreakInTime;
                case "FuelLevel1":
                    return EngineChannelType.FuelLevel1;
                case "FuelLevel2":
                    return EngineChannelType.FuelLevel2;
                case "OilLevel":
                    return EngineChannelType.OilLevel;
                case "Voltage":
                    return EngineChannelType.Voltage;
                case "StarboardCoolantTemp":
                    return EngineChannelType.StarboardCoolantTemp;
                case "EngineRunTimePerm":
                    return EngineChannelType.EngineRunTimePerm;
                case "FuelBurnedTripA":
                case "FuelBurnedCurrent":
                    return EngineChannelType.Fuel;
                case "FuelRemaining":
                    return EngineChannelType.FuelRemaining;
                // The event follows the data item name, while the bitmap parse in
                // ParseAndFormatEngineData follows universal id 10000. The bitmap is only reported
                // when that item is also named ActiveEngines.
                case "ActiveEngines":
                    return EngineChannelType.ActiveEngines;
                case "OilPressure":
                    return EngineChannelType.OilPressure;
                case "OilTemperature":
                    return EngineChannelType.OilTemperature;
                case "BlockPressure":
                    return EngineChannelType.BlockPressure;
                // SeawaterTemperature and SeaWaterTemperature differ only in case, so they map to
                // two separate channel types.
                case "SeawaterTemperature":
                    return EngineChannelType.SeawaterTemperature;
                case "StbdEMCT":
                    return EngineChannelType.StbdEMCT;
                case "PortEMCT":
                    return EngineChannelType.PortEMCT;
                case "BaroPress":
                    return EngineChannelType.BaroPress;
                case "Depth":
                    return EngineChannelType.Depth;
                case "PortCoolantTemp":
                    return EngineChannelType.PortCoolantTemp;
                case "SeaWaterTemperature":
                    return EngineChannelType.SeaWaterTemp;
                case "RevLimit":
                    return EngineChannelType.RevLimit;
                // A Misc name still has its values stored on the engines by UpdateAllEngineData,
                // but RaiseEngineDataEvent raises no event for it.
                default:
                    SystemLog.Instance.Error("***FYI: Channel type not defined set to misc: " + prop);
                    return EngineChannelType.Misc;
            }
        }

        /// <summary>
        /// Fuel, EngineRunTime and ActiveEngines each take their own path. Every other mapped type
        /// raises one event named by its channel type.
        /// </summary>
        private async Task RaiseEngineDataEvent(EngineChannelType type, string prop)
        {
            switch (type)
            {
                case EngineChannelType.Fuel:
                    // Fuel-burned channels raise no event of their own. They only feed the
                    // combined fuel check.
                    await CalculateFuelUpdate(prop);
                    break;
                case EngineChannelType.EngineRunTime:
                    UpdateCurrentEngineHours();
                    // This raises a second EngineRunTime event whenever UpdateCurrentEngineHours
                    // also raised one.
                    NewEngineData(this, new EngineDataEventArgs()
                    {
                        Data = _EngineData,
                        ActiveEngines = _activeEngines,
                        Channel = EngineChannelType.EngineRunTime
                    });
                    break;

                case EngineChannelType.ActiveEngines:
                    // The bitmap was already parsed into _activeEngines while the packet was
                    // decoded, so only the change check is left to do.
                    CheckActiveEngines();
                    break;
                case EngineChannelType.Misc:
                    break;
                default:
                    NewEngineData(this, new EngineDataEventArgs()
                    {
                        Data = _EngineData,
                        ActiveEngines = _activeEngines,
                        Channel = type
                    });
                    // These two channels raise their own event first, then count towards the
                    // combined Fuel event.
                    if (type == EngineChannelType.FuelFlowTotal || type == EngineChannelType.FuelRemaining)
                    {
                        await CalculateFuelUpdate(prop);
                    }
                    break;
            }
        }

        /// <summary>
        /// Arrival order doesn't matter, and repeats of one channel don't count twice.
        /// FuelBurnedCurrent reaches this method but sets no flag. The Fuel event leaves
        /// ActiveEngines unset.
        /// </summary>
        private async Task CalculateFuelUpdate(string prop)
        {
            // A fuel event fires only after all three fuel channels have arrived since the last
            // one, and then the flags are cleared. FuelFlowTotal and FuelRemaining keep channel
            // types of their own and come here after their own event.
            if (String.Equals(prop, "FuelBurnedTripA"))
            {
                _receivedFuelBurnedTripA = true;
            }
            if (String.Equals(prop, "FuelFlowTotal"))
            {
                _receivedFuelFlowTotal = true;
            }
            if (String.Equals(prop, "FuelRemaining"))
            {
                _receivedFuelRemaining = true;
            }

            if (_receivedFuelBurnedTripA && _receivedFuelFlowTotal && (_receivedFuelRemaining))
            {
                NewEngineData(this, new EngineDataEventArgs()
                {
                    Data = _EngineData,
                    Channel = EngineChannelType.Fuel
                });
                _receivedFuelBurnedTripA = _receivedFuelFlowTotal =  _receivedFuelRemaining = false;
            }
        }

        /// <summary>
        /// An id outside 1 to 4 finds no engine, and the value is dropped.
        /// </summary>
        private void UpdateEngineData(int id, string prop, double data)
        {
            var ed = GetEngineData(id);
            if (ed != null)
            {
                // The property is looked up by name on every value. An unknown name leaves the
                // engine unchanged, and a property that is not a double makes SetValue throw.
                PropertyInfo propInfo = typeof(EngineData).GetTypeInfo().DeclaredProperties.FirstOrDefault(item => item.Name == prop);
                propInfo?.SetValue(ed, data);
            }
        }

        /// <summary>
        /// Saves runtimes to the boat profile and raises an event only when some engine's runtime
        /// has moved past the last saved value.
        /// </summary>
        private void UpdateCurrentEngineHours()
        {
            bool dataChange = false;

            //first time set up
            if (_oldEngineRuntimeData != null)
            {
                // The loop assumes exactly four engines, matching _EngineCount and the old
                // snapshot built by UpdateOldData.
                for (int i = 0; i < 4; i++)
                {
                    double old = _oldEngineRuntimeData[i];
                    double newRunTime = _EngineData[i].EngineRunTime;
                    // Runtime changes smaller than 0.1 do not count; from 12.0 the profile is next
                    // saved above 12.1. The first call always saves.
                    double threshold = old + .1;
                    if (newRunTime > threshold)
                    {
                        dataChange = true;
                        break;
                    }
                }
            }
            else
            {
                // With no snapshot yet, the first runtime packet always counts as a change.
                dataChange = true;
            }
            
            

            if (dataChange)
            {
                // The snapshot is taken before saving, so later comparisons measure from the
                // values just written to the profile.
                UpdateOldData();
                UpdateBoatProfile();
                NewEngineData(this, new EngineDataEventArgs()
                {
                    Data = _EngineData,
                    ActiveEngines = _activeEngines,
                    Channel = EngineChannelType.EngineRunTime
                });
                
            }
        }

        /// <summary>
        /// Builds a new list each time, one runtime per engine in _EngineData order.
        /// </summary>
        private void UpdateOldData()
        {
            _oldEngineRuntimeData = new List<double>();
            foreach (var engine in _EngineData)
            {
                _oldEngineRuntimeData.Add(engine.EngineRunTime);
            }
        }

        private void CheckActiveEngines()
        {
            bool update = false;
            // Listeners are notified and the session is updated only when the active-engine count
            // changes, not on every packet. The first packet always qualifies because
            // _oldEngineCount starts at -1.
            if (_oldEngineCount != _activeEngines.Count)
            {
                update = true;
            }
            // The count is recorded before the notification is tried. If the event or the session
            // update then throws, the same count is not retried on later packets.
            _oldEngineCount = _activeEngines.Count;
            if (update)
            {
                try
                {
                    SystemLog.Instance.Debug("ActiveEngines Updated ");
                    NewEngineData(this, new EngineDataEventArgs()
                    {
                        Data = _EngineData,
                        ActiveEngines = _activeEngines,
                        Channel = EngineChannelType.ActiveEngines
                    });
                    // Passes the four flags in engine order to the current profile session.
                    DependencyService.Get<IProfileService>().CurrentSession.SetEnginesSeen(_activeEngines.Engine1,
                        _activeEngines.Engine2,
                        _activeEngines.Engine3,
                        _activeEngines.Engine4);
                }
                catch (Exception ex)
                {
                    // Failures here are swallowed without logging.
                    var s = ex.Message.ToString();
                }

            }
        }

        /// <summary>
        /// Passes the four engine runtimes to the profile service in engine order. Any exception is
        /// ignored, and the snapshot has already moved on.
        /// </summary>
        private void UpdateBoatProfile()
        {
            try
            {
                DependencyService.Get<IProfileService>().SetRuntimes(_EngineData[0].EngineRunTime,
                    _EngineData[1].EngineRunTime,
                    _EngineData[2].EngineRunTime,
                    _EngineData[3].EngineRunTime
                );
                SystemLog.Instance.Debug("Boat Profile updated:Runtime");
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns null when no engine has that id.
        /// </summary>
        private EngineData GetEngineData(int id)
        {
            return (from e in _EngineData
                    where e.EngineID == id
                    select e).FirstOrDefault();
        }

        private double ConvertCelsiusToFahrenheit(double c)
        {
            return ((1.8 * c) + 32);
        }

        #region ActiveEngines Methods
        /// <summary>
        /// Called from ParseAndFormatEngineData for universal id 10000. Packets of any length other
        /// than 3 bytes are passed to FormatUserVar whole, and any exception is logged and leaves
        /// the flags as they were.
        /// </summary>
        public void GetActiveEngines(byte[] data, SmartCraftDataItem item)
        {
            if (item != null)
            {
                try
                {
                    // A 3-byte packet is the 2-byte id plus one flag byte, so only the flag byte
                    // is passed on for formatting.
                    if (data.Length == 3)
                    {
                        data = data.Slice(2, data.Length);
                        
                    }
                    string parsedVal = BluetoothHelper.FormatUserVar(data, item);
                    GetActiveEnginesCount(parsedVal);
                }
                catch (Exception ex)
                {
                    SystemLog.Instance.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Unlike GetActiveEngineCount, this method updates the shared _activeEngines object in
        /// place, which CheckActiveEngines then reads.
        /// </summary>
        private void GetActiveEnginesCount(string active)
        {
            if (_activeEngines == null)
            {
                _activeEngines = new ActiveEngines();
            }
            // The formatted value is expected to contain pairs like "1=1, 2=0"; each engine is set
            // to true or false on every packet.
            if (active.Contains("1=1"))
            {
                _activeEngines.Engine1 = true;
            }
            else
            {
                _activeEngines.Engine1 = false;
            }
            if (active.Contains("2=1"))
            {
                _activeEngines.Engine2 = true;
            }
            else
            {
                _activeEngines.Engine2 = false;
            }

            if (active.Contains("3=1"))
            {
                _activeEngines.Engine3 = true;
            }
            else
            {
                _activeEngines.Engine3 = false;
            }
            if (active.Contains("4=1"))
            {
                _activeEngines.Engine4 = true;
            }
            else
            {
                _activeEngines.Engine4 = false;
            }
        }

        /// <summary>
        /// Builds a new ActiveEngines from the same text format and sets only the engines marked 1.
        /// The others keep whatever values a new object has.
        /// </summary>
        public static ActiveEngines GetActiveEngineCount(string active)
        {
            var retEnginesActives = new ActiveEngines();

            //1=1, 2=1, 3=0, 4=0
            int total = 0;
            if (active.Contains("1=1"))
            {
                // total is a digit-per-engine code, for example 1100 for engines 1 and 2, but it
                // is not returned.
                total += 1000;
                retEnginesActives.Engine1 = true;
            }
            if (active.Contains("2=1"))
            {
                total += 100;
                retEnginesActives.Engine2 = true;
            }

            if (active.Contains("3=1"))
            {
                total += 10;
                retEnginesActives.Engine3 = true;
            }
            if (active.Contains("4=1")) {
                total++;
                retEnginesActives.Engine4 = true;
            }
    

            return retEnginesActives;
        }

        /// <summary>
        /// Same text match as GetActiveEngineCount, but it fills a ChangedEngines object and sets
        /// only the engines marked 1.
        /// </summary>
        public static ChangedEngines GetChangedEngines(string data)
        {
            var retEngines = new ChangedEngines();

            //1=1, 2=1, 3=0, 4=0
            if (data.Contains("1=1"))
            {
                retEngines.Engine1 = true;
            }
            if (data.Contains("2=1"))
            {
                retEngines.Engine2 = true;
            }

            if (data.Contains("3=1"))
            {
                retEngines.Engine3 = true;
            }
            if (data.Contains("4=1"))
            {
                retEngines.Engine4 = true;
            }

            return retEngines;
        }

        /// <summary>
        /// Only writes a debug log entry. No engine data or fuel flags change.
        /// </summary>
        public async Task ResetFuelBurned()
        {
            SystemLog.Instance.Debug("TotalFuelBurned Reset");
        }

        #endregion ActiveEngines Methods

        #region AsyncWork

        /// <summary>
        /// UniversalId and the int id are compared as numbers, so a negative id never matches. The
        /// first match is returned, or null if none.
        /// </summary>
        public static async Task<SmartCraftDataItem> GetSCItemByID(SmartCraftData data, int id)
        {
            if (data == null)
            {
                SystemLog.Instance.Info("EngineDataHelper.GetSCItemByID SmartCraftData data parameter is null. Trying to get universal data items again.");
                // A null data set is fetched again from the device data service before searching.
                // If that also returns null, the query throws.
                data = await DependencyService.Get<IDeviceDataService>().GetUniversalDataItems();
            }

            return (from di in data.DataItems
                    where di.UniversalId == id
                    select di).FirstOrDefault();
        }

        #endregion
    }
}
