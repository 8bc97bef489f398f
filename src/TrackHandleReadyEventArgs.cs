/*
 * Carries no data; raising the event is the whole signal.
 */
using System;

namespace Xamarin.InsightsCore
{
	internal class TrackHandleReadyEventArgs : EventArgs
	{
	}
}
