// Stand-in for the Microsoft.AppCenter SDK (namespace Microsoft.AppCenter), which is not served
// here: only the members the app calls. Nothing is sent anywhere; App Center's own log lines, the
// analytics events and the error reports are written to the log. The app's system log (ISystemLog
// in MobileDiagnosticApp.Core) cannot be reached from here without a reference cycle (Core uses
// this assembly), so the log is standard error, one "level/tag: message" line each.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    /// <summary>
    /// The lowest level AppCenterLog writes.
    /// </summary>
    public enum LogLevel
    {
        Verbose,
        Info
    }

    public static class AppCenter
    {
        const string InstallIdFile = "install_id";

        /// <summary>
        /// True once Start has run in this process.
        /// </summary>
        public static bool Configured { get; private set; }

        public static LogLevel LogLevel { get; set; } = LogLevel.Info;

        /// <summary>
        /// Starts the given services (Analytics, Crashes). Crashes then hooks unhandled exceptions
        /// and handles the report that the last session left, if it crashed.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
            AppCenterLog.Info("AppCenter", "Started services: " + string.Join(", ", services.Select(s => s.Name)));
            if (services.Contains(typeof(Crashes.Crashes)))
                Crashes.Crashes.Start();
        }

        /// <summary>
        /// The id of this installation: made on first call and kept in a file, so it stays the
        /// same across restarts.
        /// </summary>
        public static Task<Guid?> GetInstallIdAsync()
        {
            var path = StorageFile(InstallIdFile);
            if (!File.Exists(path) || !Guid.TryParse(File.ReadAllText(path).Trim(), out var id))
            {
                id = Guid.NewGuid();
                File.WriteAllText(path, id.ToString());
            }
            return Task.FromResult<Guid?>(id);
        }

        /// <summary>
        /// A file in the SDK's folder under the user's Personal folder.
        /// </summary>
        internal static string StorageFile(string name)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), ".appcenter");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }
    }

    public static class AppCenterLog
    {
        public static void Info(string tag, string message)
        {
            if (AppCenter.LogLevel <= LogLevel.Info)
                Write("I", tag, message);
        }

        internal static void Write(string level, string tag, string message)
        {
            Console.Error.WriteLine($"{level}/{tag}: {message}");
        }
    }
}
