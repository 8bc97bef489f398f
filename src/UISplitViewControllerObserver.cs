/*
 * Follows a UISplitViewController only as it is at construction. The detail controller present
 * then gets a child observer from the factory, and changes raised by that child are re-raised as
 * this observer's own. No KVO is registered, so a later swap of the detail controller is not seen.
 * CurrentUIObserver exposes the child for the walk in UIObserver.CurrentView.
 */
using System;
using MonoTouch.UIKit;
using MonoTouch.Foundation;

namespace Xamarin.InsightsCore
{
    internal class UISplitViewControllerObserver : IUIObserver, IDisposable
    {
        readonly IDisposable observer;
        readonly UISplitViewController controller;
        IUIObserver childObserver;

        public UISplitViewControllerObserver(ref UISplitViewController controller)
        {
            this.controller = controller;

            // Without a second controller, CurrentView is null, no child is built, and
            // CurrentUIObserver stays null.
            if(CurrentView != null)
                HookUpChildViewChangeEvent(CurrentView);
        }

        void HookUpChildViewChangeEvent(UIViewController viewController)
        {
            if(childObserver != null && childObserver.hasChildren)
                childObserver.ViewControllerChanged -= ChildObserverViewControllerChanged;

            childObserver = UIObserverFactory.GetObserverForUIViewController (viewController);

            // A child with hasChildren false, such as a plain controller or page observer, raises
            // no events, so it is kept without a subscription.
            if(childObserver.hasChildren)
                childObserver.ViewControllerChanged += ChildObserverViewControllerChanged;

        }

        void ChildObserverViewControllerChanged (object sender, UIViewController uiViewController)
        {
            OnViewChanged (uiViewController);
        }

        #region IUIObserver implementation

        public void Dispose ()
        {
            if (observer != null)
                observer.Dispose ();
            if(childObserver != null && childObserver.hasChildren)
                childObserver.ViewControllerChanged -= ChildObserverViewControllerChanged;
            if(childObserver != null)
                childObserver.Dispose ();
        }

        public event EventHandler<UIViewController> ViewControllerChanged;

        public bool hasChildren {
            get {
                return true;
            }
        }

        public UIViewController CurrentView {
            get {
                // Index 1 is the detail side. With [master, detail], the detail controller is
                // returned. With only one controller, the result is null.
                if (controller.ViewControllers.Length > 1) {
                    return controller.ViewControllers [1];
                } else {
                    return null;
                }
            }
        }

        public IUIObserver CurrentUIObserver
        {
            get
            {
                return childObserver;
            }
        }

        #endregion



        protected virtual void OnViewChanged (UIViewController view)
        {
            var changed = ViewControllerChanged;
            if (changed != null) {
                changed (this, view);
            }
        }
    }
}
