/*
 * Watches a UIWindow's rootViewController through key-value observing and re-raises view
 * controller changes as ViewControllerChanged. Whenever the root changes, it swaps in a child
 * observer from UIObserverFactory and forwards that child's changes as well. Root swaps and nested
 * changes therefore reach subscribers through one event. The KVO token and the child observer are
 * owned here and released in Dispose.
 */
using System;
using MonoTouch.Foundation;
using MonoTouch.UIKit;

namespace Xamarin.InsightsCore
{
    internal class UIWindowObserver : IUIObserver
    {
        private readonly IDisposable observer;
        private readonly UIWindow uiWindow;
        public event EventHandler<UIViewController> ViewControllerChanged;
        private IUIObserver childObserver;

        public bool hasChildren
        {
            // Always true, so a parent observer subscribes to this one's changes.
            get { return true; }
        }

        public UIViewController CurrentView
        {
            get { return uiWindow.RootViewController; }
        }

        public IUIObserver CurrentUIObserver
        {
            get { return childObserver; }
        }

        public UIWindowObserver(ref UIWindow uiWindow)
        {
            this.uiWindow = uiWindow;

            observer = uiWindow.AddObserver("rootViewController", NSKeyValueObservingOptions.New, OnRootViewControllerChanged);
            // The initial root is hooked up here because the KVO registration asks only for New
            // values and so fires only on later changes.
            HookUpChildViewChangeEvent(uiWindow.RootViewController);
        }

        private void OnRootViewControllerChanged(NSObservedChange change)
        {
            // If NewValue is null or not a UIViewController, the as-cast yields null, and that
            // null is passed on to the factory and to the event.
            var viewController = change.NewValue as UIViewController;
            HookUpChildViewChangeEvent(viewController);

            OnViewChanged(viewController);
        }

        private void HookUpChildViewChangeEvent(UIViewController viewController)
        {
            // Unsubscribe from the previous child before replacing it, so that its changes stop
            // reaching this window's event.
            if(childObserver != null && childObserver.hasChildren)
                childObserver.ViewControllerChanged -= ChildObserverViewControllerChanged;

            childObserver = UIObserverFactory.GetObserverForUIViewController(viewController);

            if (childObserver.hasChildren)
                childObserver.ViewControllerChanged += ChildObserverViewControllerChanged;

        }

        void ChildObserverViewControllerChanged(object sender, UIViewController uiViewController)
        {
            OnViewChanged(uiViewController);
        }

        /// <summary>
        /// Releases the KVO token, then unsubscribes from and disposes the child observer.
        /// </summary>
        public void Dispose()
        {
            observer.Dispose();
            if(childObserver != null && childObserver.hasChildren)
                childObserver.ViewControllerChanged -= ChildObserverViewControllerChanged;
            if(childObserver != null)
                childObserver.Dispose();
        }

        protected virtual void OnViewChanged(UIViewController view)
        {
            // Copying the delegate to a local avoids a race in which the last subscriber detaches
            // between the null check and the call.
            var handler = ViewControllerChanged;
            if(handler != null) handler(this, view);
        }
    }
}
