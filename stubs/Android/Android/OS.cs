// Stand-in for Android.OS of Mono.Android: the stand-in phone's build data, vibrator, shared-storage
// folders and process.
using System;
using System.IO;
using Android.StandIn;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        Kitkat = 19,
        Lollipop = 21,
        O = 26,
        S = 31,
        Tiramisu = 33
    }

    public static class Build
    {
        public static readonly string Manufacturer = "StandIn";
        public static readonly string Brand = "standin";
        public static readonly string Model = "Android stand-in";
        public static readonly string Serial = "unknown";

        public static class VERSION
        {
            public static readonly BuildVersionCodes SdkInt = BuildVersionCodes.Tiramisu;
            public static readonly string Release = "13";
        }
    }

    public class Vibrator : Java.Lang.Object
    {
        public bool HasVibrator => true;

        public void Vibrate(long milliseconds)
        {
            Phone.Show("vibrate " + milliseconds + " ms");
        }
    }

    public static class Environment
    {
        public static readonly string DirectoryDocuments = "Documents";
        public static readonly string DirectoryPictures = "Pictures";

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            return new Java.IO.File(Path.Combine(Phone.ExternalStorage, type));
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            Phone.Show("process " + pid + " killed");
            if (pid == MyPid())
                System.Environment.Exit(0);
        }
    }
}
