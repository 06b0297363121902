// Stand-in for Plugin.Connectivity (not served here): reports this machine's real network state,
// connected while any network interface other than loopback or a tunnel is up.
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
    }

    public class ConnectivityImplementation : IConnectivity
    {
        public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();
    }
}
