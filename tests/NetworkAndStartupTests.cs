/*
 * Checks that Ready first raises NetworkChanged with the fuzzy state that matches the current
 * Reachability status, and then a TrackEvent X-Startup-Timing with a positive duration.
 */
using System.Collections.Generic;
using System.Globalization;
using Xamarin.InsightsCore;
using Xamarin.InsightsCore.States;
using Xunit;

public class NetworkAndStartupTests
{
    [Fact]
    public void ReadyGivesNetworkStateThenStartupTiming()
    {
        var services = Host.NewServices();
        var events = new List<object>();
        services.NetworkChanged += (s, e) => events.Add(e);
        services.TrackEvent += (s, e) => events.Add(e);

        services.Ready();

        // The table gives the fuzzy state expected for each status: carrier data counts as
        // Limited, Wi-Fi as Unlimited and no connection as None.
        var expected = new Dictionary<NetworkStatus, FuzzyNetworkState>
        {
            { NetworkStatus.NotReachable, FuzzyNetworkState.None },
            { NetworkStatus.ReachableViaCarrierDataNetwork, FuzzyNetworkState.Limited },
            { NetworkStatus.ReachableViaWiFiNetwork, FuzzyNetworkState.Unlimited }
        };
        Assert.Equal(expected[Reachability.InternetConnectionStatus()], ((FuzzyNetworkChangeEventArgs) events[0]).State);
        var timing = (PortableTrackEventArgs) events[1];
        Assert.Equal("X-Startup-Timing", timing.Id);
        // The duration is parsed with the invariant culture, so a value such as "12.5" must use a
        // dot as its decimal separator.
        Assert.True(double.Parse(timing.Data["X-Xamarin-Duration"], CultureInfo.InvariantCulture) > 0);
    }
}
