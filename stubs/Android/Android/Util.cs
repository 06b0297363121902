// Stand-in for Android.Util of Mono.Android: the system log (kept in a buffer that "logcat" reads and
// shown on the console) and the stand-in phone's display metrics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.StandIn;

namespace Android.Util
{
    public static class Log
    {
        static readonly List<(char Level, string Tag, string Message)> s_buffer = new List<(char, string, string)>();
        const string Levels = "VDIWEF";

        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Warn(string tag, string msg) => Write('W', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
        public static int Wtf(string tag, string msg) => Write('F', tag, msg);

        static int Write(char level, string tag, string msg)
        {
            lock (s_buffer)
                s_buffer.Add((level, tag, msg));
            Phone.Show($"log {level}/{tag}: {msg}");
            return msg?.Length ?? 0;
        }

        /// <summary>
        /// The buffer as "logcat -d [TAG:LEVEL ...]" prints it: a filter keeps a tag at that level
        /// and above, "*" stands for every other tag, and level S silences.
        /// </summary>
        internal static string Dump(string[] args)
        {
            var filters = args.Where(a => a.Contains(':')).Select(a => a.Split(':')).ToDictionary(p => p[0], p => p[1][0]);
            var sb = new StringBuilder();
            lock (s_buffer)
            {
                foreach (var (level, tag, msg) in s_buffer)
                {
                    var min = filters.TryGetValue(tag, out var f) ? f : filters.TryGetValue("*", out var all) ? all : 'V';
                    if (min != 'S' && Levels.IndexOf(level) >= Levels.IndexOf(min))
                        sb.Append(level).Append('/').Append(tag).Append(": ").Append(msg).Append('\n');
                }
            }
            return sb.ToString();
        }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2340;
        public float Density { get; set; } = 2.625f;
        public float ScaledDensity { get; set; } = 2.625f;
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                default: return value;
            }
        }
    }
}
