/*
 * Exposes screen and app dimensions, scale, and device brand, model, OS, OS version, provider and
 * id, all read-only.
 */
namespace MobileDiagnosticApp.Core.Contracts
{
    public interface IPhoneInfo
    {
        double ScreenWidth { get; }

        double ScreenHeight { get; }

        double AppWidth { get; }

        double AppHeight { get; }

        double Scale { get; }

        string Brand { get; }

        string Model { get; }

        string Os { get; }

        string OsVersion { get; }

        string Provider { get; }

        string Id { get; }

    }
}
