// Stand-in for Xamarin.Essentials.Launcher (the served package throws off a phone): prints the
// address it was handed and asks the machine to open it; where nothing can open it (a machine
// with no desktop), that is printed too.
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"Launcher: open {uri}");
            try
            {
                Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true })?.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Launcher: nothing here opens {uri} ({ex.Message})");
            }
            return Task.CompletedTask;
        }
    }
}
