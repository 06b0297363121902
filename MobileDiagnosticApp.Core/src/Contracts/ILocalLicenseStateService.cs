/*
 * Declares one call that updates local license state from a License.
 */
using MobileDiagnosticApp.Core.Models.License;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface ILocalLicenseStateService
    {
        void UpdateLicenseState(Models.License.License license);
    }
}
