/*
 * Defines an abstract base for GATT services, together with XmlSerializer classes for a GATT
 * layout document, a message recipient type and module event-name strings. GATT is the root
 * element. Its services appear as repeated Service elements, and each one holds Name, Uuid and a
 * Characteristics wrapper of Characteristic elements with their own Name and Uuid.
 */
namespace MobileDiagnosticApp.Core.Models.BLE
{
    using System.Xml.Serialization;

    public abstract class BluetoothGattService
    {
        #region Members
        
        protected bool _initialized;
        
        /// <summary>
        /// This is the public GATTService description tied to this instance, and it is null until
        /// assigned.
        /// </summary>
        public GATTService _gattServiceInfo;
        
        /// <summary>
        /// Holds a descriptor UUID in 128-bit text form. It is stored per instance and, as a public
        /// field, callers can overwrite it.
        /// </summary>
        public string _characteristicDescriptorUUID = "00002902-0000-1000-8000-00805f9b34fb";

        #endregion
    }

    /// <summary>
    /// Namespace "" keeps the root element unqualified. An example document:
    /// &lt;GATT&gt;&lt;Service&gt;&lt;Name&gt;…&lt;/Name&gt;&lt;Uuid&gt;…&lt;/Uuid&gt;&lt;Characteristics&gt;&lt;Characteristic&gt;&lt;Name&gt;…&lt;/Name&gt;&lt;Uuid&gt;…&lt;/Uuid&gt;&lt;/Characteristic&gt;&lt;/Characteristics&gt;&lt;/Service&gt;&lt;/GATT&gt;.
    /// </summary>
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    [XmlTypeAttribute(AnonymousType = true)]
    public class GATT
    {
        #region Properties
        private GATTService[] serviceField;

        /// <summary>
        /// XmlElement on an array flattens it, so each service is a direct Service child of GATT
        /// with no wrapper element.
        /// </summary>
        [XmlElement("Service")]
        public GATTService[] Service
        {
            get
            {
                return this.serviceField;
            }
            set
            {
                this.serviceField = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// AnonymousType keeps this type from appearing as a named type in a generated schema.
    /// </summary>
    [XmlTypeAttribute(AnonymousType = true)]
    public class GATTService
    {
        #region Properties
        private string nameField;
        private string uuidField;
        private GATTServiceCharacteristic[] characteristicsField;

        /// <summary>
        /// Name and Uuid have no attributes, so they serialize as child elements with those exact
        /// names.
        /// </summary>
        public string Name
        {
            get
            {
                return nameField;
            }
            set
            {
                nameField = value;
            }
        }

        public string Uuid
        {
            get
            {
                return uuidField;
            }
            set
            {
                uuidField = value;
            }
        }

        /// <summary>
        /// XmlArrayItem keeps a Characteristics wrapper element whose children are named
        /// Characteristic.
        /// </summary>
        [XmlArrayItem("Characteristic", IsNullable = false)]
        public GATTServiceCharacteristic[] Characteristics
        {
            get
            {
                return characteristicsField;
            }
            set
            {
                characteristicsField = value;
            }
        }
        #endregion
    }

    [XmlTypeAttribute(AnonymousType = true)]
    public class GATTServiceCharacteristic
    {
        #region Properties
        private string nameField;
        private string uuidField;

        public string Name
        {
            get
            {
                return nameField;
            }
            set
            {
                nameField = value;
            }
        }

        public string Uuid
        {
            get
            {
                return uuidField;
            }
            set
            {
                uuidField = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Service a message is aimed at.
    /// </summary>
    public class MessageRecipient
    {
        public string Name { get; set; }
        public string ServiceUUID { get; set; }
    }

    public class ModuleConstants
    {
        public ModuleConstants() { }

        /// <summary>
        /// These are completion and progress keys for module operations, from serial verification
        /// to fault-log and RPM-band downloads. Like the other constant classes, the fields are
        /// public and static.
        /// </summary>
        public static string MODULE_VERIFY_ID_COMPLETE = "Module Serial # Verified";
        public static string MODULE_DOWNLOAD_FAULTS_COMPLETE = "Module Download FaultLog completed";
        public static string MODULE_SET_PAGE_COMPLETE = "Module Set Current Page Completed";
        public static string MODULE_GET_CURRENT_PAGE = "Module Get Current Page Response";
        public static string MODULE_GET_APPLICATION_TYPE = "Module Get Application Type";
        public static string MODULE_USER_COMMAND_RESPONSE = "Module User Command Response";
        public static string MODULE_DOWNLOAD_RPMBANDS_COMPLETE = "Module Download RPMBands Complete";
        public static string MODULE_DOWNLOAD_IN_PROGRESS = "Module Download Log InProgress";
    }
}
