namespace Xamarin.InsightsCore
{
	/// <summary>
	/// Holds the platform services that the caller hands in, for the classes that have no
	/// reference of their own.
	/// </summary>
	internal static class Device
	{
		public static IPlatformServices PlatformServices { get; set; }
	}
}
