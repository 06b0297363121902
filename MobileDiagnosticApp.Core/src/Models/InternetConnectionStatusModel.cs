namespace MobileDiagnosticApp.Core.Models
{
    /// <summary>
    /// Result of an internet check: whether the connection is up and whether the server answered.
    /// </summary>
    public class InternetConnectionStatusModel
    {
        public bool IsInternetConnectionOnline { get; set; }
        public InternetConnectionStatusEnum ConnectionStatus { get; set; }
    }
}
