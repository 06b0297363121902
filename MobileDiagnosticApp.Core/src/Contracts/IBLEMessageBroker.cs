/*
 * Registers BLE services or characteristics and builds message keys from a name plus a
 * BLEMessageTypes value.
 */
using MobileDiagnosticApp.Core.Models.BLE;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IBLEMessageBroker
    {
        void RegisterService(BLEServiceInfo serviceinfo);

        void RegisterService(GATTService service);

        void RegisterCharacteristic(string charuuid, string name, string serviceuuid);

        string BuildMessageKey(string name, BLEMessageTypes type);
    }
}
