/*
 * Whether the app is in the foreground (0) or background (1).
 */
namespace MobileDiagnosticApp.Core.Models.Phone
{
    public enum AppState
    {
        Foreground,
        Background
    }
}
