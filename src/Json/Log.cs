/*
 * A named block of log text, such as the system log's messages.
 */
namespace Xamarin.InsightsCore.Json
{
	internal class Log
	{
		public string Name { get; set; }

		public string Text { get; set; }
	}
}
