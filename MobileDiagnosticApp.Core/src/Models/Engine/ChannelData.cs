using System.Collections.Generic;
using System.Text;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    /// <summary>
    /// Holds one channel's samples as raw strings, raw doubles and converted values, each in its
    /// own list.
    /// </summary>
    public class ChannelData
    {
        /// <summary>
        /// SPN data
        /// </summary>
        public uint ChannelID { get; set; }

        /// <summary>
        /// List of strings for the byte data
        /// </summary>
        public List<string> RawDataString { get; set; }

        /// <summary>
        /// List of raw double data
        /// </summary>
        public List<double> RawDataDouble { get; set; }

        /// <summary>
        /// List of converted data
        /// </summary>
        public List<double> ConvertedData { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ChannelData()
        {
            // Lists start empty so callers can add samples and ToString never meets null.
            RawDataString = new List<string>();
            RawDataDouble = new List<double>();
            ConvertedData = new List<double>();
        }

        /// <summary>
        /// ToString Override
        /// </summary>
        /// <returns>object as string</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            //Print SPN
            sb.AppendLine("ChannelID:" + ChannelID);

            //Print RawDataString
            string rDataString = "";
            // Items are concatenated with no separator, so the output is only for reading in logs.
            foreach (var item in RawDataString)
            {
                rDataString += item;
            }
            sb.AppendLine("RawStringData:[" + rDataString + "]");

            //Print RawDataDouble
            string rDataDouble = "";
            foreach (var item in RawDataDouble)
            {
                rDataDouble += item.ToString();
            }
            sb.AppendLine("RawDoubleData:[" + rDataDouble + "]");

            //Print ConvertedData
            string convData = "";
            foreach (var item in ConvertedData)
            {
                convData += item.ToString();
            }
            sb.AppendLine("RawConvertedData:[" + convData + "]");

            return sb.ToString();
        }
    } 
}
