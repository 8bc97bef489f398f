/*
 * A snapshot of the app: whether backgrounded, memory in use, and orientation.
 */
namespace Xamarin.InsightsCore.Json
{
	internal class AppState
	{
		public bool Backgrounded { get; set; }

		public long MemoryUse { get; set; }

		public string Orientation { get; set; }
	}
}
