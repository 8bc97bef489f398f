/*
 * Exposes System.Diagnostics.Stopwatch through IStopwatch, passing each call straight through; a
 * new instance starts stopped at zero.
 */
using System.Diagnostics;

namespace Xamarin.InsightsCore
{
	internal class PlatformStopWatch : IStopwatch
	{
		private readonly Stopwatch stopwatch = new Stopwatch();

		public void Start()
		{
			stopwatch.Start();
		}

		public void Stop()
		{
			stopwatch.Stop();
		}

		public void Restart()
		{
			stopwatch.Restart();
		}

		public long ElapsedMilliseconds
		{
			get { return stopwatch.ElapsedMilliseconds; }
		}
	}
}
