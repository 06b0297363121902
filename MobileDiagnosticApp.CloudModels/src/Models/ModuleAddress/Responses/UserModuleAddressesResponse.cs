/*
 * Response listing a user's module addresses. ModuleAddresses starts as an empty list, so code
 * filling it can add to it without creating it first.
 */
using System.Collections.Generic;

namespace MobileDiagnosticApp.Cloud.Models.ModuleAddress.Responses
{
    public class UserModuleAddressesResponse
    {
        public string UserId { get; set; }

        public List<ModuleAddressViewModel> ModuleAddresses { get; set; }

        public UserModuleAddressesResponse()
        {
            ModuleAddresses = new List<ModuleAddressViewModel>();
        }
    }
}
