// Stand-in for Java.Lang of Mono.Android: the base of every Java-side class, the runtime's Exec
// (which answers "logcat" from the stand-in's log buffer), and JavaSystem.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class Runtime : Object
    {
        static readonly Runtime s_runtime = new Runtime();

        public static Runtime GetRuntime() => s_runtime;

        /// <summary>Runs a command of the phone's shell; the phone's only program here is logcat.</summary>
        public Process Exec(string command)
        {
            var args = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0 || args[0] != "logcat")
                throw new Java.IO.IOException("Cannot run program \"" + (args.Length > 0 ? args[0] : "") + "\": error=2, No such file or directory");
            return new Process(Android.Util.Log.Dump(args.Skip(1).ToArray()));
        }
    }

    public class Process : Object
    {
        internal Process(string output)
        {
            InputStream = new MemoryStream(Encoding.UTF8.GetBytes(output));
        }

        public Stream InputStream { get; }
    }

    public static class JavaSystem
    {
        public static string LineSeparator() => "\n";

        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
