/*
 * Decodes BLE indication packets from a wireless module into display text and stored log records.
 * ProcessCommand checks the page byte at the start of each packet and remembers the command from
 * page 0. It passes every page to ParseCommand, which switches on that command. Fixed-size replies
 * are decoded at once. Long replies such as logs, IDs and serial numbers are gathered across pages
 * in static fields, returning "more" until the declared length is reached. Finished fault and RPM
 * band logs go through FormatModuleData into the profile service and raise OnLogCompleted, while
 * start logs come back as text.
 */
using GenericDataAccess;
using GenericDataAccess.Profile;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Extensions;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Core.Models.Faults;
using System;
using System.Text;
using System.Timers;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;

namespace MobileDiagnosticApp.Core.Services.Helpers
{
    /// <summary>
    /// All fields and methods are static, and the reassembly fields below are shared by
    /// ParseCommand, GetIDSerialNumber and GetDefaultPageData, so only one multi-page reply can be
    /// assembled at a time.
    /// </summary>
    public class ModuleDataHelper
    {
        /// <summary>
        /// True on big-endian hosts; PrintHexData reverses each value's bytes before printing when
        /// this is set.
        /// </summary>
        private static readonly bool _isBigEndian = BitConverter.IsLittleEndian == false;
        /// <summary>
        /// Chooses the formatter in PrintStartLog and PrintRPMBandLog: true prints raw hex bytes,
        /// false prints gain-scaled values with units.
        /// </summary>
        private static bool _isRawValue = false;
        /// <summary>
        /// Carries the 1-based engine position taken from the lowest set bit of the engine byte (0
        /// if none), and whether the finished log was a fault log (true) or an RPM band log
        /// (false).
        /// </summary>
        public class LogCompletedEventArgs : EventArgs
        {
            public int Engine { get; set; }
            public bool IsFaultLog { get; set; }

            public LogCompletedEventArgs(int engine, bool isFaultLog)
            {
                Engine = engine;
                IsFaultLog = isFaultLog;
            }
        }
        public delegate void LogCompletedEvent(object source, LogCompletedEventArgs e);
        /// <summary>
        /// Raised by FormatModuleData with a null source after a downloaded fault or RPM band log
        /// has been stored; start logs do not raise it.
        /// </summary>
        public static event LogCompletedEvent OnLogCompleted;

        private const int SOFTWARE_ID_LENGTH = 13;
        private const int ENGINE_SERIAL_NUMBER_LENGTH = 12;
        private const int MAJOR_VERSION_LENGTH = 1;
        private const int MINOR_VERSION_LENGTH = 1;
        /// <summary>
        /// 27 bytes in order: two version bytes, a 13-byte software ID and a 12-byte engine serial
        /// number; entries of fault and start logs begin right after it.
        /// </summary>
        private const int LOG_HEADER_LENGTH = SOFTWARE_ID_LENGTH + 2 * MAJOR_VERSION_LENGTH + ENGINE_SERIAL_NUMBER_LENGTH;
        /// <summary>
        /// Whole universal entry including its leading type byte 0x01 and trailing runtime.
        /// </summary>
        private const int UNIVERSAL_FAULT_ENTRY_SIZE = 12;
        /// <summary>
        /// Whole legacy entry including its leading type byte 0x02 and trailing runtime.
        /// </summary>
        private const int LEGACY_FAULT_ENTRY_SIZE = 7;

        private delegate string FaultLogFormatter(byte[] data);
        /// <summary>
        /// Takes the data item that describes the bytes and returns their display text;
        /// PrintHexData and PrintEngineeringData both fit it.
        /// </summary>
        private delegate string ModuleDataFormatter(SmartCraftDataItem di, byte[] data);
        /// <summary>
        /// Returned up through ProcessCommand when a page is out of order or a declared length does
        /// not match the bytes received.
        /// </summary>
        private static string COMMAND_ERROR = "commanderror";

        /// <summary>
        /// Payload byte count declared by the first page of a multi-page reply; later pages are
        /// appended to _indicationData until its count reaches this value.
        /// </summary>
        private static ushort _length;
        /// <summary>
        /// Payload bytes with page and header bytes stripped; each first page replaces it with a
        /// new list.
        /// </summary>
        private static List<byte> _indicationData;
        /// <summary>
        /// Engine bitfield from the first page of a log download, read by FormatModuleData once all
        /// pages are in.
        /// </summary>
        private static byte _engine;

        /// <summary>
        /// Page number of the last accepted packet; ParseCommand and GetIDSerialNumber read it to
        /// tell a first page from a continuation.
        /// </summary>
        private static byte _currentPage;
        /// <summary>
        /// Set only from byte 1 of page 0, because continuation pages carry no command byte.
        /// </summary>
        private static ModuleCommands _currentCommand;

