/*
 * Free memory and the network kind as a string, such as Network.Wifi.
 */
namespace Xamarin.InsightsCore.Json
{
	internal class DeviceState
	{
		public long FreeMemory { get; set; }

		public string Network { get; set; }
	}
}
