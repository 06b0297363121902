/*
 * Android implementation of ISystemSetting, registered with the DependencyService. Each navigation
 * method starts an activity with the system settings action for Bluetooth, wireless or location.
 * The location check always reports Granted, so shared code can call it on Android and take the
 * granted path.
 */
using Android.Content;
using Android.OS;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Droid.Device;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Dependency(typeof(SystemSetting_Android))]
namespace MobileDiagnosticApp.Droid.Device
{
    [Preserve(AllMembers = true)]
    public class SystemSetting_Android : ISystemSetting
    {
        public SystemSetting_Android()
        {
        }

        public void NavToBlueToothSettings()
        {
            // Starts the settings screen on top of the app from the Forms context; the user comes
            // back with the back button.
            Xamarin.Forms.Forms.Context.StartActivity(new Intent(global::Android.Provider.Settings.ActionBluetoothSettings));
        }

        public void NavToDataSettings()
        {
            Xamarin.Forms.Forms.Context.StartActivity(new Intent(global::Android.Provider.Settings.ActionWirelessSettings));
        }

        public void NavToLocationSettings()
        {
            Xamarin.Forms.Forms.Context.StartActivity(new Intent(global::Android.Provider.Settings.ActionLocationSourceSettings));
        }

        public PermissionStatus CheckLocationAlwaysPermission()
        {
            // This doesn't exist on Android so we'll just "pretend" here so we don't have to check for this later
            return PermissionStatus.Granted;
        }
    }
}
