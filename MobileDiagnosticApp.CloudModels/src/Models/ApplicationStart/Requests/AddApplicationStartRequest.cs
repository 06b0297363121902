/*
 * Wraps one application start record under Data as a request body.
 */
namespace MobileDiagnosticApp.Cloud.Models.ApplicationStart.Requests
{
    public class AddApplicationStartRequest
    {
        public ApplicationStartViewModel Data { get; set; }
    }
}
