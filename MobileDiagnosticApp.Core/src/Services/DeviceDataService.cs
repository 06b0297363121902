using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Engine;
using Newtonsoft.Json;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.DeviceDataService))]
namespace MobileDiagnosticApp.Core.Services
{
    /// <summary>
    /// Parses the definition files that FileManager reads. The GATT profile and the universal data
    /// items are loaded once and kept; the JSON files are parsed on each call.
    /// </summary>
    public class DeviceDataService : IDeviceDataService
    {
        private readonly IFileManager _fileManager;
        private readonly GATT _gattProfile;
        private SmartCraftData _smartCraftData;

        public DeviceDataService()
        {
            _fileManager = DependencyService.Get<IFileManager>();
            // GetGattProfile is synchronous, so the profile is loaded here. FileManager parses it
            // on a pool thread, so the wait cannot block its own work.
            _gattProfile = _fileManager.GetGattProfile().Result;
        }

        public async Task<EngineServiceConfig> GetEngineServiceConfig()
        {
            return JsonConvert.DeserializeObject<EngineServiceConfig>(await _fileManager.GetEngineServiceConfig());
        }

        /// <summary>
        /// The file is named after the service with its spaces removed, as the broker keys are:
        /// "Engine Data Service" reads BLEServiceInfo.EngineDataService.txt.
        /// </summary>
        public async Task<BLEServiceInfo> GetBLEServiceInfo(string serviceName)
        {
            return JsonConvert.DeserializeObject<BLEServiceInfo>(await _fileManager.GetBLEServiceInfoJsonAsync(serviceName.Replace(" ", "")));
        }

        public async Task<SmartcraftProfile> GetSmartcraftProfile()
        {
            return JsonConvert.DeserializeObject<SmartcraftProfile>(await _fileManager.GetSmartcraftProfileJsonAsync());
        }

        public GATT GetGattProfile()
        {
            return _gattProfile;
        }

        public async Task<SmartCraftData> GetUniversalDataItems()
        {
            if (_smartCraftData == null)
            {
                var udi = await _fileManager.GetUniversalDataItems();
                _smartCraftData = new SmartCraftData { DataItems = udi.SmartCraftDataItem.Select(ToDataItem).ToList() };
            }

            return _smartCraftData;
        }

        /// <summary>
        /// This service subscribes to no messages, so there is nothing to remove.
        /// </summary>
        public void RequestUnsubscribeFromMessages()
        {
        }

        /// <summary>
        /// The XML keeps every value as text. Bits are "startBit,bitLength,name" fields and Enum
        /// "value=text" pairs, each separated by ";"; AccessPoint lists names separated by ",".
        /// A missing Gain counts as 1.
        /// </summary>
        private static SmartCraftDataItem ToDataItem(UDISmartCraftDataItem item)
        {
            return new SmartCraftDataItem
            {
                UniversalId = item.Id,
                Name = item.Name,
                Min = ToDouble(item.Min, 0),
                Max = ToDouble(item.Max, 0),
                Gain = ToDouble(item.Gain, 1),
                Type = (DataItemType)Enum.Parse(typeof(DataItemType), item.Type),
                Units = item.Units,
                EnumDictionary = item.Enum?.Split(';').Select(e => e.Split('=')).ToDictionary(e => int.Parse(e[0]), e => e[1]),
                Bits = item.Bits?.Split(';').Select(b => b.Split(',')).Select(b => new DataItemBits(uint.Parse(b[0]), uint.Parse(b[1]), b[2])).ToList(),
                Group = item.Group,
                ReadWrite = item.ReadWrite == null ? ReadWrite.None : (ReadWrite)Enum.Parse(typeof(ReadWrite), item.ReadWrite),
                AccessPoint = item.AccessPoint?.Split(',').Select(a => (DataItemAccessPoint)Enum.Parse(typeof(DataItemAccessPoint), a)).ToList(),
                AccessType = item.AccessType
            };
        }

        private static double ToDouble(string text, double missing)
        {
            return string.IsNullOrEmpty(text) ? missing : double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
