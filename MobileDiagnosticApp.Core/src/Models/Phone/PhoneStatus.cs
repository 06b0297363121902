namespace MobileDiagnosticApp.Core.Models.Phone
{
    /// <summary>
    /// Whether the app is in the foreground, set by the app's lifecycle handlers.
    /// </summary>
    public static class PhoneStatus
    {
        public static AppState ApplicationState { get; set; }
    }
}
