/*
 * The width and height of the device's screen, held as floats.
 */
namespace Xamarin.InsightsCore.Json
{
	internal class DeviceResolution
	{
		public float Width { get; set; }

		public float Height { get; set; }
	}
}
