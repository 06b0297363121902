/*
 * Request sending a list of module addresses for a user. Data starts null until it is assigned.
 */
using System.Collections.Generic;

namespace MobileDiagnosticApp.Cloud.Models.ModuleAddress.Requests
{
    public class PushModuleAddressesRequest
    {
        public string UserId { get; set; }

        public List<ModuleAddressViewModel> Data { get; set; }
    }
}
