using System.Threading.Tasks;
using Flurl.Http;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Models;
using MobileDiagnosticApp.Core.Services.Cloud;
using Plugin.Connectivity;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Core.Services.InternetConnectionStatus))]
namespace MobileDiagnosticApp.Core.Services
{
    /// <summary>
    /// The device's connection comes from Plugin.Connectivity. The cloud server counts as online when
    /// it answers at the cloud address at all (any HTTP status); with the threshold, only an answer
    /// within ThresholdSeconds counts.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class InternetConnectionStatus : IInternetConnectionStatus
    {
        const int ThresholdSeconds = 5;

        public async Task<InternetConnectionStatusModel> IsInternetConnected(bool useThreshold = true)
        {
            var status = new InternetConnectionStatusModel
            {
                IsInternetConnectionOnline = CrossConnectivity.Current.IsConnected,
                ConnectionStatus = InternetConnectionStatusEnum.MercuryServerOffline
            };
            if (!status.IsInternetConnectionOnline)
                return status;

            try
            {
                var request = CloudConstants.MercuryCloudUrl.AllowAnyHttpStatus();
                if (useThreshold)
                    request = request.WithTimeout(ThresholdSeconds);
                await request.GetAsync();
                status.ConnectionStatus = InternetConnectionStatusEnum.MercuryServerOnline;
            }
            catch (FlurlHttpException)
            {
            }
            return status;
        }
    }
}
