// Stand-in for Microsoft.AppCenter.Analytics (not served here): an event is written to the log
// (standard error, see AppCenter.cs) with its properties instead of being sent.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var text = properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            AppCenterLog.Write("I", "Analytics", name + text);
        }
    }
}
