/*
 * A struct holding one flag, Locked, which ITapLock reads and replaces as a whole.
 */
namespace MobileDiagnosticApp.Core.Contracts
{
    public struct TapLockVars
    {
        public bool Locked;
    }

    public interface ITapLock
    {
        TapLockVars TapLockVars { get; set; }
    }
}
