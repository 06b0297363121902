/*
 * Exposes the device's current orientation as a text value that callers can read.
 */
namespace MobileDiagnosticApp.Core.AppCenter
{
    public interface IOrientationProvider
    {
        string OrientationState { get; }
    }
}
