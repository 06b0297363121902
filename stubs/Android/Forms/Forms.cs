// Stand-in for the Forms class of Xamarin.Forms.Platform.Android: Forms.Init sets up a headless
// Xamarin.Forms platform (Device.PlatformServices, Device.Info, the system resources, the
// registrar), so that Application, pages, Shell, XAML, bindings and MessagingCenter run in a plain
// .NET process. Nothing is drawn: views are measured from their text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using AContext = global::Android.Content.Context;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static readonly object s_lock = new object();

        /// <summary>The activity that called Init (obsolete on Android, still used by the app).</summary>
        public static AContext Context { get; private set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Called by the activity (MainActivity) before it loads the app. A second call only
        /// changes Context.
        /// </summary>
        public static void Init(AContext activity, global::Android.OS.Bundle bundle)
        {
            lock (s_lock)
            {
                Context = activity;
                if (IsInitialized)
                    return;

                Device.PlatformServices = new HeadlessPlatformServices(activity);
                Device.Info = new HeadlessDeviceInfo(activity.Resources.DisplayMetrics);
                // The idiom is always Phone here, while the Android platform picks Tablet, TV or
                // Watch from the device configuration.
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, HeadlessResourcesProvider>();
                // Finds the renderers, effects and [assembly: Dependency] services of the loaded app.
                Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
                IsInitialized = true;
            }
        }
    }

    sealed class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient s_http = new HttpClient();
        readonly AContext _context;

        public HeadlessPlatformServices(AContext context)
        {
            _context = context;
        }

        public bool IsInvokeRequired => false;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub, while on Android the theme follows the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>There is no UI thread here: the action runs at once on the caller's thread.</summary>
        public void BeginInvokeOnMainThread(Action action) => action();

        public Ticker CreateTicker() => new HeadlessTicker();

        /// <summary>The loaded assemblies and everything the app's assemblies reference.</summary>
        public Assembly[] GetAssemblies()
        {
            var seen = AppDomain.CurrentDomain.GetAssemblies().GroupBy(a => a.FullName).ToDictionary(g => g.Key, g => g.First());
            // The Android platform returns only the AppDomain's loaded assemblies. This stub also
            // loads each referenced assembly that does not look like a framework one, once each,
            // and skips any whose load throws an IOException.
            var todo = new Stack<Assembly>(seen.Values.Append(_context.GetType().Assembly));
            while (todo.Count > 0)
            {
                foreach (var name in todo.Pop().GetReferencedAssemblies())
                {
                    if (seen.ContainsKey(name.FullName) || IsFramework(name.Name))
                        continue;
                    try
                    {
                        var a = Assembly.Load(name);
                        seen[name.FullName] = a;
                        todo.Push(a);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            return seen.Values.ToArray();
        }

        static bool IsFramework(string name) =>
            name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft.", StringComparison.Ordinal)
            || name == "netstandard" || name == "mscorlib";

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return string.Concat(hash.Select(b => b.ToString("x2")));
        }

        /// <summary>Android's named text sizes, in device-independent units.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // The sizes here are fixed, and targetElementType and useOldSizes are ignored, while
            // the Android platform uses both. Small and Default fall to the 14 of the default
            // case.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        /// <summary>
        /// Gives Color.Default for every name, while the Android platform resolves its named system
        /// colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            s_http.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new HeadlessStorage(Path.Combine(global::Android.StandIn.Phone.Root, "data", "data", _context.PackageName, "files"));

        public void OpenUriAction(Uri uri)
        {
            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView)
                .SetDataAndType(global::Android.Net.Uri.Parse(uri.ToString()), null)
                .AddFlags(global::Android.Content.ActivityFlags.NewTask);
            _context.StartActivity(intent);
        }

        /// <summary>
        /// The callback runs on thread-pool threads after each interval until it returns false, not
        /// on the UI thread as on Android.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (!callback())
                    timer.Dispose();
            }, null, interval, interval);
        }

        public void QuitApplication()
        {
            global::Android.StandIn.Phone.Show("application quit");
        }

        /// <summary>A view's size from its text: about 0.55 em per character and 1.33 em per line.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text;
            double fontSize;
            switch (view)
            {
                case Label l: text = l.FormattedText?.ToString() ?? l.Text; fontSize = l.FontSize; break;
                case Button b: text = b.Text; fontSize = b.FontSize; break;
                case Entry e: text = e.Text ?? e.Placeholder; fontSize = e.FontSize; break;
                case Editor ed: text = ed.Text ?? ed.Placeholder; fontSize = ed.FontSize; break;
                // Any other view gets a zero size, while Android measures the native view. For
                // example, 10 characters at size 14 give width 77 and height 18.62; with
                // widthConstraint 40 they wrap to 2 lines, giving 40 by 37.24.
                default: return new SizeRequest(Size.Zero);
            }
            if (fontSize <= 0)
                fontSize = 14;
            var width = (text ?? "").Length * fontSize * 0.55;
            var lines = 1.0;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                lines = Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            var request = new Size(width + (view is Button ? 32 : 0), lines * fontSize * 1.33 + (view is Button ? 24 : 0));
            return new SizeRequest(request, new Size(Math.Min(request.Width, fontSize), request.Height));
        }
    }

    sealed class HeadlessTicker : Ticker
    {
        Timer _timer;

        protected override void EnableTimer()
        {
            // Frames come every 16 ms from a thread-pool timer, not from an animator on the UI
            // thread as on Android.
            _timer = new Timer(_ => SendSignals(-1), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    sealed class HeadlessDeviceInfo : DeviceInfo
    {
        readonly global::Android.Util.DisplayMetrics _metrics;

        public HeadlessDeviceInfo(global::Android.Util.DisplayMetrics metrics)
        {
            _metrics = metrics;
            // Stays Portrait, while Android updates the orientation on each configuration change.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(_metrics.WidthPixels, _metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(_metrics.WidthPixels / _metrics.Density, _metrics.HeightPixels / _metrics.Density);

        public override double ScalingFactor => _metrics.Density;
    }

    /// <summary>The Device.Styles that the platform supplies, as label styles of its named sizes.</summary>
    sealed class HeadlessResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            void Add(string key, NamedSize size) =>
                resources[key] = new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) } } };
            Add(Device.Styles.TitleStyleKey, NamedSize.Title);
            Add(Device.Styles.SubtitleStyleKey, NamedSize.Subtitle);
            Add(Device.Styles.BodyStyleKey, NamedSize.Body);
            Add(Device.Styles.ListItemTextStyleKey, NamedSize.Medium);
            Add(Device.Styles.ListItemDetailTextStyleKey, NamedSize.Small);
            Add(Device.Styles.CaptionStyleKey, NamedSize.Caption);
            return resources;
        }
    }

    /// <summary>The app's private files folder on the phone.</summary>
    sealed class HeadlessStorage : IIsolatedStorageFile
    {
        readonly string _root;

        public HeadlessStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
