/*
 * Loads configuration data: engine service config, BLE service info and the SmartCraft profile as
 * strings, GATT and universal data items as typed models.
 */
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Engine;
using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IFileManager
    {
        Task<string> GetEngineServiceConfig();

        Task<string> GetBLEServiceInfoJsonAsync(string serviceType);

        Task<string> GetSmartcraftProfileJsonAsync();

        Task<GATT> GetGattProfile();

        Task<UDI> GetUniversalDataItems();
    }
}
