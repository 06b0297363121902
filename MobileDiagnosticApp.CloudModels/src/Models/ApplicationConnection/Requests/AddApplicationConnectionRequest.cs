/*
 * Wraps one application connection record under Data as a request body.
 */
namespace MobileDiagnosticApp.Cloud.Models.ApplicationConnection.Requests
{
    public class AddApplicationConnectionRequest
    {
        public ApplicationConnectionViewModel Data { get; set; }
    }
}
