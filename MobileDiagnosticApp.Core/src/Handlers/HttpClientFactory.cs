/*
 * Gives Flurl HTTP handlers that accept a server certificate only when platform validation
 * reported no SSL policy errors.
 */
namespace MobileDiagnosticApp.Core.Handlers
{
    using System.Net.Http;
    using Flurl.Http.Configuration;
    using MobileDiagnosticApp.Core.Services;

    public class HttpClientFactory : DefaultHttpClientFactory
    {
        public override HttpMessageHandler CreateMessageHandler()
        {
            SystemLog logger = SystemLog.Instance;

            return new HttpClientHandler()
            {
                ClientCertificateOptions = ClientCertificateOption.Manual,
                ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, certChain, policyErrors) =>
                {
                    if (policyErrors == System.Net.Security.SslPolicyErrors.None)
                    {
                        return true;
                    }

                    // Any policy error is logged, and returning false makes the TLS handshake
                    // fail, which fails the request.
                    logger.Error($"SSL CERT VALIDATION FAIL");
                    return false;
                }
            };
        }
    }
}
