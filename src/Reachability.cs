/*
 * Keeps one reachability monitor, which the static constructor creates, gives its callback and
 * schedules on first use of the class. InternetConnectionStatus reads the current flags on every
 * call, checking Reachable before IsWWAN. The callback only raises ReachabilityChanged, with a
 * null sender and without the flags, so listeners must ask for the status again.
 */
using System;
using System.Net;
using MonoTouch.SystemConfiguration;

namespace Xamarin.InsightsCore
{
	/// <summary>
	/// Asks the system's reachability API whether the internet (0.0.0.0) can be reached, and
	/// over which kind of link.
	/// </summary>
	internal static class Reachability
	{
		private static readonly NetworkReachability internetReachability;

		public static event EventHandler ReachabilityChanged;

		static Reachability()
		{
			internetReachability = new NetworkReachability(new IPAddress(0));
			internetReachability.SetNotification(OnReachabilityNotification);
			internetReachability.Schedule();
		}

		public static NetworkStatus InternetConnectionStatus()
		{
			NetworkReachabilityFlags flags;
			if (!internetReachability.TryGetFlags(out flags) || (flags & NetworkReachabilityFlags.Reachable) == 0)
				return NetworkStatus.NotReachable;
			if ((flags & NetworkReachabilityFlags.IsWWAN) != 0)
				return NetworkStatus.ReachableViaCarrierDataNetwork;
			return NetworkStatus.ReachableViaWiFiNetwork;
		}

		private static void OnReachabilityNotification(NetworkReachabilityFlags flags)
		{
			var handler = ReachabilityChanged;
			if (handler != null)
				handler(null, EventArgs.Empty);
		}
	}
}
