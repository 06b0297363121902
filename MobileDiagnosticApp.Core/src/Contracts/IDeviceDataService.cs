/*
 * Supplies configuration models: engine service config, BLE service info by name, SmartCraft
 * profile and universal data items asynchronously, and the GATT profile synchronously.
 */
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Engine;
using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IDeviceDataService
    {
        Task<EngineServiceConfig> GetEngineServiceConfig();

        Task<BLEServiceInfo> GetBLEServiceInfo(string serviceName);

        Task<SmartcraftProfile> GetSmartcraftProfile();

        GATT GetGattProfile();

        Task<SmartCraftData> GetUniversalDataItems();

        void RequestUnsubscribeFromMessages();
    }
}
