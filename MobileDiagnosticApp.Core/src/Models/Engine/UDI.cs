/*
 * Root type for XmlSerializer. Each SmartCraftDataItem child element becomes one entry of the
 * array, and the root carries no XML namespace.
 */
using System.Xml.Serialization;

namespace MobileDiagnosticApp.Core.Models.Engine
{
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class UDI
    {

        private UDISmartCraftDataItem[] smartCraftDataItemField;

        /// <summary>
        /// The element name is fixed here, so renaming the property leaves the XML it matches
        /// unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("SmartCraftDataItem")]
        public UDISmartCraftDataItem[] SmartCraftDataItem
        {
            get
            {
                return this.smartCraftDataItemField;
            }
            set
            {
                this.smartCraftDataItemField = value;
            }
        }
    }
}
