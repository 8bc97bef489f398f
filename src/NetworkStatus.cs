/*
 * Reachability result: not reachable, reachable via carrier data, or reachable via Wi-Fi.
 */
using MonoTouch.Foundation;

namespace Xamarin.InsightsCore
{
    internal enum NetworkStatus
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaWiFiNetwork
    }
}
