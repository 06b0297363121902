// Stand-in for Android.App of Mono.Android: the application and activity (lifecycle methods the
// phone calls), the activity manager, and notifications, which are shown on the console.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class UsesPermissionAttribute : Attribute
    {
        public UsesPermissionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : ContextWrapper
    {
        static Context s_context;

        public Application()
        {
            s_context = this;
        }

        /// <summary>The application's context: the running Application, or the phone's default one.</summary>
        public static Context Context => s_context ??= new Application();

        public virtual void OnCreate()
        {
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }

        public Application Application => Application.Context as Application;

        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        /// <summary>
        /// Here the lifecycle methods set the importance that GetMyMemoryState reports; on Android
        /// the system works out process importance, and these base methods do not set it.
        /// </summary>
        protected internal virtual void OnResume() => ActivityManager.AppImportance = Importance.Foreground;
        protected internal virtual void OnPause() => ActivityManager.AppImportance = Importance.Visible;
        protected internal virtual void OnStop() => ActivityManager.AppImportance = Importance.Cached;
        protected internal virtual void OnDestroy() { }

        protected internal virtual void OnNewIntent(Intent intent) { }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            // This only prints the request: no activity starts and OnActivityResult is never
            // called, unlike Android.
            Phone.Show("start activity for result " + requestCode + ": " + intent);
        }
    }

    public enum Importance
    {
        Foreground = 100,
        Visible = 200,
        Cached = 400
    }

    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>Set by the phone as the app's activity comes to the front or leaves it.</summary>
        public static Importance AppImportance { get; set; } = Importance.Cached;

        public static void GetMyMemoryState(RunningAppProcessInfo outState)
        {
            outState.Importance = AppImportance;
        }

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public Importance Importance { get; set; }
        }
    }

    public enum NotificationImportance
    {
        Low = 2,
        Default = 3,
        High = 4
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1
    }

    public enum NotificationPriority
    {
        Default = 0,
        High = 1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000,
        Immutable = 0x4000000
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // Returns an empty object and ignores every argument; on Android the pending intent
            // would launch the given intent.
            return new PendingIntent();
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public int LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }

        /// <summary>
        /// These three do nothing here; on Android they set the channel's vibration and light
        /// behaviour.
        /// </summary>
        public void EnableVibration(bool vibration) { }
        public void EnableLights(bool lights) { }
        public void SetVibrationPattern(long[] pattern) { }
    }

    public class Notification : Java.Lang.Object
    {
        public const string CategoryError = "err";

        public string Title { get; private set; }
        public string Text { get; private set; }
        public string ChannelId { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification _n = new Notification();

            public Builder(Context context) { }

            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            /// <summary>
            /// Only title, text and channel id are kept; the other setters ignore their arguments,
            /// while Android's builder stores them on the notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetWhen(long when) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetShowWhen(bool show) => this;
            public Builder SetGroup(string group) => this;
            public Builder SetGroupSummary(bool summary) => this;
            public Builder SetCategory(string category) => this;
            public Builder SetColor(int argb) => this;
            public Builder SetChannelId(string channelId) { _n.ChannelId = channelId; return this; }
            public Builder SetVibrate(long[] pattern) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetLights(int argb, int onMs, int offMs) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;

            public Notification Build() => _n;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();

        /// <summary>Creating a channel that exists already only renames it, as on Android.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                // A channel whose id is already present is dropped, so the first name stays;
                // Android instead updates the name and description of the existing channel.
                if (!_channels.ContainsKey(channel.Id))
                    _channels[channel.Id] = channel;
            }
        }

        /// <summary>Posts the notification: shown on the console. From Android 8 on it needs a created channel.</summary>
        public void Notify(int id, Notification notification)
        {
            NotificationChannel channel = null;
            lock (_channels)
            {
                if (notification.ChannelId != null)
                    _channels.TryGetValue(notification.ChannelId, out channel);
            }
            if (channel == null && (int)Build.VERSION.SdkInt >= 26)
            {
                Phone.Show($"notification #{id} not posted: no channel \"{notification.ChannelId}\"");
                return;
            }
            Phone.Show($"notification #{id} [{channel?.Name}]: {notification.Title} - {notification.Text}");
        }

        public void Cancel(int id)
        {
            Phone.Show($"notification #{id} cancelled");
        }
    }
}