        /// <summary>
        /// Each packet starts with a page byte; page 0 also carries the command at index 1, and
        /// that command is reused for the pages that follow. An empty packet returns an empty
        /// string and leaves all state as it was. Example: pages 0, 1, 2 are accepted in turn. A
        /// page 0 arriving mid-transfer restarts with a new command, while pages 0 then 2 return
        /// COMMAND_ERROR.
        /// </summary>
        public static string ProcessCommand(BLECharacteristicData bcd)
        {
            string dataString = "";
            BluetoothHelper.CheckData(bcd);

            if (bcd.Data.Length != 0)
            {
                if(bcd.Data[0] == 0)
                {
                    // This is a first page.
                    _currentPage = bcd.Data[0];
                    _currentCommand = (ModuleCommands)bcd.Data[1];
                    dataString = (string)ParseCommand(_currentCommand, bcd.Data);
                }
                else if(bcd.Data[0] == ++_currentPage ){
                    // Page is in order.
                    _currentPage = bcd.Data[0];
                    dataString = (string)ParseCommand(_currentCommand, bcd.Data);
                }
                else
                {
                    // The comparison above already incremented the counter, so after this
                    // rejection the expected page number has still moved on by one.
                    SystemLog.Instance.Error("ModuleDataHelper.ProcessCommand error: Indication out of order.");
                    return COMMAND_ERROR;
                }
            }
            return dataString;
        }

