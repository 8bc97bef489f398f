// Stand-in for MonoTouch.SystemConfiguration's NetworkReachability: the flags come from this
// machine's network interfaces, and an address change raises the notification. It answers for
// the internet, whatever address it is made with.
using System.Net;
using System.Net.NetworkInformation;

namespace MonoTouch.SystemConfiguration
{
    [System.Flags]
    public enum NetworkReachabilityFlags
    {
        Reachable = 1 << 1,
        IsWWAN = 1 << 18
    }

    public class NetworkReachability
    {
        public delegate void Notification(NetworkReachabilityFlags flags);

        Notification notification;

        public NetworkReachability(IPAddress address)
        {
        }

        public bool TryGetFlags(out NetworkReachabilityFlags flags)
        {
            flags = 0;
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                flags |= NetworkReachabilityFlags.Reachable;
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wwanpp || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wwanpp2 || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ppp)
                    flags |= NetworkReachabilityFlags.IsWWAN;
            }
            // TryGetFlags always succeeds in this stub. The real NetworkReachability call can
            // return false when the flags cannot be read.
            return true;
        }

        public bool SetNotification(Notification callback)
        {
            notification = callback;
            return true;
        }

        public bool Schedule()
        {
            NetworkChange.NetworkAddressChanged += (sender, args) =>
            {
                NetworkReachabilityFlags flags;
                var callback = notification;
                if (callback != null && TryGetFlags(out flags))
                    callback(flags);
            };
            return true;
        }
    }
}
