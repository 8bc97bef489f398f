/*
 * Device facts: model, CPU count, OS version, and a separately filled screen resolution.
 */
namespace Xamarin.InsightsCore.Json
{
	internal class DeviceInfoData
	{
		public DeviceResolution Resolution { get; set; }

		public string Model { get; set; }

		public int CpuCount { get; set; }

		public string SystemVersion { get; set; }
	}
}
