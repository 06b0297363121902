// The stand-in phone itself (no Android counterpart): where its storage lies on this computer, how
// it shows what a phone would show (one console line each), and its system services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Android.StandIn
{
    public static class Phone
    {
        static string s_root;
        static string s_packageName;
        static readonly Dictionary<string, Java.Lang.Object> s_services = new Dictionary<string, Java.Lang.Object>();

        /// <summary>
        /// The folder that holds the phone's storage: $ANDROID_STANDIN_HOME, else ~/AndroidStandIn.
        /// </summary>
        public static string Root
        {
            get => s_root ??= Environment.GetEnvironmentVariable("ANDROID_STANDIN_HOME")
                              ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AndroidStandIn");
            set => s_root = value;
        }

        /// <summary>Shared (external) storage, /storage/emulated/0 on a phone.</summary>
        public static string ExternalStorage => Path.Combine(Root, "storage", "emulated", "0");

        /// <summary>The package of the installed app, read from the AndroidManifest.xml next to it.</summary>
        public static string PackageName
        {
            get
            {
                if (s_packageName == null)
                {
                    var manifest = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
                    s_packageName = File.Exists(manifest)
                        ? (string)XDocument.Load(manifest).Root.Attribute("package")
                        : System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "app";
                }
                return s_packageName;
            }
            set => s_packageName = value;
        }

        /// <summary>Shows on the console what the phone would show on its screen or in its log.</summary>
        public static void Show(string what)
        {
            Console.WriteLine("[phone] " + what);
        }

        internal static Java.Lang.Object GetSystemService(string name)
        {
            lock (s_services)
            {
                if (!s_services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        "bluetooth" => new Bluetooth.BluetoothManager(),
                        Content.Context.NotificationService => new App.NotificationManager(),
                        Content.Context.AudioService => new Media.AudioManager(),
                        Content.Context.VibratorService => new OS.Vibrator(),
                        _ => null
                    };
                    s_services[name] = service;
                }
                return service;
            }
        }
    }
}
