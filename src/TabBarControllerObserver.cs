/*
 * Tracks the selected tab of a UITabBarController through KVO on selectedViewController. It raises
 * ViewControllerChanged both for tab switches and for changes reported by the selected tab's own
 * observer. On each selection change, the factory builds a new child observer for the new tab, and
 * the old one is detached and disposed, so only the current tab is watched. CurrentUIObserver
 * exposes that child, so UIObserver.CurrentView can walk down into the tab.
 */
using System;
using MonoTouch.UIKit;
using MonoTouch.Foundation;

namespace Xamarin.InsightsCore
{
    internal class TabBarControllerObserver : IUIObserver, IDisposable
    {
        readonly IDisposable observer;
        readonly UITabBarController controller;
        IUIObserver childObserver;

        /// <summary>
        /// The tab selected at construction is hooked directly, because KVO with only the New
        /// option reports later changes and not the starting value.
        /// </summary>
        public TabBarControllerObserver(ref UITabBarController controller)
        {
            this.controller = controller;
            observer = controller.AddObserver ("selectedViewController", NSKeyValueObservingOptions.New, OnSelectedViewControllerChanged);

            if(controller.SelectedViewController != null)
                HookUpChildViewChangeEvent(controller.SelectedViewController);
        }

        void OnSelectedViewControllerChanged (NSObservedChange change)
        {
            // A new value that is not a UIViewController becomes null, and the factory then gives
            // a plain observer holding null.
            var newController = change.NewValue as UIViewController;
            // The child is replaced before the event is raised, so a handler that reads
            // CurrentUIObserver already sees the new tab's observer.
            HookUpChildViewChangeEvent(newController);
            OnViewChanged (newController);
        }

        void HookUpChildViewChangeEvent(UIViewController viewController)
        {
            // The old child is unsubscribed and disposed so a tab left behind cannot keep raising
            // events here or keep its observations. Only children with hasChildren true are ever
            // subscribed, so the same test guards both sides.
            if(childObserver != null && childObserver.hasChildren)
                childObserver.ViewControllerChanged -= ChildObserverViewControllerChanged;
            if(childObserver != null)
                childObserver.Dispose ();

            childObserver = UIObserverFactory.GetObserverForUIViewController (viewController);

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
                return controller.SelectedViewController;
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

        /// <summary>
        /// The handler list is copied to a local first, so a subscriber removed between the check
        /// and the call cannot cause a call through null.
        /// </summary>
        protected virtual void OnViewChanged (UIViewController view)
        {
            var changed = ViewControllerChanged;
            if (changed != null) {
                changed (this, view);
            }
        }
    }
}
