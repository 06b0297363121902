/*
 * Request carrying one fault in Data for a boat profile, user and device.
 */
namespace MobileDiagnosticApp.Cloud.Models.Faults.Requests
{
    public class AddUpdateFaultRequest
    {
        public string UserId { get; set; }

        public string DeviceId { get; set; }

        public string BoatProfileId { get; set; }

        public FaultViewModel Data { get; set; }
    }
}
