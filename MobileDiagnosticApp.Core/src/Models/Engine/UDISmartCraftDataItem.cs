/*
 * Maps one XML element's attributes onto properties for XmlSerializer. Id is parsed as an unsigned
 * 16-bit number: a missing id reads as 0, and a non-numeric value or one outside 0 to 65535 makes
 * deserialization fail. Every other attribute, including Min, Max, Gain, Type, Enum and Bits, is
 * kept as raw text, and parsing is left to whoever consumes the object. An attribute absent from
 * the element leaves its property null.
 */
using System.Xml.Serialization;

namespace MobileDiagnosticApp.Core.Models.Engine
{


    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class UDISmartCraftDataItem
    {
        /// <summary>
        /// This is the only field with a numeric type. All the others hold text exactly as it
        /// appeared in the attribute.
        /// </summary>
        private ushort idField;

        private string nameField;

        private string minField;

        private string maxField;

        private string gainField;

        private string typeField;

        private string unitsField;

        private string enumField;

        private string bitsField;

        private string groupField;

        private string readWriteField;

        private string accessPointField;

        private string accessTypeField;

        /// <summary>
        /// No name is given, so the attribute takes the property name, and that holds for every
        /// attribute below. Renaming any of these properties changes the XML it matches.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ushort Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <summary>
        /// Kept as text, unlike the double Min and Max on SmartCraftDataItem, so any conversion
        /// between the two has to parse these strings.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Min
        {
            get
            {
                return this.minField;
            }
            set
            {
                this.minField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Max
        {
            get
            {
                return this.maxField;
            }
            set
            {
                this.maxField = value;
            }
        }

        /// <summary>
        /// An empty attribute yields an empty string and a missing one yields null, never zero, so
        /// a parser must handle both.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Gain
        {
            get
            {
                return this.gainField;
            }
            set
            {
                this.gainField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Units
        {
            get
            {
                return this.unitsField;
            }
            set
            {
                this.unitsField = value;
            }
        }

        /// <summary>
        /// Enum, Bits, ReadWrite and AccessPoint arrive as single strings. SmartCraftDataItem holds
        /// them as a dictionary, a list of bit ranges, a ReadWrite value and a list, so any
        /// splitting happens outside this class.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Enum
        {
            get
            {
                return this.enumField;
            }
            set
            {
                this.enumField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Bits
        {
            get
            {
                return this.bitsField;
            }
            set
            {
                this.bitsField = value;
            }
        }

        /// <summary>
        /// XML attribute names are case-sensitive, so an attribute spelled group would not fill
        /// this property.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Group
        {
            get
            {
                return this.groupField;
            }
            set
            {
                this.groupField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReadWrite
        {
            get
            {
                return this.readWriteField;
            }
            set
            {
                this.readWriteField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AccessPoint
        {
            get
            {
                return this.accessPointField;
            }
            set
            {
                this.accessPointField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AccessType
        {
            get
            {
                return this.accessTypeField;
            }
            set
            {
                this.accessTypeField = value;
            }
        }
    }
}