        /// <summary>
        /// Returns display text, "more" while a multi-page reply is still incomplete, or
        /// COMMAND_ERROR. Byte 0 is the page and byte 1 the command, so single-packet replies start
        /// their fields at index 2, and each case first checks the exact packet length it expects.
        /// The return type is object, but every path returns a string, which ProcessCommand casts.
        /// </summary>
        private static object ParseCommand(ModuleCommands command, byte[] data)
        {
            string dataString = "";
            switch (command)
            {
                // All five reply with four version bytes and share GetVersion's format.
                case ModuleCommands.CommandVersion:
                case ModuleCommands.GetMainAppVersion:
                case ModuleCommands.GetBootloaderVersion:
                case ModuleCommands.GetRadioVersion:
                case ModuleCommands.GetWirelessModuleHardwareVersion:
                    dataString = GetVersion(data);
                    break;

                // These replies may span pages and are reassembled as UTF-8 text by
                // GetIDSerialNumber.
                case ModuleCommands.GetWirelessModuleSoftwareID:
                case ModuleCommands.GetWirelessModuleCalibrationID:
                case ModuleCommands.GetRadioModel:
                case ModuleCommands.GetWirelessModuleSerialNumber:
                    dataString = GetIDSerialNumber(data);
                    break;

                case ModuleCommands.BroadcastData:
                case ModuleCommands.FactoryReset:
                case ModuleCommands.SetShutdownTimerDelay:
                case ModuleCommands.SaveChannelConfigOnDisconnect:
                case ModuleCommands.SaveAllConfigPages:
                case ModuleCommands.SaveConfigPage:
                case ModuleCommands.EraseAllConfigPages:
                case ModuleCommands.EraseConfigPage:
                case ModuleCommands.Simulator:
                    // Page, command and one status byte: 0 failed, 1 succeeded, and any other
                    // value is shown with its number, e.g. 5 gives "Unknown result 5".
                    if (data.Length == 3)
                    {
                        switch (data[2])
                        {
                            case 0:
                                //Command failed
                                dataString = "Failed";
                                break;
                            case 1:
                                // Command succeeded
                                dataString = "Success";
                                break;
                            default:
                                dataString = "Unknown result " + data[2];
                                break;
                        }
                    }
                    else
                    {
                        dataString = "Indication size wrong. C4";
                        SystemLog.Instance.Error("Indication size wrong. C4");
                    }
                    break;

                case ModuleCommands.GetShutdownTimerDelay:
                    // Page, command, then a 32-bit seconds count at indices 2-5, read in host byte
                    // order by BitConverter.
                    if (data.Length == 3 + 3)
                    {
                        // [ShutdownTimerSeconds]
                        dataString = "Delay: " + BitConverter.ToUInt32(data, 2) + " seconds.";
                    }
                    else
                    {
                        dataString = "Indication size wrong. C7";
                    }
                    break;
                case ModuleCommands.ResetFaultLog:
                case ModuleCommands.ResetStartLog:
                case ModuleCommands.TripLogAReset:
                case ModuleCommands.TripLogBReset:
                    // Page, command, engine bitfield and status byte; e.g. engine byte 0x03 with
                    // status 1 gives "Engine 1,2: Success".
                    if (data.Length == 4)
                    {
                        var resultString = GenerateEngineSignature(data[2]);
                        resultString += ": ";
                        var byteResult = "";
                        switch (data[3])
                        {
                            case 0:
                                //Command failed
                                byteResult = "Failed";
                                break;
                            case 1:
                                // Command succeeded
                                byteResult = "Success";
                                break;
                            default:
                                byteResult = "Unknown result " + data[3];
                                break;
                        }
                        dataString = resultString + byteResult;
                    }
                    else
                    {
                        dataString = "Indication size wrong. C2 C4";
                    }
                    break;

                case ModuleCommands.DownloadFaultLog:
                case ModuleCommands.DownloadStartLog:
                case ModuleCommands.DownloadRPMBandLog:
                    // The codes differ only in the log messages below.
                    var logCodes = (command == ModuleCommands.DownloadRPMBandLog) ? "C2 C5 C28 C29 C6" : "C2 C5 C6";
                    // First page: index 2 is the engine bitfield, indices 3-4 the payload length
                    // in host byte order, and the payload starts at index 5.
                    if (_currentPage == 0)
                    {
                        if (data.Length >= 3 + 2)
                        {
                            _length = BitConverter.ToUInt16(data, 2 + 1);
                            _engine = data[2];
                            _indicationData = new List<byte>();
                            // Make sure we skip engine byte
                            var dataSlice = data.Slice(5, data.Length);
                            _indicationData.AddRange(dataSlice);

                            // The header takes 5 bytes and the checks treat 20 bytes as a full
                            // page. A reply longer than one page must arrive with a full first
                            // page, and one that fits must fill the packet exactly. Example:
                            // length 40 needs 45 bytes, so the first page must be at least 20
                            // bytes, yields 15 payload bytes and returns "more"; length 10 needs
                            // exactly a 15-byte packet.
                            if ((_length + 2 + 3 > 20 && data.Length < 20)
                                || (_length + 2 + 3 <= 20 && (_length + 2 + 3 != data.Length)))
                            {
                                SystemLog.Instance.Error("ModuleDataHelper.ParseCommand DownloadLog - Indication size wrong - length mismatch. " + logCodes);
                                return COMMAND_ERROR;
                            }
                            if (_length + 2 + 3 > 20)
                            {
                                return "more";
                            }
                        }
                        else
                        {
                            SystemLog.Instance.Error("ModuleDataHelper.ParseCommand DownloadLog - Indication size wrong - length < 5. " + logCodes);
                            return COMMAND_ERROR;
                        }
                    }
                    else
                    {
                        // We need to skip the page byte
                        var dataSlice = data.Slice(1, data.Length);
                        // With 20-byte pages, the 40-byte example gains 19 bytes from page 1 (34
                        // in total) and then needs a 7-byte page 2 to reach exactly 40.
                        _indicationData.AddRange(dataSlice);
                        if (_indicationData.Count < _length)
                        {
                            return "more";
                        }
                    }

                    // FormatModuleData runs synchronously through .Result, so any exception it
                    // throws, such as a size error from GetRPMBandsFromLogData, surfaces here
                    // wrapped in an AggregateException. Going past the declared length is treated
                    // as an error, not truncated.
                    if (_indicationData.Count == _length)
                    {
                        dataString = FormatModuleData(command, _indicationData).Result;
                    }
                    else if (_indicationData.Count > _length)
                    {
                        SystemLog.Instance.Error("ModuleDataHelper.ParseCommand DownloadLog - Indication size wrong - data > length. " + logCodes);
                        return COMMAND_ERROR;
                    }
                    break;

                case ModuleCommands.DownloadTripLogA:
                case ModuleCommands.DownloadTripLogB:
                    // Engine bitfield at index 2; indices 3-4 are not read. The rest are
                    // little-endian fields assembled by hand whatever the host order: a 4-byte
                    // duration at 5, a 2-byte mean flow at 9 and a 4-byte fuel total at 11.
                    // Example: bytes 5-8 of 0x3C,0,0,0 give 60 minutes.
                    if (data.Length == 15)
                    {
                        var time = data[5] + ((uint)data[6] << 8) + ((uint)data[7] << 16) + ((uint)data[8] << 24); //minutes
                        var meanFuelFlow = data[9] + ((uint)data[10] << 8);// liters per hour
                        var fuelUsed = data[11] + ((uint)data[12] << 8) + ((uint)data[13] << 16) + ((uint)data[14] << 24);

                        dataString = GenerateEngineSignature(data[2]) + " \n";
                        dataString += "Trip Duration " + time + " minutes\n";
                        dataString += "Mean Fuel Flow " + meanFuelFlow + " liters\n";
                        dataString += "Total Fuel Used " + fuelUsed + " liters";
                    }
                    else
                    {
                        // Unlike the other cases, a wrong size here produces the plain text
                        // "Error".
                        dataString += "Error";
                    }
                    break;

                case ModuleCommands.GetFaultLogLength:
                case ModuleCommands.GetStartLogLength:
                    // Engine bitfield at index 2 and a 16-bit length at 3-4 in host order; e.g.
                    // engine 0x01 with length 42 gives "Engine 1: Length 42.".
                    if (data.Length == 2 + 1 + 2)
                    {
                        var len = BitConverter.ToUInt16(data, 2 + 1);
                        var resultString = GenerateEngineSignature(data[2]);
                        resultString += ": Length ";
                        dataString = String.Format("{0:S}{1}.", resultString, len);
                    }
                    else
                    {
                        dataString = "Indication size wrong. C2 C5";
                    }
                    break;

                case ModuleCommands.ReadChannelConfig:
                    // Indices 2-3 are skipped, the 16-bit channel index sits at 4-5, and the
                    // config byte at 6 flags engines 1-4 in its low nibble. data[7] follows, then
                    // the lower limit at 8 and the upper limit at 9.
                    if (data.Length == 2 + 8)
                    {
                        // Channel index
                        var id = BitConverter.ToUInt16(data, 2 + 2);
                        // Channel configuration
                        var cfg = data[2 + 4];
                        // Configured engines
                        var engine1 = ((cfg >> 0) & 0x01) == 0x01;
                        var engine2 = ((cfg >> 1) & 0x01) == 0x01;
                        var engine3 = ((cfg >> 2) & 0x01) == 0x01;
                        var engine4 = ((cfg >> 3) & 0x01) == 0x01;
                        // Data rate is from 4 bits from first byte and 8 bits of next one, all of it shifted to right by 4bits.
                        var data_rate = (ushort)((((cfg >> 4) & 0x0F) + (data[9 - 2] << 4)) & 0x3FF);
                        var lower_limit = (ushort)data[10 - 2];
                        var upper_limit = data[11 - 2];

                        dataString = "ID " + id + " \n";
                        dataString += (engine1 == true) ? "Engine1 \n" : "";
                        dataString += (engine2 == true) ? "Engine2 \n" : "";
                        dataString += (engine3 == true) ? "Engine3 \n" : "";
                        dataString += (engine4 == true) ? "Engine4 \n" : "";
                        dataString += "DataRate: [" + data_rate + "] \n";
                        dataString += "Lower Limit: [" + lower_limit + "] \n";
                        dataString += "Upper Limit: [" + upper_limit + "]";
                    }
                    else
                    {
                        dataString = "Indication size wrong. Pages 0-9, Channels 1-15";
                    }
                    break;

                case ModuleCommands.PCMAuthenticationStatus:
                    // The low nibble of the status byte lists engines; with no bit set the result
                    // stays an empty string. Example: 0x05 gives "Engine1 Engine3 ".
                    if (data.Length == 3)
                    {
                        byte authenticationStatus = data[2];
                        var engine1 = ((authenticationStatus >> 0) & 0x01) == 0x01;
                        var engine2 = ((authenticationStatus >> 1) & 0x01) == 0x01;
                        var engine3 = ((authenticationStatus >> 2) & 0x01) == 0x01;
                        var engine4 = ((authenticationStatus >> 3) & 0x01) == 0x01;
                        if (engine1)
                        {
                            dataString = "Engine1 ";
                        }
                        if (engine2)
                        {
                            dataString += "Engine2 ";
                        }
                        if (engine3)
                        {
                            dataString += "Engine3 ";
                        }
                        if (engine4)
                        {
                            dataString += "Engine4 ";
                        }
                    }
                    else
                    {
                        dataString = "Indication size wrong. C16";
                    }
                    break;
 
                case ModuleCommands.ResetBonds:
                    if (data.Length == 4)
                    {
                        // 0xFF addresses every bond, and other values print as the bond number;
                        // e.g. 2 with status 1 gives "Bond [2] reset: Success".
                        var bondResult = (data[2] == 0xFF) ? "All Bonds" : data[2].ToString();
                        var byteResult = "";
                        switch (data[3])
                        {
                            case 0:
                                //Command failed
                                byteResult = "Failed";
                                break;
                            case 1:
                                // Command succeeded
                                byteResult = "Success";
                                break;
                            default:
                                byteResult = "Unknown result " + data[3];
                                break;
                        }
                        dataString = "Bond [" + bondResult + "] reset: " + byteResult;
                    }
                    else
                    {
                        dataString = "Indication size wrong. C2 C4";
                    }
                    break;
                default:
                    dataString = "Response not parsed.";
                    break;
            }
            return dataString;
        }

