/*
 * Routes BLE events to named recipients. An IBLEService publishes changed, write and
 * descriptor-write events through MessagingCenter; the broker looks up the event's characteristic
 * UUID in its table, builds a key from the registered recipient name and the event type, and
 * republishes the same data with itself as sender. Events for UUIDs that were never registered are
 * dropped. Characteristics must therefore be registered before their events arrive. Listeners can
 * compute the matching key with the public BuildMessageKey.
 */
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.BLE;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.Helpers.BLEMessageBroker))]
namespace MobileDiagnosticApp.Core.Services.Helpers
{
    public class BLEMessageBroker : IBLEMessageBroker
    {

        /// <summary>
        /// Dictionary to store messages for characteristics being monitored by the system and the 
        /// name of the message recipient.
        /// </summary>
        Dictionary<string, MessageRecipient> _CharacteristicTable;


        public BLEMessageBroker()
        {
            // The table is created before subscribing because each handler reads it as soon as a
            // message arrives.
            _CharacteristicTable = new Dictionary<string, MessageRecipient>();
            UnsubscribeFromMessages();
            SubscribeToMessages();
        }

        void SubscribeToMessages()
        {
            // Only messages whose sender is typed as IBLEService reach these handlers. The sender
            // itself is ignored and only the data is passed on.
            MessagingCenter.Subscribe<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_CHANGED, (sender, arg) => OnCharacteristicChanged(arg));
            MessagingCenter.Subscribe<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_WRITE, (sender, arg) => OnCharacteristicWrite(arg));
            MessagingCenter.Subscribe<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_DESCRIPTOR_WRITE, (sender, arg) => OnDescriptorWrite(arg));
        }


        void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_CHANGED);
            MessagingCenter.Unsubscribe<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_WRITE);
            MessagingCenter.Unsubscribe<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_DESCRIPTOR_WRITE);
        }

        void OnCharacteristicChanged(BLECharacteristicData bcd)
        {
            // The lookup uses the dictionary's default string comparer, so the UUID must match the
            // registered one exactly, including letter case. A null UUID makes the lookup throw.
            var recipient = GetMessageRecipientFromCharUUID(bcd.UUID);
            if (recipient == null)
            {
                return;
            }

            var key = BuildMessageKey(recipient, BLEMessageTypes.CharacteristicChanged);
            // Subscribers must subscribe with IBLEMessageBroker as the sender type to receive
            // this, because the broker sends as itself.
            MessagingCenter.Send<IBLEMessageBroker, BLECharacteristicData>(this, key, bcd);
        }

        void OnCharacteristicWrite(BLECharacteristicData bcd)
        {
            var recipient = GetMessageRecipientFromCharUUID(bcd.UUID);
            if (recipient == null)
            {
                return;
            }

            var key = BuildMessageKey(recipient, BLEMessageTypes.CharacteristicWrite);
            MessagingCenter.Send<IBLEMessageBroker, BLECharacteristicData>(this, key, bcd);
        }

        void OnDescriptorWrite(BLECharacteristicData bcd)
        {
            var recipient = GetMessageRecipientFromCharUUID(bcd.UUID);
            if (recipient == null)
            {
                return;
            }

            var key = BuildMessageKey(recipient, BLEMessageTypes.DescriptorWrite);
            MessagingCenter.Send<IBLEMessageBroker, BLECharacteristicData>(this, key, bcd);
        }


        string GetMessageRecipientFromCharUUID(string charuuid)
        {
            // A characteristic that was never registered has no recipient, so its events are
            // dropped.
            _CharacteristicTable.TryGetValue(charuuid, out var recipient);

            // Only the recipient name is used for routing. The stored service UUID plays no part
            // here.
            return recipient == null ? null : recipient.Name;
        }

        #region interface implementation

        /// <summary>
        /// Removes spaces only, then appends the enum name. For example, "Engine Data" with
        /// CharacteristicChanged gives "EngineData_CharacteristicChanged". A null name throws.
        /// </summary>
        public string BuildMessageKey(string name, BLEMessageTypes type)
        {
            name = name.Replace(" ", "");

            var key = new StringBuilder();
            key.Append(name);
            key.Append("_");
            key.Append(type.ToString());

            return key.ToString();
        }

        /// <summary>
        /// The first registration of a UUID wins. A later call with the same UUID is ignored, even
        /// if it passes a different name, so events keep going to the original recipient.
        /// </summary>
        public void RegisterCharacteristic(string charuuid, string name, string serviceuuid)
        {
            if (!_CharacteristicTable.ContainsKey(charuuid))
            {
                var rec = new MessageRecipient()
                {
                    Name = name,
                    ServiceUUID = serviceuuid
                };

                _CharacteristicTable.Add(charuuid, rec);
            }

        }

        /// <summary>
        /// Every characteristic of the service is registered under the service's name, so they all
        /// share one key prefix and one recipient.
        /// </summary>
        public void RegisterService(BLEServiceInfo serviceinfo)
        {
            foreach (var c in serviceinfo.Characteristics)
            {
                RegisterCharacteristic(c.CharacteristicUUID, serviceinfo.Name, serviceinfo.UUID);
            }
        }

        /// <summary>
        /// Same mapping as the BLEServiceInfo overload, taking the name and UUIDs from a
        /// GATTService.
        /// </summary>
        public void RegisterService(GATTService service)
        {
            foreach (var c in service.Characteristics)
            {
                RegisterCharacteristic(c.Uuid, service.Name, service.Uuid);
            }
        }
        #endregion

    }





}
