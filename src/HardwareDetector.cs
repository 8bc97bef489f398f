/*
 * Turns Reachability's status and system values into the library's states. FuzzyNetworkState and
 * detailedNetworkState each query reachability afresh, mapping Wi-Fi to Unlimited/Wifi, carrier
 * data to Limited/Cellular and anything else to None. DeviceState pairs free memory with the
 * detailed network string, and DeviceInfoData reads model and CPU count through SysCtl.
 */
using MonoTouch.UIKit;
using Xamarin.InsightsCore.Json;
using Xamarin.InsightsCore.States;

namespace Xamarin.InsightsCore
{
	/// <summary>
	/// Reads the device's network, memory and hardware state.
	/// </summary>
	internal static class HardwareDetector
	{
		public static FuzzyNetworkState FuzzyNetworkState
		{
			get
			{
				switch (Reachability.InternetConnectionStatus())
				{
					case NetworkStatus.ReachableViaWiFiNetwork:
						return FuzzyNetworkState.Unlimited;
					case NetworkStatus.ReachableViaCarrierDataNetwork:
						return FuzzyNetworkState.Limited;
					default:
						return FuzzyNetworkState.None;
				}
			}
		}

		public static string detailedNetworkState()
		{
			switch (Reachability.InternetConnectionStatus())
			{
				case NetworkStatus.ReachableViaWiFiNetwork:
					return Network.Wifi;
				case NetworkStatus.ReachableViaCarrierDataNetwork:
					return Network.Cellular;
				default:
					return Network.None;
			}
		}

		public static DeviceState DeviceState
		{
			get { return new DeviceState {FreeMemory = MemoryHelper.GetFreeMemory(), Network = detailedNetworkState()}; }
		}

		/// <summary>
		/// A new object each call; the caller sets its Resolution.
		/// </summary>
		public static DeviceInfoData DeviceInfoData
		{
			get
			{
				return new DeviceInfoData
				{
					Model = SysCtl.ByNameAsString("hw.machine"),
					CpuCount = SysCtl.ByNameAsInt("hw.ncpu"),
					SystemVersion = UIDevice.CurrentDevice.SystemVersion
				};
			}
		}
	}
}
