/*
 * Returns this app's log output as one string by running logcat and reading its output line by
 * line. An IOException while reading yields an empty string.
 */
using MobileDiagnosticApp.Core.Contracts;
using System.Text;
using Java.IO;
using Java.Lang;

[assembly: Xamarin.Forms.Dependency(typeof(MobileDiagnosticApp.Droid.Device.CrashHelper_Android))]
namespace MobileDiagnosticApp.Droid.Device
{
    public class CrashHelper_Android : ICrashHelper
    {
        public string GetSystemLog()
        {
            var log = "";
            try
            {
                // -d dumps the buffer and exits, so the read loop ends. The filter keeps tag
                // MDALog at debug level and silences every other tag.
                var proc = Runtime.GetRuntime().Exec("logcat -d MDALog:D *:S");
                var reader = new BufferedReader(new InputStreamReader(proc.InputStream));
                var line = "";
                var builder = new System.Text.StringBuilder();
                while ((line = reader.ReadLine()) != null)
                {
                    builder.Append(line);
                    builder.Append(JavaSystem.LineSeparator());
                }

                reader.Close();
                log = builder.ToString();
            }
            catch (IOException e)
            {
            }

            return log;
        }
    }
}
