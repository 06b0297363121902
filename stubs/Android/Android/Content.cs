// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res of Mono.Android: the
// context (system services, storage, starting activities) and intents. A started activity is shown
// on the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.StandIn;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string VibratorService = "vibrator";
        public const string NotificationService = "notification";

        public virtual Java.Lang.Object GetSystemService(string name) => Phone.GetSystemService(name);

        public virtual void StartActivity(Intent intent)
        {
            Phone.Show("start activity: " + intent);
        }

        /// <summary>The app's own folder on shared storage, Android/data/&lt;package&gt;/files[/type], made if missing.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = Path.Combine(Phone.ExternalStorage, "Android", "data", PackageName, "files");
            if (!string.IsNullOrEmpty(type))
                dir = Path.Combine(dir, type);
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        public virtual Res.Resources Resources => Res.Resources.System;

        public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;

        public virtual string PackageName => Phone.PackageName;

        public virtual Res.AssetManager Assets => Res.AssetManager.Instance;
    }

    public class ContextWrapper : Context
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
    }

    public class Intent : Java.Lang.Object, OS.IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly List<string> _categories = new List<string>();
        readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public string Package { get; set; }

        public Intent AddCategory(string category)
        {
            _categories.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            Data = null;
            return this;
        }

        public Intent SetDataAndType(Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, OS.IParcelable value) => Put(name, value);

        Intent Put(string name, object value)
        {
            _extras[name] = value;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);
        }

        public override string ToString()
        {
            var parts = new List<string> { Action ?? "(no action)" };
            if (_categories.Count > 0) parts.Add("categories=" + string.Join(",", _categories));
            if (Package != null) parts.Add("package=" + Package);
            if (Data != null) parts.Add("data=" + Data);
            if (Type != null) parts.Add("type=" + Type);
            if (Flags != 0) parts.Add("flags=" + Flags);
            parts.AddRange(_extras.Select(e => e.Key + "=" + (e.Value is Intent i ? "{" + i + "}" : e.Value)));
            return string.Join(" ", parts);
        }
    }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>The launcher intent of an installed package; the phone has only the app itself.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != Phone.PackageName)
                return null;
            var intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            intent.Package = packageName;
            return intent;
        }
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources System = new Resources();

        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
    }

    /// <summary>The app's assets folder (Assets/ next to the app).</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();

        internal string Root => Path.Combine(AppContext.BaseDirectory, "Assets");
    }
}
