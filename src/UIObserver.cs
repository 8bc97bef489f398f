/*
 * Root of the observer tree. After a delay, it attaches a UIWindowObserver to the app delegate's
 * window and re-raises every change that observer reports, so subscribers get one event for the
 * whole UI. Below it, each container observer holds one child built by the factory, and
 * CurrentView walks that chain. Until the delayed setup succeeds, nothing is observed and
 * CurrentUIObserver is null.
 */
using System;
using MonoTouch.UIKit;
using MonoTouch.Foundation;
using System.Threading.Tasks;

namespace Xamarin.InsightsCore
{
    internal class UIObserver : IUIObserver, IDisposable
    {
        IUIObserver uiWindowObserver;

        public UIObserver()
        {
			// Setup waits 5000 ms and then runs on the main thread, where UIKit objects are used.
			// It runs once: if the delegate or window is missing at that time, a warning is logged
			// and nothing is retried.
			Task.Delay (5000).ContinueWith ((task)=>{
				InvokeOnUIThread(new NSAction(ObserveStoryBoardUI));
			});
        }

		void ObserveStoryBoardUI()
        {
			if (UIApplication.SharedApplication == null || UIApplication.SharedApplication.Delegate == null) 
			{
				Device.PlatformServices.LogWarning("AppDelegate is not valid, UI tracking with not be observed");
				return;
			}

			var appDelegate = UIApplication.SharedApplication.Delegate;

			// Checking for the window selector first avoids calling GetWindow on a delegate that
			// does not implement it.
			if (!appDelegate.RespondsToSelector (new MonoTouch.ObjCRuntime.Selector ("window"))) 
			{
				Device.PlatformServices.LogWarning("AppDelegate does not have a Window, UI tracking will not be observed");
			    return;
			}

			var appWindow = appDelegate.GetWindow();
			if (appWindow == null) 
			{
				Device.PlatformServices.LogWarning("AppDelegate::AppWindow is nil, UI tracking will not be observed");
			    return;
			}

			uiWindowObserver = new UIWindowObserver (ref appWindow);
			uiWindowObserver.ViewControllerChanged += UIWindowObserverOnViewControllerChanged;
        }

        void UIWindowObserverOnViewControllerChanged(object sender, UIViewController uiViewController)
        {
            OnViewChanged (uiViewController);
        }

        void InvokeOnUIThread(NSAction action)
        {
            // BeginInvokeOnMainThread queues the action and returns without waiting for it.
            NSRunLoop.Main.BeginInvokeOnMainThread(action);
        }

        #region IUIObserver implementation

        public void Dispose()
        {
            // If Dispose runs before the delayed setup, there is no window observer and nothing is
            // disposed.
            if (uiWindowObserver != null)
                uiWindowObserver.Dispose();
        }

        public event EventHandler<UIViewController> ViewControllerChanged;

        public bool hasChildren
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// This walks down CurrentUIObserver to the deepest observer and returns that observer's
        /// view. For example, a tab bar observer whose child is a navigation observer ends at the
        /// navigation observer's visible controller. Before the window is observed, it is null.
        /// </summary>
        public UIViewController CurrentView
        {
            get{ 
                var observer = CurrentUIObserver;
                if (observer == null)
                    return null;
                while (observer.CurrentUIObserver !=null) 
                    observer = observer.CurrentUIObserver;
                return observer.CurrentView;
             }
        }

        public IUIObserver CurrentUIObserver
        {
            get
            {
                return uiWindowObserver;
            }
        }

        #endregion

        protected virtual void OnViewChanged(UIViewController view)
        {
            var changed = ViewControllerChanged;
            if (changed != null) 
            {
                changed (this, view);
            }
        }
    }
}
