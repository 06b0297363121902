namespace MobileDiagnosticApp.Core.Models
{
    /// <summary>
    /// Status of internet connection used for cloud login
    /// </summary>
    public enum InternetConnectionStatusEnum
    {
        /// <summary>
        /// Reports whether the server can be reached for cloud login.
        /// </summary>
        MercuryServerOnline,
        MercuryServerOffline
    }
}
