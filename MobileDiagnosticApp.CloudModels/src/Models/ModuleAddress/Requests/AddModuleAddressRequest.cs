/*
 * Request adding one module address, held in Data, for a user.
 */
namespace MobileDiagnosticApp.Cloud.Models.ModuleAddress.Requests
{
    public class AddModuleAddressRequest
    {
        public string UserId { get; set; }

        public ModuleAddressViewModel Data { get; set; }
    }
}
