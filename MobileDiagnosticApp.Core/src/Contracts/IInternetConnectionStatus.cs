using MobileDiagnosticApp.Core.Models;
using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Contracts
{
    /// <summary>
    /// When useThreshold is true, the check applies a threshold before reporting online.
    /// </summary>
    public interface IInternetConnectionStatus
    {
        Task<InternetConnectionStatusModel> IsInternetConnected(bool useThreshold = true);
    }
}
