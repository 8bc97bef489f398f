/*
 * Stands in for a UIPageViewController without watching page turns. hasChildren is false, so a
 * parent never subscribes to it, and it registers no KVO and builds no child observers.
 */
using System;
using MonoTouch.UIKit;
using MonoTouch.Foundation;

namespace Xamarin.InsightsCore
{
    internal class UIPageViewControllerObserver : IUIObserver, IDisposable
    {
        readonly UIPageViewController controller;

        public UIPageViewControllerObserver(ref UIPageViewController controller)
        {
            this.controller = controller;
        }

        #region IUIObserver implementation

        /// <summary>
        /// Nothing is registered, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {

        }

        public event EventHandler<UIViewController> ViewControllerChanged;

        public bool hasChildren
        {
            get
            {
                return false;
            }
        }

        public UIViewController CurrentView
        {
            // The page view controller itself is reported, not the page on screen.
            // CurrentUIObserver is null, so the walk in UIObserver.CurrentView stops here.
            get{ return controller; }
        }

        public IUIObserver CurrentUIObserver
        {
            get
            {
                return null;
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
