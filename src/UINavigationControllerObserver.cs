/*
 * Reports view changes of one UINavigationController as they happen. It builds no child observers,
 * so a controller that becomes visible is reported but is not itself observed.
 */
using System;
using MonoTouch.UIKit;
using MonoTouch.Foundation;

namespace Xamarin.InsightsCore
{
    /// <summary>
    /// Watches visibleViewController through KVO and raises ViewControllerChanged for each change
    /// it reports, so its parents subscribe to it.
    /// </summary>
    internal class UINavigationControllerObserver : IUIObserver, IDisposable
    {
        readonly IDisposable observer;
        readonly UINavigationController controller;

        /// <summary>
        /// The starting visible controller is never raised, because KVO with only the New option
        /// reports later changes. CurrentView reads the visible controller live instead.
        /// </summary>
        public UINavigationControllerObserver(ref UINavigationController controller)
        {
            this.controller = controller;
            observer = controller.AddObserver ("visibleViewController", NSKeyValueObservingOptions.New, OnVisibleViewControllerChanged);
        }

        void OnVisibleViewControllerChanged (NSObservedChange change)
        {
            // A new value that is not a UIViewController is raised as null.
            var newController = change.NewValue as UIViewController;
            OnViewChanged (newController);
        }

        #region IUIObserver implementation

        public void Dispose()
        {
            observer.Dispose ();
        }

        public event EventHandler<UIViewController> ViewControllerChanged;

        public bool hasChildren
        {
            get
            {
                return true;
            }
        }

        public UIViewController CurrentView
        {
            get{ 
                return controller.VisibleViewController;
             }
        }

        public IUIObserver CurrentUIObserver
        {
            get
            {
                // Returning null ends the walk in UIObserver.CurrentView at this observer, so the
                // result there is the navigation controller's current visible controller.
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
