/*
 * Implicit values 0 to 3 make RW (3) equal to R | W.
 */
namespace MobileDiagnosticApp.Core.Models.Engine
{
    public enum ReadWrite
    {
        None,
        R,
        W,
        RW
    }
}
