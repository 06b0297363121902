/*
 * Android versions of app-level device actions, registered with the Xamarin.Forms dependency
 * service. Closing the app disconnects Bluetooth, broadcasts a background message, sends the app
 * to the home screen and waits ten seconds. It then kills the process only if the app has not come
 * back to the foreground. The other members resolve the app's external Documents folder and hand a
 * PDF to a chooser through a FileProvider content URI.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Android.App;
using Android.Content;
using Android.OS;
using System.Net.NetworkInformation;
using MobileDiagnosticApp.Core.Contracts;
using IOPath = System.IO.Path;
using Android.Widget;
using TextView = Android.Widget.TextView;
using Rect = Android.Graphics.Rect;
using Environment = Android.OS.Environment;
using File = System.IO.File;
using Java.IO;
using AndroidX.Core.Content;

[assembly: Dependency(typeof(MobileDiagnosticApp.Droid.Device.Methods_Android))]
namespace MobileDiagnosticApp.Droid.Device
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class Methods_Android : IMethods
    {
        public Methods_Android() { }

        public async Task CloseApplication()
        {
            await DisconnectBluetooth();
            // Subscribers must listen with ContentPage as the sender type; the new page serves
            // only as that sender.
            MessagingCenter.Send(new ContentPage(), "ApplicationSentToBackground");
            SendAppToBackground();

            // The ten-second pause gives the user time to reopen the app; if they do, the process
            // is left running.
            await Task.Delay(10000);

            if (!ApplicationInForeground())
            {
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }
        }

        private async Task DisconnectBluetooth()
        {
            var bleDeviceService = DependencyService.Get<IBLEDeviceService>();

            if (bleDeviceService != null)
                await bleDeviceService.Disconnect(false);
        }

        public void SendAppToBackground()
        {
            var startMain = new Intent(Intent.ActionMain);
            startMain.AddCategory(Intent.CategoryHome);
            // NewTask is needed because the activity is started from the application context
            // rather than from an activity.
            startMain.AddFlags(ActivityFlags.NewTask);
            Context context = Android.App.Application.Context;
            context.StartActivity(startMain);
        }

        private static bool ApplicationInForeground()
        {
            var state = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(state);

            // Lower Importance values mean more important, so only Foreground and Visible count as
            // in the foreground.
            return state.Importance <= Importance.Visible;
        }

        public string GetDocumentsPath()
        {
            Context context = Android.App.Application.Context;
            // This is the app-specific external directory, which is removed with the app on
            // uninstall.
            return context.GetExternalFilesDir(Environment.DirectoryDocuments).AbsolutePath;
        }
        public void OpenPdf(string path)
        {
            Context context = Android.App.Application.Context;
            var file = new Java.IO.File(path);
            Intent intent = new Intent(Intent.ActionView);
            // The authority must match this app's FileProvider declaration. GrantReadUriPermission
            // lets the chosen viewer read the content URI.
            intent.SetDataAndType(FileProvider.GetUriForFile(context, $"com.fenvolix.MobileDiagnosticApp.fileprovider", file), "application/pdf");
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);
            var chooserIntent = Intent.CreateChooser(intent, "Open File");
            chooserIntent.AddFlags(ActivityFlags.NewTask);
            context.StartActivity(chooserIntent);
        }
    }
}
