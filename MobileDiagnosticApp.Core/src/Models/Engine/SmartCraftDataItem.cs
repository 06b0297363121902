using System;
using System.Collections.Generic;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    /// <summary>
    /// Typed form of a data item; Min, Max and Gain are numbers here but strings in the XML form.
    /// </summary>
    public class SmartCraftDataItem
    {
        /// <summary>
        /// Gets or sets the universal identifier.
        /// </summary>
        /// <value>The universal identifier.</value>
        public uint UniversalId { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the minimum.
        /// </summary>
        /// <value>The minimum.</value>
        public double Min { get; set; }

        /// <summary>
        /// Gets or sets the maximum.
        /// </summary>
        /// <value>The maximum.</value>
        public double Max { get; set; }

        public DataItemType Type { get; set; }

        /// <summary>
        /// Gets or sets the gain.
        /// </summary>
        /// <value>The gain.</value>
        public double Gain { get; set; }

        /// <summary>
        /// Gets or sets the units.
        /// </summary>
        /// <value>The units.</value>
        public string Units { get; set; }

        public Dictionary<int, string> EnumDictionary { get; set; }

        public List<DataItemBits> Bits { get; set; }

        public string Group { get; set; }

        public string DataItemSource { get; set; }

        //CT-250
        public ReadWrite ReadWrite { get; set; }
        public List<DataItemAccessPoint> AccessPoint { get; set; }
        public string AccessType { get; set; }
    }

    /// <summary>
    /// Describes one named bit field inside a data item value.
    /// </summary>
    public struct DataItemBits
    {
        public uint StartBit;
        public uint BitLength;
        public string Name;

        public DataItemBits(uint startBit, uint bitLength, string name)
        {
            StartBit = startBit;
            BitLength = bitLength;
            Name = name;
        }
    }
}
