/*
 * Records one controller whose children are not followed and reports it as the current view. It
 * registers nothing and raises no events.
 */
using System;
using MonoTouch.UIKit;
using MonoTouch.Foundation;

namespace Xamarin.InsightsCore
{
    internal class UIViewControllerObserver : IUIObserver, IDisposable
    {
        public UIViewControllerObserver(ref UIViewController controller)
        {
            // The controller is null when the factory is given null, and CurrentView then stays
            // null.
            CurrentView = controller;
        }

        #region IUIObserver implementation
        public void Dispose()
        {
        }

        public event EventHandler<UIViewController> ViewControllerChanged;

        public bool hasChildren
        {
            get
            {
                // Returning false tells container observers not to subscribe to this observer's
                // event.
                return false;
            }
        }

        public UIViewController CurrentView { get; private set; }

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
