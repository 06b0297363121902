using MobileDiagnosticApp.Core.Contracts;
using GenericDataAccess;
using Mercury.Licensing.Infrastructure.Models;
using Newtonsoft.Json;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.License.DealerInfoStorageService))]
namespace MobileDiagnosticApp.Core.Services.License
{
    /// <summary>
    /// Keeps the dealer details the licence server gave at registration, as one JSON property in
    /// the same store as the licence.
    /// </summary>
    public class DealerInfoStorageService : ILocalStorageService<DealerInfoResponse>
    {
        readonly IRepositoryHelper _helper;
        const string DealerInfoKey = "LicenseDealerInfo";

        public DealerInfoStorageService()
        {
            _helper = DependencyService.Get<IRepositoryHelper>(DependencyFetchTarget.GlobalInstance);
        }

        public void Clear()
        {
            _helper.SetProperty(DealerInfoKey, (string)null);
        }

        public void Save(DealerInfoResponse model)
        {
            _helper.SetProperty(DealerInfoKey, JsonConvert.SerializeObject(model));
        }

        /// <summary>
        /// Null when nothing (or a null answer) was saved.
        /// </summary>
        public DealerInfoResponse Load()
        {
            var json = _helper.GetProperty(DealerInfoKey);
            return json == null ? null : JsonConvert.DeserializeObject<DealerInfoResponse>(json);
        }
    }
}