        /// <summary>
        /// Expects page, command and four version bytes and prints them as "a.b.c-d"; e.g. 1, 4, 0,
        /// 7 give "1.4.0-7". Any other length returns COMMAND_ERROR. It reads one whole packet and
        /// does not touch the multi-page state.
        /// </summary>
        public static string GetVersion(byte[] data)
        {
            if (data.Length == 2 + 4)
            {
                string result = "";
                for (int i = 2; i < 2 + 4; ++i)
                {
                    result += data[i];
                    if (i == 2 || i == 3)
                    {
                        result += ".";
                    }
                    else if (i == 4)
                    {
                        result += "-";
                    }
                }
                return result;
            }
            else
            {
                return COMMAND_ERROR;
            }
        }

        /// <summary>
        /// Reassembles a UTF-8 string with the same static buffer and counters as log downloads,
        /// relying on ProcessCommand having set _currentPage. The first page has a 4-byte header
        /// with the 16-bit length at index 2 in host order. Example: length 10 needs a 14-byte
        /// packet and returns the 10 decoded bytes. Length 30 returns "more" after a full 20-byte
        /// first page gives 16 bytes, and completes when continuation pages add the other 14.
        /// </summary>
        public static string GetIDSerialNumber(byte[] data)
        {
            string dataString = "";
            if (_currentPage == 0)
            {
                if (data.Length >= 2 + 2)
                {
                    _length = BitConverter.ToUInt16(data, 2);
                    _indicationData = new List<byte>();
                    // Skip page byte, command byte and 2 bytes with length
                    var dataSlice = data.Slice(4, data.Length);
                    _indicationData.AddRange(dataSlice);

                    if ((_length + 2 + 2 > 20 && data.Length < 20)
                        || (_length + 2 + 2 <= 20 && (_length + 2 + 2 != data.Length)))
                    {
                        return COMMAND_ERROR;
                    }
                    if (_length + 2 + 2 > 20)
                    {
                        return "more";
                    }
                }
                else
                {
                    return COMMAND_ERROR;
                }
            }
            else
            {
                // We need to skip the page byte
                var dataSlice = data.Slice(1, data.Length);
                _indicationData.AddRange(dataSlice);
                if (_indicationData.Count < _length)
                {
                    return "more";
                }
            }

            if (_indicationData.Count == _length)
            {
                dataString = System.Text.Encoding.UTF8.GetString(_indicationData.ToArray(), 0, _length);
            }
            else if (_indicationData.Count > _length)
            {
                return COMMAND_ERROR;
            }
            return dataString;
        }

