/*
 * Carries the new background state: true when entering background, false when returning.
 */
using System;

namespace Xamarin.InsightsCore
{
	internal class BackgroundedChangedEventArgs : EventArgs
	{
		public BackgroundedChangedEventArgs(bool isBackgrounded)
		{
			IsBackgrounded = isBackgrounded;
		}

		public bool IsBackgrounded { get; private set; }
	}
}
