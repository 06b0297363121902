namespace MobileDiagnosticApp.Core.Services.Cloud
{
    /// <summary>
    /// Only values appear here; whatever code reads them is not in this class.
    /// </summary>
    public static class CloudConstants
    {
        #region Cloud URLs

        // Prod Cloud 
        public static string MercuryCloudUrl = System.Environment.GetEnvironmentVariable("MDA_CLOUD_URL") ?? "https://api.diagnostics.example/api/v1/";

        // MDA API Key
        public static string MercuryMdaApiKey = "YOUR_API_KEY";

        // This is the licensing product code for the diagnostic application.
        public static string LicensingProductCode = "MDA_V1";
        #endregion
    }
}
