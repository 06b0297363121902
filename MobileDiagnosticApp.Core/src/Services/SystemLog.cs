/*
 * Lazily creates a single logger that forwards each message level to the platform ISystemLog found
 * through Xamarin.Forms DependencyService. When no implementation is registered, every logging
 * call does nothing instead of failing.
 */
using MobileDiagnosticApp.Core.Contracts;
using Xamarin.Forms;

namespace MobileDiagnosticApp.Core.Services
{
    public class SystemLog
    {
        private static ISystemLog _sLog;

        private static SystemLog _instance;

        private SystemLog(ISystemLog sLog)
        {
            // The logger is stored in a static field, so it is shared by the one instance.
            _sLog = sLog;
        }

        public static SystemLog Instance
        {
            get
            {
                // The first read of Instance resolves the platform logger; later reads reuse that
                // same object.
                if (_instance == null)
                {
                    _instance = new SystemLog(DependencyService.Get<ISystemLog>());
                }

                return _instance;
            }
        }

        public void Debug(string msg)
        {
            _sLog?.Debug(msg);
        }

        public void Error(string msg)
        {
            _sLog?.Error(msg);
        }

        public void Info(string msg)
        {
            _sLog?.Info(msg);
        }

        public void Warn(string msg)
        {
            _sLog?.Warn(msg);
        }

        public void Wtf(string msg)
        {
            _sLog?.Wtf(msg);
        }
    }
}
