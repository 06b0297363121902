/*
 * On is 0 and Off is 1, so default(OnOffToggle) is On.
 */
namespace MobileDiagnosticApp.Core.Services
{
    public enum OnOffToggle
    {
        On,
        Off
    }
}
