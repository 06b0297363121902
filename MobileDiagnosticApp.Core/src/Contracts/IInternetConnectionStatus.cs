using MobileDiagnosticApp.Core.Models;
using System.Threading.Tasks;

namespace MobileDiagnosticApp.Core.Contracts
{
    /// <summary>
    /// When useThreashold is true, the check applies a threshold before reporting online.
    /// </summary>
    public interface IInternetConnectionStatus
    {
        Task<InternetConnectionStatusModel> IsInternetConnected(bool useThreashold = true);
    }
}