        /// <summary>
        /// Reassembles a multi-page reply and splits it into pages of 16-bit values. It reads the
        /// page byte itself instead of _currentPage, so it makes no order check of its own. On page
        /// 0 the length at indices 2-3 (host order) has 2 subtracted and the payload starts at
        /// index 6; other pages add everything after their page byte. A null result means either
        /// that more pages are needed or that an exception was logged.
        /// </summary>
        public static Dictionary<int, List<uint>> GetDefaultPageData(byte[] data)
        {
            Dictionary<int, List<uint>> defaultData = null;
            try
            {
                if (data[0] == 0)
                {
                    _indicationData = new List<byte>();
                    _length = BitConverter.ToUInt16(data, 2);
                    _length -= 2; // Subtract page byte and command byte
                    data = data.Slice(2 + 4, data.Length);
                }
                else
                {
                    data = data.Slice(1, data.Length);
                }
                _indicationData.AddRange(data);
                if (_indicationData.Count < _length)
                {
                    return null;
                }
                int pageNum = 0;
                var values = new List<uint>();
                defaultData = new Dictionary<int, List<uint>>();
                // Reads two bytes at every fourth offset starting at 2, that is bytes 2-3 of each
                // 4-byte record. Every 15 values become one page with zeros removed, pages are
                // numbered from 0, and the loop stops after page 4; a last group of fewer than 15
                // values is not added. Example: a length of 122 gives offsets 2 to 118, 30 values
                // and pages 0 and 1.
                for (int i = 2; i < _length; i += 4)
                {
                    values.Add((uint)BitConverter.ToUInt16(_indicationData.ToArray(), i));
                    if (values.Count >= 15)
                    {
                        values.RemoveAll(b => b == 0);
                        defaultData.Add(pageNum, values);
                        values = new List<uint>();
                        pageNum++;
                        if (pageNum >= 5)
                        {
                            break;
                        }
                    }
                }
                return defaultData;
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error("ModuleService.DefaultModuleData : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Ignores its input and returns a tab followed by three dashes; its signature matches
        /// FaultLogFormatter.
        /// </summary>
        private static string PrintErrorData(byte[] data)
        {
            return "\t---";
        }

        /// <summary>
        /// Walks a complete fault log after the 27-byte header and stores one Fault per entry
        /// through IProfileService.AddLoggedFault. Each entry starts with a type byte and ends with
        /// a runtime whose width comes from universal data item 150, or from t_uint4's size if that
        /// item is absent. The bytes in between are the fault data. Example with a 4-byte runtime:
        /// a universal entry has 7 fault bytes and a legacy entry 2.
        /// </summary>
        private static async Task GetFaultsFromLogData(IEngineInfo faultyEngine, byte[] data)
        {
            // Get timer runtime Data Item
            var timerRT = (await DependencyService.Get<IDeviceDataService>().GetUniversalDataItems()).DataItems.FirstOrDefault(x => x.UniversalId == 150);
            // Size of the runtime stored at the end of each fault entry.
            int sizeOfRunTime = (timerRT == null) ? BluetoothHelper.GetDataItemTypeSize(DataItemType.t_uint4) : BluetoothHelper.GetDataItemTypeSize(timerRT.Type);

            // A log shorter than the header is only logged; nothing is stored and the method
            // returns normally.
            if (data.Length < LOG_HEADER_LENGTH)
            {
                SystemLog.Instance.Error("ModuleDataHelper.GetFaultsFromLogData: Size of Log is wrong. Expected at least " + LOG_HEADER_LENGTH + " not " + data.Length);
                return;
            }
            int index = 1;
            int offset = LOG_HEADER_LENGTH;
            for (; offset < data.Length;)
            {
                int faultSize;
                switch (data[offset])
                {
                    case 0x01:
                        faultSize = UNIVERSAL_FAULT_ENTRY_SIZE;
                        break;
                    case 0x02:
                        faultSize = LEGACY_FAULT_ENTRY_SIZE;
                        break;
                    // An unknown type byte makes the rest of the buffer a single entry. It is
                    // logged below and decoded as legacy, since isUniversal stays false, and the
                    // loop ends after it.
                    default:
                        faultSize = data.Length - offset;
                        break;
                }

                bool isUniversal = false; 
                byte[] faultData = data.Slice(offset+1, offset + faultSize - sizeOfRunTime);
                if(faultSize == UNIVERSAL_FAULT_ENTRY_SIZE)
                {
                    isUniversal = true;
                }
                else if(faultSize == LEGACY_FAULT_ENTRY_SIZE)
                {
                    isUniversal = false;
                }
                else
                {
                    SystemLog.Instance.Error("ModuleDataHelper.GetFaultsFromLogData: Unknown Fault type.");
                }
                // The runtime is divided by 60 and rounded to one decimal with halves away from
                // zero; a converted value of 150 becomes 2.5.
                double runTime = Math.Round((BluetoothHelper.ConvertBytesToDataItemType(data.Slice(offset + faultSize - sizeOfRunTime, offset + faultSize), timerRT) / 60d), 1, MidpointRounding.AwayFromZero);

                Models.Faults.Fault toAdd = GetFaultFromLogData(faultyEngine, isUniversal, faultData, runTime);
                DependencyService.Get<IProfileService>().AddLoggedFault(toAdd);
                index++;
                offset += faultSize;
            }
            // The loop exits once offset reaches or passes the end, so this fires only when the
            // last entry's declared size ran past the data.
            if(offset != data.Length)
            {
                SystemLog.Instance.Error("ModuleDataHelper.GetFaultsFromLogData: There was extra data and the output is probably inaccurate.");
            }
        }

        /// <summary>
        /// Turns a complete RPM band log into saved IRuntimeBand objects. After a 2-byte version
        /// header, each band holds an index byte, a low RPM, a high RPM and a run time. The field
        /// widths come from universal items 311, 312 and 310. Low and high are scaled by their
        /// item's gain and truncated to int, while run time is not scaled. Bad sizes throw
        /// ArgumentException instead of returning text.
        /// </summary>
        private static async Task<List<IRuntimeBand>> GetRPMBandsFromLogData(byte[] data)
        {
            // Get timer runtime Data Item
            var universalDataItems = (await DependencyService.Get<IDeviceDataService>().GetUniversalDataItems());
            // A missing item is read with its fallback type and a gain of 1.
            var timerRT = universalDataItems.DataItems.FirstOrDefault(x => x.UniversalId == 310) ?? new SmartCraftDataItem { Type = DataItemType.t_uint4, Gain = 1 };
            var rpmLow = universalDataItems.DataItems.FirstOrDefault(x => x.UniversalId == 311) ?? new SmartCraftDataItem { Type = DataItemType.t_uint1, Gain = 1 };
            var rpmHigh = universalDataItems.DataItems.FirstOrDefault(x => x.UniversalId == 312) ?? new SmartCraftDataItem { Type = DataItemType.t_uint1, Gain = 1 };

            // Calculate each band size. Depends on seconds Data Item size, 1 byte low, 1 byte high and type size (1 byte).
            int sizeOfTime = (timerRT == null) ? BluetoothHelper.GetDataItemTypeSize(DataItemType.t_uint4) : BluetoothHelper.GetDataItemTypeSize(timerRT.Type);
            int sizeOfRpmLow = (rpmLow == null) ? BluetoothHelper.GetDataItemTypeSize(DataItemType.t_uint1) : BluetoothHelper.GetDataItemTypeSize(rpmLow.Type);
            int sizeOfRpmHigh = (rpmHigh == null) ? BluetoothHelper.GetDataItemTypeSize(DataItemType.t_uint1) : BluetoothHelper.GetDataItemTypeSize(rpmHigh.Type);
            // Example: if the types take 4, 1 and 1 bytes, a band is 7 bytes and a 23-byte log
            // holds 3 bands.
            int sizeOfBand = sizeOfTime + sizeOfRpmLow + sizeOfRpmHigh + 1;

            if (data.Length < 2)
            {
                throw new ArgumentException("Size of Log is wrong. Expected at least " + 2 + " not " + data.Length);
            }
            // E.g. with 7-byte bands a 20-byte log leaves 18 % 7 = 4 and reports 3 more bytes
            // expected.
            if ((data.Length - 2) % sizeOfBand != 0)
            {
                throw new ArgumentException("Size of Log is wrong. Expected " + (sizeOfBand - (data.Length - 2) % sizeOfBand) + " more bytes. Got " + data.Length + " data row size " + sizeOfBand);
            }
            List<IRuntimeBand> bandlist = new List<IRuntimeBand>();
            for (int offset = 2; offset < data.Length; offset += sizeOfBand)
            {
                byte index = data[offset];
                // A raw low value of 30 with gain 50 gives 1500.
                int low = (int)((BluetoothHelper.ConvertBytesToDataItemType(data.Slice(offset + 1, offset + 1 + sizeOfRpmLow), rpmLow))*rpmLow.Gain);
                int high = (int)((BluetoothHelper.ConvertBytesToDataItemType(data.Slice(offset + 1 + sizeOfRpmLow, offset + 1 + sizeOfRpmLow + sizeOfRpmHigh), rpmHigh))*rpmHigh.Gain);
                int runTime = (int)BluetoothHelper.ConvertBytesToDataItemType(data.Slice(offset + 1 + sizeOfRpmLow + sizeOfRpmHigh, offset + 1 + sizeOfRpmHigh + sizeOfRpmLow + sizeOfTime), timerRT);
                IRuntimeBand toAdd = DependencyService.Get<IDataObjectFactory>().CreateRuntimeBand(index, low, high, runTime);
                // Each band is saved as it is created, before FormatModuleData attaches it to the
                // engine.
                toAdd.Save();
                bandlist.Add(toAdd);
            }

            return bandlist;
        }

        /// <summary>
        /// Renders a start log as text: the version from bytes 0 and 1, the software ID and engine
        /// serial number decoded as UTF-8 from the header, then one numbered "Start Time" per
        /// entry. Entry width comes from universal item 150, or from t_uint4's size if it is
        /// absent. Example with 4-byte entries: 35 bytes give two entries, while 37 bytes leave 10
        /// % 4 = 2 and report 2 more bytes expected.
        /// </summary>
        private static async Task<string> PrintStartLog(byte[] data)
        {
            ModuleDataFormatter formatter;
            if (_isRawValue)
            {
                formatter = PrintHexData;
            }
            else
            {
                formatter = PrintEngineeringData;
            }
            SmartCraftDataItem timerRT = (await DependencyService.Get<IDeviceDataService>().GetUniversalDataItems()).DataItems.FirstOrDefault(x => x.UniversalId == 150);
            int sizeOfStart = timerRT != null ? BluetoothHelper.GetDataItemTypeSize(timerRT.Type) : BluetoothHelper.GetDataItemTypeSize(DataItemType.t_uint4);
            if (data.Length < LOG_HEADER_LENGTH)
            {
                return "Size of Log is wrong. Expected at least " + LOG_HEADER_LENGTH + " not " + data.Length;
            }
            if ((data.Length - LOG_HEADER_LENGTH) % sizeOfStart != 0)
            {
                return "Size of Log is wrong. Expected " + (sizeOfStart - (data.Length - LOG_HEADER_LENGTH) % sizeOfStart) + " more bytes.";
            }
            string result = "";
            result += string.Format("Version " + data[0] + "." + data[1]);
            result += "\nSoftware ID: ";
            result += Encoding.UTF8.GetString(data, (MAJOR_VERSION_LENGTH * 2), SOFTWARE_ID_LENGTH);
            result += "\nEngine Serial Number: ";
            result += Encoding.UTF8.GetString(data, MAJOR_VERSION_LENGTH * 2 + SOFTWARE_ID_LENGTH, ENGINE_SERIAL_NUMBER_LENGTH);
            int index = 1;
            for (int offset = LOG_HEADER_LENGTH; offset < data.Length; offset += sizeOfStart)
            {
                result += "\n\t\tEntry " + index;
                result += "\nStart Time: ";
                result += formatter(timerRT, data.Slice(offset, offset + sizeOfStart));
                index++;
            }
            return result;
        }

        /// <summary>
        /// Text form of the band layout and size checks used by GetRPMBandsFromLogData, but size
        /// errors come back as messages. Each entry is labelled with the band's own index byte
        /// rather than a counter.
        /// </summary>
        private static async Task<string> PrintRPMBandLog(byte[] data)
        {
            ModuleDataFormatter formatter;
            if (_isRawValue)
            {
                formatter = PrintHexData;
            }
            else
            {
                formatter = PrintEngineeringData;
            }
            // There are no fallback items here, so a missing item passes null to the formatter and
            // only its size falls back.
            SmartCraftDataItem runTime = (await DependencyService.Get<IDeviceDataService>().GetUniversalDataItems()).DataItems.FirstOrDefault(x => x.UniversalId == 310);
            SmartCraftDataItem rpmLow = (await DependencyService.Get<IDeviceDataService>().GetUniversalDataItems()).DataItems.FirstOrDefault(x => x.UniversalId == 311);
            SmartCraftDataItem rpmHigh = (await DependencyService.Get<IDeviceDataService>().GetUniversalDataItems()).DataItems.FirstOrDefault(x => x.UniversalId == 312);

            // Calculate each band size. Depends on seconds Data Item size, 1 byte low, 1 byte high and type size (1 byte).
            int sizeOfTime = (runTime == null) ? BluetoothHelper.GetDataItemTypeSize(DataItemType.t_uint4) : BluetoothHelper.GetDataItemTypeSize(runTime.Type);
            int sizeOfRpmLow = (rpmLow == null) ? BluetoothHelper.GetDataItemTypeSize(DataItemType.t_uint1) : BluetoothHelper.GetDataItemTypeSize(rpmLow.Type);
            int sizeOfRpmHigh = (rpmHigh == null) ? BluetoothHelper.GetDataItemTypeSize(DataItemType.t_uint1) : BluetoothHelper.GetDataItemTypeSize(rpmHigh.Type);
            int sizeOfBand = sizeOfTime + sizeOfRpmLow + sizeOfRpmHigh + 1;

            if (data.Length < 2)
            {
                return "Size of Log is wrong. Expected at least " + 2 + " not " + data.Length;
            }
            if ((data.Length - 2) % sizeOfBand != 0)
            {
                return "Size of Log is wrong. Expected " + (sizeOfBand - (data.Length - 2) % sizeOfBand) + " more bytes. Got " + data.Length + " data row size " + sizeOfBand;
            }
            string result = "";

            result += string.Format("Version " + data[0] + "." + data[1]);
            for (int offset = 2; offset < data.Length; offset += sizeOfBand)
            {
                result += "\n\t\tEntry " + data[offset];
                result += "\tLow: " + formatter(rpmLow, data.Slice(offset + 1, offset + 1 + sizeOfRpmLow));
                result += "\tHigh: " + formatter(rpmHigh, data.Slice(offset + 1 + sizeOfRpmLow, offset + 1 + sizeOfRpmLow + sizeOfRpmHigh));
                result += "\tTime: " + formatter(runTime, data.Slice(offset + 1 + sizeOfRpmLow + sizeOfRpmHigh, offset + 1 + sizeOfRpmHigh + sizeOfRpmLow + sizeOfTime));
            }
            return result;
        }

        /// <summary>
        /// Dispatches a complete download buffer. Fault and RPM band logs are stored against the
        /// engine at the lowest set bit of _engine and then raise OnLogCompleted. Only the start
        /// log produces text, so for the other two the result is just the engine signature and a
        /// newline.
        /// </summary>
        private static async Task<string> FormatModuleData(ModuleCommands cmd, List<byte> moduleIndicationData)
        {
            string resp = "";
            var engineStr = GenerateEngineSignature(_engine);
            engineStr += "\n";
            switch (cmd)
            {
                case ModuleCommands.DownloadFaultLog:
                    var enginePosition = GetEnginePosition(_engine);
                    // The engine is looked up in the profile service's current session. Faults are
                    // stored before the event fires, so handlers see the finished log.
                    var faultyEngine = DependencyService.Get<IProfileService>().CurrentSession.GetEngineInfo(enginePosition);
                    await ModuleDataHelper.GetFaultsFromLogData(faultyEngine, moduleIndicationData.ToArray());
                    ModuleDataHelper.OnLogCompleted?.Invoke(null, new LogCompletedEventArgs(enginePosition, true));
                    SystemLog.Instance.Info("ModuleDataHelper.FormatModuleData: Added fault log to current vessel for engine: " + enginePosition);
                    break;
                case ModuleCommands.DownloadStartLog:
                    // .Result blocks until the formatting task is done, and that task awaits the
                    // universal data item list.
                    resp = PrintStartLog(moduleIndicationData.ToArray()).Result;
                    break;
                case ModuleCommands.DownloadRPMBandLog:
                    var bandEnginePosition = GetEnginePosition(_engine);
                    var bandFaultyEngine = DependencyService.Get<IProfileService>().CurrentSession.GetEngineInfo(bandEnginePosition);
                    List<IRuntimeBand> bandList = await GetRPMBandsFromLogData(moduleIndicationData.ToArray());
                    foreach(var band in bandList)
                    {
                        // Bands were already saved one by one in GetRPMBandsFromLogData; this
                        // attaches them to the engine before the event is raised.
                        bandFaultyEngine.AddRuntimeBand(band);
                    }
                    ModuleDataHelper.OnLogCompleted?.Invoke(null, new LogCompletedEventArgs(bandEnginePosition, false));
                    break;
                default:
                    resp = "Bad command for module format???";
                    break;
            }
            return engineStr + resp;
        }

        /// <summary>
        /// Tests bits 0 to 3 in order, so the lowest set bit wins: 0x06 gives 2. A byte with none
        /// of those bits gives 0 after logging an error, and higher bits are ignored.
        /// </summary>
        private static int GetEnginePosition(byte engineBitField)
        {
            if((engineBitField & 0x01) != 0)
            {
                return 1;
            }
            else if((engineBitField & 0x02) != 0)
            {
                return 2;
            }
            else if ((engineBitField & 0x04) != 0)
            {
                return 3;
            }
            else if ((engineBitField & 0x08) != 0)
            {
                return 4;
            }
            SystemLog.Instance.Error("ModuleDataHelper.GetEnginePosition: invalid engine byte data.");
            return 0;
        }

        /// <summary>
        /// Lists every set bit among bits 0-3 as an engine number; e.g. 0x0B gives "Engine 1,2,4".
        /// The trailing comma is trimmed, and with no bits set the result is "Engine " with its
        /// space kept.
        /// </summary>
        private static string GenerateEngineSignature(byte engineBitfield)
        {
            string result = "Engine ";
            if ((engineBitfield & 0x01) != 0)
            {
                result += "1,";
            }
            if ((engineBitfield & 0x02) != 0)
            {
                result += "2,";
            }
            if ((engineBitfield & 0x04) != 0)
            {
                result += "3,";
            }
            if ((engineBitfield & 0x08) != 0)
            {
                result += "4,";
            }
            result = result.Trim(',');
            return result;
        }

        /// <summary>
        /// Universal entries are decoded by UniversalFault.FromLog, while legacy entries use only
        /// the first two bytes as the fault ID, read in host byte order. Faults from a log are
        /// marked inactive and take their position from the engine's ID through FaultHelper.
        /// </summary>
        private static Models.Faults.Fault GetFaultFromLogData(IEngineInfo faultyEngine, bool isUniversal, byte[] data, double runTime)
        {
            IFault fault;
            if (isUniversal)
            {
                fault = UniversalFault.FromLog(data);
                fault.FaultType = FaultType.Universal;
            }
            else
            {
                fault = new LegacyFault();
                fault.FaultId = BitConverter.ToUInt16(data, 0);
                fault.FaultType = FaultType.Legacy;
            }
            fault.Position = FaultHelper.GetFaultEnginePosition(faultyEngine.EngineId);
            fault.IsActive = false;
            fault.Runtime = runTime;

            return new Models.Faults.Fault(fault);
        }

        /// <summary>
        /// Prints each byte as two uppercase hex digits; e.g. {0x1A, 0x02} gives "1A02" on a
        /// little-endian host. On a big-endian host the array passed in is reversed in place first.
        /// The data item is not read, and an empty array gives "---".
        /// </summary>
        private static string PrintHexData(SmartCraftDataItem di, byte[] data)
        {
            string result = "";
            if (_isBigEndian)
            {
                Array.Reverse(data);
            }
            if (data.Length != 0)
            {
                foreach (var b in data)
                {
                    result += string.Format("{0:X2}", b);
                }
            }
            else
            {
                result += "---";
            }
            return result;
        }

        /// <summary>
        /// Converts the bytes through the data item's type, multiplies by its gain and appends the
        /// units after a space. Gains strictly between 0 and 1 print up to five decimals, e.g. raw
        /// 1234 with gain 0.1 gives "123.4"; other gains print a whole number. An empty array gives
        /// "---".
        /// </summary>
        private static string PrintEngineeringData(SmartCraftDataItem di, byte[] data)
        {
            string result = "";
            if (data.Length != 0)
            {
                double d = BluetoothHelper.ConvertBytesToDataItemType(data, di);
                d = d * di.Gain;
                if (di.Gain < 1 && di.Gain > 0)
                {
                    result += string.Format("{0:0.#####}", d);
                }
                else
                {
                    result += string.Format("{0:0}", d);
                }
                result += " " + di.Units;
            }
            else
            {
                result += "---";
            }
            return result;
        }
    }
}
