/*
 * Declares a single call that returns the system log as text.
 */
namespace MobileDiagnosticApp.Core.Contracts
{
    public interface ICrashHelper
    {
        string GetSystemLog();
    }
}
