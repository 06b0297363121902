/*
 * Decodes and encodes user-variable values exchanged over Bluetooth LE. ParseUserVar takes one
 * notification packet at a time and keeps its paging state in static fields between calls. Once a
 * whole value has arrived, it hands the payload to FormatUserVar, which uses GetDataItemTypeSize
 * and ConvertBytesToDataItemType to turn raw bytes into text, scaled by the item's gain and shown
 * as bit fields or enum names where the item defines them. ParseUserVarEntry and
 * ConvertDecimalEntry go the other way, turning user text into bytes and dividing by the gain.
 * Because the state is static, the packets of one value must be fed in order, and a new page-0
 * packet restarts it.
 */
namespace MobileDiagnosticApp.Core.Services.Helpers
{
    using Models.BLE;
    using Models.Engine;
    using Models.Enumerations;
    using MobileDiagnosticApp.Core.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Class to help with read/write of bluetooth data.
    /// </summary>
    public static class BluetoothHelper
    {
        #region UserVar

        /// <summary>
        /// Payload bytes of a multi-packet indication, gathered across calls. The first packet
        /// creates it, and its count is compared with _userVarLength to detect completion.
        /// </summary>
        private static List<byte> _userVarIndicationData;
        /// <summary>
        /// Page number of the last accepted packet; the next packet must carry this value plus one.
        /// </summary>
        private static byte _currentPage;
        private static UInt16 _currentUserVar;
        /// <summary>
        /// Item matched to _currentUserVar on page 0; it is still used to format the value after
        /// the later pages arrive.
        /// </summary>
        private static SmartCraftDataItem _currentItem;
        private static byte _currentUserVarMessageType;
        /// <summary>
        /// Payload length announced in the indication header, not counting the 6 header bytes.
        /// </summary>
        private static UInt16 _userVarLength;

