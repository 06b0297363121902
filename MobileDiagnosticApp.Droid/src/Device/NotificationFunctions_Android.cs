using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Java.Lang;
using MobileDiagnosticApp.Core.Contracts;
using System;
using Xamarin.Forms.Internals;
using MobileDiagnosticApp.Globalization.Resx;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Droid.Device.NotificationFunctions_Android))]
namespace MobileDiagnosticApp.Droid.Device
{
    [PreserveAttribute(AllMembers = true)]
    public class NotificationFunctions_Android : INotify
    {
        private DateTime _lastBuzz;

        public const string FaultActionPrefix = "MDA_FAULT_";

        public const string FAULT_CHANNEL = "com.fenvolix.MobileDiagnosticApp.fault";
        public const string FAULT_GROUP = "com.fenvolix.MobileDiagnosticApp.faultGroup";

        public NotificationFunctions_Android() { }
        public void BuzzPhone()
        {
            var audioManager = (AudioManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.AudioService);

            if (audioManager.RingerMode == RingerMode.Silent)
            {
                return;
            }

            DateTime buzzing = DateTime.Now;

            // Vibrates at most once per 30 seconds; the first call always vibrates because the
            // default time is far in the past.
            if (_lastBuzz.AddSeconds(30).CompareTo(buzzing) < 0)
            {
                var vibrator = (Vibrator)Android.App.Application.Context.GetSystemService(Android.Content.Context.VibratorService);
                if (vibrator.HasVibrator)
                {
                    // Marked as vibrated even when the device has no vibrator, so the 30 second
                    // wait still applies.
                    vibrator.Vibrate(500);
                }

                _lastBuzz = buzzing;
            }
        }

        public void SendNotification(string title, string message, NotificationId id)
        {
            // Build the notification
            Notification.Builder builder = new Notification.Builder(Android.App.Application.Context)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(Resource.Drawable.mdclogonotification_foreground)
                .SetWhen(JavaSystem.CurrentTimeMillis())
                .SetAutoCancel(true);

            NotificationManager notificationManager = Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService) as NotificationManager;

            // Everything from this point forward Should only execute on version API 17 or higher.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 17)
            {
                // Show time in phone taskbar
                builder.SetShowWhen(true);
            }

            if ((int)Android.OS.Build.VERSION.SdkInt >= 20)
            {
                // Makes sure MDA alerts get grouped if user clicks the arrow to expand collapsed lists
                builder.SetGroup(FAULT_GROUP);
                // Each fault notification is a member of the group, not its summary.
                builder.SetGroupSummary(false);
            }

            // Everything from this point forward Should only execute on version API 21 or higher.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
            {
                builder.SetCategory(Notification.CategoryError);
                builder.SetColor(Color.Argb(255, 237, 35, 38));
            }

            // Android API 26 Oreo notifications require setting a "channel" for all notifications. We need one for Faults.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                string faultChannelName = AppResources.NewFault; // Users will see the name of this channel for all MDA Fault notifications
                NotificationImportance faultChannelImportance = NotificationImportance.High;
                // Recreating a channel with an existing id only updates its name; vibration,
                // lights and importance set after the first creation are ignored by the system.
                NotificationChannel faultChannel = new NotificationChannel(FAULT_CHANNEL, faultChannelName, faultChannelImportance);
                faultChannel.EnableVibration(true);
                faultChannel.EnableLights(true);
                faultChannel.LightColor = Color.Red;
                faultChannel.LockscreenVisibility = NotificationVisibility.Public;
                faultChannel.SetVibrationPattern(new long[] { 0, 500 });
                builder.SetChannelId(FAULT_CHANNEL);
				
                // Finally actually register our new Fault channel with the Notification Manager
                if (notificationManager != null)
                {
                    notificationManager.CreateNotificationChannel(faultChannel);
                }
            }
            else // Lower API versions ignore the NotificationChannel, so we set some of these properties another way.
            {
                // Pre-26 vibration pattern with zero delay and 500 ms length, as the channel's.
                builder.SetVibrate(new long[] { 0, 500});
                builder.SetPriority((int)NotificationPriority.High);
                builder.SetLights(Color.Red, 1000, 2000);
            }

            // Sets the Activity that is triggered when Notification is tapped
            var resultIntent = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(Android.App.Application.Context.PackageName);
            // A distinct action per id keeps the pending intents apart; with request code 0 and
            // the same action, UpdateCurrent would overwrite another fault's extras.
            resultIntent.SetAction(FaultActionPrefix + (int)id);
            resultIntent.AddFlags(ActivityFlags.SingleTop);
            // The handler reads the fault id from the "engine" extra.
            resultIntent.PutExtra("engine", (int)id);
            var resultPendingIntent =
                PendingIntent.GetActivity(Android.App.Application.Context, 0, resultIntent, PendingIntentFlags.UpdateCurrent);
            builder.SetContentIntent(resultPendingIntent);

            // Builds the notification and issues it.
            Notification notification = builder.Build();
            if (notificationManager != null)
            {
                // The id also serves as the notification id, so a new fault with the same id
                // replaces the previous notification.
                notificationManager.Notify((int) id, notification);
            }
        }

        public void CancelNotification(NotificationId id)
        {
            NotificationManager notificationManager = Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService) as NotificationManager;
            // Cancels by the same id used in SendNotification.
            notificationManager?.Cancel((int)id);
        }

        public void AskForNotificationPermissions() {}
    }
}
