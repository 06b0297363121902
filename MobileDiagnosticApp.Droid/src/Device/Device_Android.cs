/*
 * Gives shared code, through IPhoneInfo and the DependencyService registration, the screen size
 * and density of the device, plus its maker, model and OS version. The assembly attributes also
 * declare the Android permissions the app requests. Each property reads its value from
 * Android.App.Application.Context display metrics or from static Build fields each time it is
 * read. Nothing is cached, so the properties can be read in any order.
 */
using Xamarin.Forms;
using Android.Media;
using Android.Views;
using Android.Graphics;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using AndroidX.Core.Content;
using MobileDiagnosticApp.Controls.Popups;
using MobileDiagnosticApp.Core;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Globalization.Resx;
using MobileDiagnosticApp.Droid.Renderers;
using MobileDiagnosticApp.Core.Services;

[assembly: UsesPermission(Android.Manifest.Permission.Internet)]
[assembly: UsesPermission(Android.Manifest.Permission.AccessNetworkState)]
[assembly: UsesPermission(Android.Manifest.Permission.WriteExternalStorage)]
[assembly: UsesPermission(Android.Manifest.Permission.AccessCoarseLocation)]
[assembly: UsesPermission(Android.Manifest.Permission.AccessFineLocation)]
[assembly: UsesPermission(Android.Manifest.Permission.ReadExternalStorage)]
[assembly: UsesPermission(Android.Manifest.Permission.CallPhone)]
[assembly: UsesPermission(Android.Manifest.Permission.Vibrate)]
[assembly: UsesPermission(Android.Manifest.Permission.Bluetooth)]
[assembly: UsesPermission(Android.Manifest.Permission.BluetoothAdmin)]
[assembly: Dependency(typeof(MobileDiagnosticApp.Droid.Device.Device_Android))]


namespace MobileDiagnosticApp.Droid.Device
{
    /// <summary>
    /// Keeps all members through linking, since this class is only reached through its interface.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]

	public class Device_Android : IPhoneInfo
	{

        public Device_Android() { }

        /// <summary>
        /// Width in physical pixels, not device-independent units; dividing by the display density
        /// would give dp.
        /// </summary>
        public double ScreenWidth
        {
            get
            {
                Context context = Android.App.Application.Context;
                return context.Resources.DisplayMetrics.WidthPixels;
            }
        }

        /// <summary>
        /// Full display height in pixels, with no status bar subtracted; AppHeight below gives the
        /// reduced value.
        /// </summary>
        public double ScreenHeight
        {
            get
            {
                Context context = Android.App.Application.Context;
                return context.Resources.DisplayMetrics.HeightPixels;
            }
        }

        /// <summary>
        /// Same value as ScreenWidth; no window decorations are subtracted horizontally.
        /// </summary>
        public double AppWidth
        {
            get
            {
                Context context = Android.App.Application.Context;
                return context.Resources.DisplayMetrics.WidthPixels;
            }
        }

        public double AppHeight
        {
            get
            {
                Context context = Android.App.Application.Context;
                // Assumes a 24 dp status bar. Density is multiplied before the result is truncated
                // to an int, so 2.625 gives 63 px.
                int statusBarHeight = (int)(context.Resources.DisplayMetrics.Density * 24);  //Nexus 9 Tablet (4.4.4 Kitkat)
                // Example: a 1920 px tall display at density 2.625 loses 63 px, giving 1857.
                return context.Resources.DisplayMetrics.HeightPixels - statusBarHeight;  
            }
        }

        public double Scale
        {
            get
            {
                Context context = Android.App.Application.Context;
                // The scaled density includes the user's font scale, so it can differ from
                // Density.
                return context.Resources.DisplayMetrics.ScaledDensity;
            }
        }
        public string Brand
        {
            // Build.Manufacturer is the maker's name as the device reports it, so its spelling and
            // case vary between vendors.
            get { return Build.Manufacturer; }
        }
        public string Model
        {
            get { return Build.Model; }
        }
        public string Os
        {
            // Always the same literal, whatever the device reports.
            get { return "Android"; }
        }

        public string OsVersion
        {
            // Build.VERSION.Release is the user-visible version string, not the numeric API level
            // that SdkInt gives.
            get { return Build.VERSION.Release; }
        }

        public string Provider
        {
            // Reports Build.Brand, while Brand above reports Build.Manufacturer.
            get { return Build.Brand; }
        }
        /// <summary>
        /// Build.Serial is deprecated, and on recent Android versions it returns a placeholder
        /// instead of the hardware serial, so the Id may not be unique per device.
        /// </summary>
        public string Id { get { return Build.Serial; } }
    }
}