        /// <summary>
        /// Method to check if the characteristic read contains valid data.
        /// </summary>
        /// <param name="bcd">The value read from the characteristic.</param>
        /// <returns>A bool indicating success=true.</returns>
        public static bool CheckData(BLECharacteristicData bcd)
        {
            // Only the single pattern FFFF00, seen after pair swapping, counts as invalid; any
            // other content returns true, including an empty array, whose hex string is empty.
            bool result = true;

            string strData = ByteArrayToHexString(bcd.Data);
            if (string.Equals("FFFF00", strData))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Method to convert data into a hex string after swapping each byte pair.
        /// </summary>
        /// <returns>The hex string.</returns>
        public static string ByteArrayToHexString(byte[] data)
        {
            // BitConverter emits dash-separated pairs and the dashes are removed; for example
            // {0x12, 0x34} is swapped to {0x34, 0x12} and becomes "3412".
            return BitConverter.ToString(SwitchBytes(data)).Replace("-", string.Empty);
        }

        /// <summary>
        /// Method to swap each pair of bytes.
        /// </summary>
        /// <returns>The swapped bytes.</returns>
        public static byte[] SwitchBytes(byte[] original)
        {
            int n = original.Length;

            byte[] switchedBytes = new byte[n];

            // Each step swaps the pair at i-1 and i. With an odd length the loop never writes the
            // last slot, so it stays 0: {1,2,3} gives {2,1,0}. An empty array gives an empty
            // array.
            for (int i = 1; i < n; i += 2)
            {
                switchedBytes[i - 1] = original[i];
                switchedBytes[i] = original[i - 1];
            }

            return switchedBytes;
        }

        /// <summary>
        /// Method to parse user var.
        /// </summary>
        /// <param name="data">uservar data.</param>
        /// <param name="items">data ids.</param>
        /// <returns>The parsed uservar data.</returns>
        public static string ParseUserVar(byte[] data, List<SmartCraftDataItem> items)
        {
            // Returns "more" while a multi-packet value is still arriving, the formatted value
            // once it is complete, and a UserVarResponse name on errors. It returns an empty
            // string for a successful response packet or for empty data; on an exception it
            // returns whatever message was set before the throw.
            string message = string.Empty;

            try
            {
                UserVarResponse userVarResponse = UserVarResponse.Success;
                SystemLog.Instance.Info($"ParseUserVar : Data.Length={data.Length}");

                if (data.Length > 0)
                {
                    SystemLog.Instance.Info($"ParseUserVar : data[0]={data[0]}");

                    // Page-0 layout: byte 0 is the page, bytes 1-2 are the user var id in machine
                    // byte order, byte 3 is the message type, and type-specific content follows.
                    if (data[0] == (byte)UserVarPage.Page0 && data.Length >= 4)
                    {
                        _currentPage = data[0];
                        _currentUserVar = BitConverter.ToUInt16(data, 1);
                        // When no item has this id and FirstOrDefault yields null, the log line
                        // below throws, and the catch returns an empty string.
                        _currentItem = GetCurrentUserVar(_currentUserVar, items);
                        SystemLog.Instance.Info("ParseUserVar : _currentItem.Name set =" + _currentItem.Name);

                        _currentUserVarMessageType = data[3];
                        // A response packet is exactly 5 bytes; byte 4 is 0 for failure, 1 for
                        // success, and anything else counts as unknown.
                        if (_currentUserVarMessageType == (byte)UserVarPageMessageType.Response && data.Length == 5)
                        {
                            if (data[4] == 0x00)
                            {
                                userVarResponse = UserVarResponse.Failure;
                            }
                            else if (data[4] == 0x01)
                            {
                                userVarResponse = UserVarResponse.Success;
                            }
                            else
                            {
                                userVarResponse = UserVarResponse.Unknown;
                            }
                        }
                        else if (_currentUserVarMessageType == (byte)UserVarPageMessageType.Indication && data.Length >= 6)
                        {
                            // Bytes 4-5 give the payload length; the payload follows the 6-byte
                            // header.
                            _userVarLength = BitConverter.ToUInt16(data, 4);

                            // A packet holds at most 20 bytes, so a payload longer than 14 bytes
                            // needs continuation pages. For example, a length of 30 needs 36
                            // bytes: this full packet supplies 14 of them, and a 17-byte page 1
                            // supplies the other 16 after its one-byte page number.
                            if ((6 + _userVarLength) > 20 && data.Length == 20) // message length
                            {
                                _userVarIndicationData = new List<byte>();
                                _userVarIndicationData.AddRange(data.Slice(6, data.Length));

                                message = "more";
                            }
                            else if ((6 + _userVarLength) > 20 && data.Length < 20)
                            {
                                userVarResponse = UserVarResponse.WrongSize;
                            }
                            else if ((6 + _userVarLength) == data.Length)
                            {
                                // This is the single-packet case, where header plus payload
                                // exactly fill the packet, e.g. a length of 4 in a 10-byte packet.
                                message = FormatUserVar(data.Slice(6, 6 + _userVarLength), _currentItem);
                            }
                            else
                            {
                                userVarResponse = UserVarResponse.WrongSize;
                            }
                        }
                        else
                        {
                            userVarResponse = UserVarResponse.Unknown;
                        }
                    }
                    else if (++_currentPage == data[0])
                    {
                        _currentPage = data[0];

                        // Continuation pages carry only a one-byte page number, so a 20-byte page
                        // adds 19 payload bytes.
                        _userVarIndicationData.AddRange(data.Slice(1, data.Length));
                        message = "more";

                        // Completion is judged only by byte count; while fewer bytes have arrived,
                        // the message stays "more".
                        if (_userVarIndicationData.Count == _userVarLength)
                        {
                            message = FormatUserVar(_userVarIndicationData.ToArray(), _currentItem);
                        }
                        else if (_userVarIndicationData.Count > _userVarLength)
                        {
                            userVarResponse = UserVarResponse.WrongSize;
                        }
                    }
                    else
                    {
                        userVarResponse = UserVarResponse.OutofOrder;
                    }
                }

                SystemLog.Instance.Info($"ParseUserVar : response={userVarResponse}");

                // Any non-success outcome replaces the message with the enum name, e.g.
                // "WrongSize" or "OutofOrder".
                if (userVarResponse != UserVarResponse.Success)
                {
                    message = userVarResponse.ToString();
                }

                SystemLog.Instance.Info("ParseUserVar : result=" + message);
            }
            catch (Exception ex)
            {
                SystemLog.Instance.Error("BluetoothHelper.ParseUserVar msg: " + ex.Message);
            }

            return message;
        }

        /// <summary>
        /// Method to find the data item for a user var id.
        /// </summary>
        /// <param name="id">The user var id.</param>
        /// <param name="items">The data ids.</param>
        /// <returns>The matching data item.</returns>
        public static SmartCraftDataItem GetCurrentUserVar(UInt32 id, List<SmartCraftDataItem> items)
        {
            // The 16-bit id from the packet widens to UInt32 for this comparison; when nothing
            // matches, the result is the type's default value.
            return items.Where(u => u.UniversalId == id).FirstOrDefault();
        }

        /// <summary>
        /// Method to format user var data.
        /// </summary>
        /// <param name="data">The user var data.</param>
        /// <param name="item">The data item.</param>
        /// <returns>The formatted user var data.</returns>
        public static string FormatUserVar(byte[] data, SmartCraftDataItem item)
        {
            string fmtUserVar = "";

            // String items decode the whole payload as UTF-8. Every other type formats one value
            // starting at offset 0, so bytes beyond that type's size are not shown.
            if (item.Type == DataItemType.t_string)
            {
                fmtUserVar = Encoding.UTF8.GetString(data, 0, data.Length);
            }
            else
            {
                int startIndex = 0;
                FormatNonStringUserVar(data, ref fmtUserVar, item, ref startIndex);
            }

            return fmtUserVar;
        }

        /// <summary>
        /// Appends the text for one value read at startIndex to resp and then advances startIndex
        /// by the type size. The raw number is multiplied by Gain first. It is then shown as bit
        /// fields, an enum name, a decimal or a whole number, checked in that order.
        /// </summary>
        private static void FormatNonStringUserVar(byte[] data, ref string resp, SmartCraftDataItem di, ref int startIndex)
        {
            int typeSize = GetDataItemTypeSize(di.Type);
            bool enum_lookup = true;

            byte[] bytes = data.Slice(startIndex, startIndex + typeSize);
            if (typeSize > 0)
            {
                double d = ConvertBytesToDataItemType(bytes, di);

                // Do the gain
                d = d * di.Gain;

                if (di.Bits != null && di.Bits.Count > 0)
                {
                    foreach (DataItemBits bits in di.Bits)
                    {
                        resp += bits.Name + "=";
                        // Bit fields are cut from the value after gain, which Convert.ToUInt32
                        // rounds and rejects with OverflowException if it doesn't fit. Example:
                        // 180 (0xB4) with StartBit 4 and BitLength 3 gives 180 >> 4 = 11, masked
                        // with 0b111 to 3, appended as "Name=3, ".
                        uint ui = Convert.ToUInt32(d);
                        ui = ui >> (int)bits.StartBit;
                        uint mask = 0;
                        // Builds BitLength low one-bits, e.g. 3 gives 0b111; a length of 0 leaves
                        // the mask at 0, so the field reads 0.
                        for (int len = 0; len < (int)bits.BitLength; len++)
                        {
                            mask = (mask << 1) | 1;
                        }

                        ui = ui & mask;
                        if (di.EnumDictionary != null && di.EnumDictionary.Count > 0 && enum_lookup)
                        {
                            string enumValue = ui.ToString();
                            // A value missing from the table keeps its number.
                            resp += (di.EnumDictionary.TryGetValue((int)ui, out var name) ? name : enumValue) + ", ";
                        }
                        else
                        {
                            resp += $"{ui:0}, ";
                        }
                    }

                    // Strips the separator left after the last field.
                    resp = resp.TrimEnd(new char[] { ' ', ',' });
                }
                else if (di.EnumDictionary != null && di.EnumDictionary.Count > 0 && enum_lookup)
                {
                    // Convert.ToInt32 rounds halves to the even neighbour, so a gain-scaled 2.5
                    // looks up key 2.
                    int enumKey = Convert.ToInt32(d);
                    string enumValue = enumKey.ToString();
                    // As above, an unmapped value keeps its number.
                    resp += di.EnumDictionary.TryGetValue(enumKey, out var name) ? name : enumValue;
                }
                else if (di.Gain < 1.0 && di.Gain > 0.0)
                {
                    // Gains between 0 and 1 keep up to five decimals without trailing zeros, e.g.
                    // raw 1234 with gain 0.01 prints 12.34; all other gains fall through to
                    // whole-number rounding.
                    resp += $"{d:0.#####}";
                }
                else
                {
                    resp += $"{d:0}";
                }
            }
            else
            {
                resp += "---";
            }

            startIndex += typeSize;
        }

        /// <summary>
        /// Method to get the size of the data type.
        /// </summary>
        /// <param name="dataItemType">The data item type.</param>
        /// <returns>The type size.</returns>
        public static int GetDataItemTypeSize(DataItemType dataItemType)
        {
            // t_string, t_null and any unlisted type give 0, which FormatNonStringUserVar prints
            // as "---".
            int intValue = 0;
            switch (dataItemType)
            {
                case DataItemType.t_uint1:
                case DataItemType.t_sint1:
                case DataItemType.t_boolean:
                case DataItemType.t_Flag:
                case DataItemType.t_8bit:
                    intValue = 1;
                    break;
                case DataItemType.t_uint2:
                case DataItemType.t_sint2:
                case DataItemType.t_16bit:
                    intValue = 2;
                    break;
                case DataItemType.t_uint3:
                case DataItemType.t_sint3:
                    intValue = 3;
                    break;
                case DataItemType.t_uint4:
                case DataItemType.t_sint4:
                    intValue = 4;
                    break;
                case DataItemType.t_uint8:
                case DataItemType.t_sint8:
                    intValue = 8;
                    break;
                case DataItemType.t_null:
                default:
                    intValue = 0;
                    break;
            }

            return intValue;
        }

        /// <summary>
        /// Function to convert the byte array to the dataitem type.
        /// </summary>
        /// <param name="strippedData">The data.</param>
        /// <param name="di">The data item.</param>
        /// <returns>The converted value.</returns>
        public static double ConvertBytesToDataItemType(byte[] strippedData, SmartCraftDataItem di)
        {
            double result = 0.0;

            if (strippedData.Length == 0)
            {
                return double.NaN;
            }

            // Multi-byte types are read with BitConverter in the machine's byte order, and the
            // input must hold at least the type's size or BitConverter throws ArgumentException.
            switch (di.Type)
            {
                case DataItemType.t_sint1:
                    // The cast reinterprets the byte as signed, e.g. 0xFF becomes -1.
                    result = (sbyte)strippedData[0];
                    break;
                case DataItemType.t_uint1:
                case DataItemType.t_boolean:
                case DataItemType.t_Flag:
                case DataItemType.t_8bit:
                    result = strippedData[0];
                    break;
                case DataItemType.t_sint2:
                    Int16 sint16 = BitConverter.ToInt16(strippedData, 0);
                    result = sint16;
                    break;
                case DataItemType.t_uint2:
                case DataItemType.t_16bit:
                    UInt16 uint16 = BitConverter.ToUInt16(strippedData, 0);
                    result = uint16;
                    break;
                case DataItemType.t_uint3:
                    // Three-byte values are padded with a zero high byte so they can be read as
                    // 32-bit. For t_sint3 the shifts then extend the sign, so 0xFFFFFF reads as -1.
                    List<byte> bytes = new List<byte>(strippedData);
                    bytes.Add((byte)0);
                    uint uint3 = BitConverter.ToUInt32(bytes.ToArray(), 0);
                    result = uint3;
                    break;
                case DataItemType.t_sint3:
                    bytes = new List<byte>(strippedData);
                    bytes.Add((byte)0);
                    // Example: bytes 00 00 80 pad to 0x00800000, the left shift gives 0x80000000,
                    // and the arithmetic right shift gives 0xFF800000, which is -8388608.
                    Int32 sint3 = BitConverter.ToInt32(bytes.ToArray(), 0) << 8 >> 8;
                    result = sint3;
                    break;
                case DataItemType.t_uint4:
                    UInt32 uint4 = BitConverter.ToUInt32(strippedData, 0);
                    result = uint4;
                    break;
                case DataItemType.t_sint4:
                    Int32 sint4 = BitConverter.ToInt32(strippedData, 0);
                    result = sint4;
                    break;
                case DataItemType.t_uint8:
                    UInt64 uint8 = BitConverter.ToUInt64(strippedData, 0);
                    result = uint8;
                    break;
                case DataItemType.t_sint8:
                    Int64 sint8 = BitConverter.ToInt64(strippedData, 0);
                    result = sint8;
                    break;
                case DataItemType.t_null:
                default:
                    result = double.NaN;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Method to parse user var to write.
        /// </summary>
        /// <param name="item">user var data item.</param>
        /// <param name="data">The data to be written.</param>
        /// <param name="dataType">The data type</param>
        /// <returns>The uservar entry.</returns>
        public static byte[] ParseUserVarEntry(SmartCraftDataItem item, string data, DataType dataType)
        {
            // Null and unlisted data types give an empty array, and item is used only on the
            // Decimal path.
            byte[] bytes;
            switch (dataType)
            {
                case DataType.Null:
                    bytes = new byte[0];
                    break;
                case DataType.String:
                    bytes = Encoding.UTF8.GetBytes(data);
                    break;
                case DataType.Hex:
                    List<byte> byteData = new List<byte>();
                    // Hex text is read two characters per byte, e.g. "0A1F" gives {0x0A, 0x1F}.
                    // With an odd length, Substring throws on the last character, and non-hex
                    // characters make Convert.ToByte throw FormatException; neither is caught
                    // here.
                    for (int i = 0; i < data.Length; i += 2)
                    {
                        byteData.Add(Convert.ToByte(data.Substring(i, 2), 16));
                    }

                    bytes = byteData.ToArray();
                    break;
                case DataType.Decimal:
                    bytes = ConvertDecimalEntry(item, data, dataType);
                    break;
                default:
                    bytes = new byte[0];
                    break;
            }

            return bytes;
        }

        /// <summary>
        /// Method to convert data into types.
        /// </summary>
        /// <param name="item">The data item.</param>
        /// <param name="dataString">The data string.</param>
        /// <param name="dataType">The data type.</param>
        /// <returns>The type converted byte[] of data.</returns>
        public static byte[] ConvertDecimalEntry(SmartCraftDataItem item, string dataString, DataType dataType)
        {
            double data = Convert.ToDouble(dataString) / item.Gain;
            byte[] bytes;

            switch (item.Type)
            {
                case DataItemType.t_null:
                    bytes = new byte[0];
                    break;
                case DataItemType.t_uint1:
                    // One-byte types are range-checked as a byte and then widened, so two bytes
                    // are written, e.g. 200 gives {0xC8, 0x00} on a little-endian device.
                    bytes = BitConverter.GetBytes(Convert.ToUInt16(Convert.ToByte(data)));
                    break;
                case DataItemType.t_uint2:
                    bytes = BitConverter.GetBytes(Convert.ToUInt16(data));
                    break;
                case DataItemType.t_uint3:
                    // The four-byte encoding is cut to its first three bytes, the low three on a
                    // little-endian device, e.g. 70000 gives {0x70, 0x11, 0x01}.
                    bytes = BitConverter.GetBytes(Convert.ToUInt32(data)).Slice(0, 3);
                    break;
                case DataItemType.t_uint4:
                    bytes = BitConverter.GetBytes(Convert.ToUInt32(data));
                    break;
                case DataItemType.t_uint8:
                    bytes = BitConverter.GetBytes(Convert.ToUInt64(data));
                    break;
                case DataItemType.t_sint1:
                    bytes = BitConverter.GetBytes(Convert.ToInt16(Convert.ToSByte(data)));
                    break;
                case DataItemType.t_sint2:
                    bytes = BitConverter.GetBytes(Convert.ToInt16(data));
                    break;
                case DataItemType.t_sint3:
                    bytes = BitConverter.GetBytes(Convert.ToInt32(data)).Slice(0, 3);
                    break;
                case DataItemType.t_sint4:
                    bytes = BitConverter.GetBytes(Convert.ToInt32(data));
                    break;
                case DataItemType.t_sint8:
                    bytes = BitConverter.GetBytes(Convert.ToInt64(data));
                    break;
                case DataItemType.t_boolean:
                    // Any nonzero value becomes true, and BitConverter writes a boolean as one
                    // byte.
                    bytes = BitConverter.GetBytes(Convert.ToBoolean(data));
                    break;
                case DataItemType.t_string:
                    bytes = new byte[0];
                    break;
                case DataItemType.t_Flag:
                    bytes = BitConverter.GetBytes(Convert.ToUInt16(Convert.ToByte(data)));
                    break;
                case DataItemType.t_8bit:
                    bytes = BitConverter.GetBytes(Convert.ToUInt16(Convert.ToByte(data)));
                    break;
                case DataItemType.t_16bit:
                    bytes = BitConverter.GetBytes(Convert.ToUInt16(data));
                    break;
                default:
                    bytes = new byte[0];
                    break;
            }

            return bytes;
        }
        #endregion

        #region BCI stuff
        /// <summary>
        /// Method to build BCI.
        /// </summary>
        /// <param name="service">The GATT service.</param>
        /// <returns>The BLE characteristic info.</returns>
        public static BLECharacteristicInfo BuildBCI(GATTService service)
        {
            // The last characteristic in the service's array is the one used; an empty array gives
            // index -1 and throws IndexOutOfRangeException.
            return new BLECharacteristicInfo() { ServiceUUID = service.Uuid, CharacteristicUUID = service.Characteristics[service.Characteristics.Length - 1].Uuid };
        }
        #endregion
    }
}
