/*
 * Blocks repeated taps with a Locked flag on each object and a five-second timeout shared by every
 * object. AcquireTapLock returns true when it sets the flag. It also returns true when the flag is
 * already set but the previous call from any object was more than five seconds ago. ReleaseTapLock
 * clears the flag.
 */
namespace MobileDiagnosticApp.Core.Contracts
{
    using System;

    public static class TapLockExtensions
    {
        private static DateTime _lastTappedTime = DateTime.Now;

        public static bool AcquireTapLock(this ITapLock obj)
        {
            try
            {
                TapLockVars tapLock;
                tapLock = obj.TapLockVars;
                if (!tapLock.Locked)
                {
                    tapLock.Locked = true;
                    obj.TapLockVars = tapLock;
                    if (tapLock.Locked)
                        return true;
                }

                // The finally block resets the time on every call, including refused ones. With
                // the flag held and a call at 0 seconds, calls at 3 and 9 seconds return false and
                // then true, because 3+5 < 9. That true leaves Locked set.
                return _lastTappedTime.AddSeconds(5) < DateTime.Now;
            }
            finally
            {
                _lastTappedTime = DateTime.Now;
            }
        }

        public static void ReleaseTapLock(this ITapLock obj)
        {
            TapLockVars tapLock;
            tapLock = obj.TapLockVars;
            tapLock.Locked = false;
            obj.TapLockVars = tapLock;
        }
    }
}
