/*
 * Tracks whether the app is in the background from UIApplication's lifecycle notifications and
 * re-raises them as events. The constructor registers three observers on the default center.
 * Entering background and entering foreground both go through OnBackgroundedChanged, which sets
 * IsBackgrounded before raising BackgroundedChanged, so handlers read the new value; termination
 * only raises Terminating.
 */
using System;
using MonoTouch.Foundation;
using MonoTouch.UIKit;

namespace Xamarin.InsightsCore
{
	/// <summary>
	/// Follows the app's lifecycle through UIApplication's notifications.
	/// </summary>
	internal class BackgroundObserver
	{
		public event EventHandler<BackgroundedChangedEventArgs> BackgroundedChanged;
		public event EventHandler<EventArgs> Terminating;

		public bool IsBackgrounded { get; private set; }

		public BackgroundObserver()
		{
			NSNotificationCenter.DefaultCenter.AddObserver(UIApplication.DidEnterBackgroundNotification, notification => OnBackgroundedChanged(true));
			NSNotificationCenter.DefaultCenter.AddObserver(UIApplication.WillEnterForegroundNotification, notification => OnBackgroundedChanged(false));
			NSNotificationCenter.DefaultCenter.AddObserver(UIApplication.WillTerminateNotification, notification =>
			{
				var handler = Terminating;
				if (handler != null)
					handler(this, EventArgs.Empty);
			});
		}

		private void OnBackgroundedChanged(bool isBackgrounded)
		{
			IsBackgrounded = isBackgrounded;
			var handler = BackgroundedChanged;
			if (handler != null)
				handler(this, new BackgroundedChangedEventArgs(isBackgrounded));
		}
	}
}
