/*
 * Maps a view controller to an observer type that can follow its children, so each container
 * observer can build its child without knowing which kind of controller it holds.
 */
using MonoTouch.UIKit;

namespace Xamarin.InsightsCore
{
    internal static class UIObserverFactory
    {
        /// <summary>
        /// Picks an observer by the controller's runtime type. Anything unmatched, null
        /// included, gets a plain observer that only records the controller.
        /// </summary>
        public static IUIObserver GetObserverForUIViewController(UIViewController controller)
        {
            // The null check comes first, so the type tests below never run on null. A null
            // controller still gets an observer, so callers can use the result without checking
            // for null.
            if(controller == null)
                return new UIViewControllerObserver(ref controller);
            // Tests run in order and the first match wins. For example, a UINavigationController
            // subclass fails the tab bar test and gets a UINavigationControllerObserver. A plain
            // UIViewController falls through to the last line.
            if(controller as UITabBarController != null){
                var c = (UITabBarController) controller;
                return new TabBarControllerObserver(ref c);
            }
            if(controller as UINavigationController != null)
            {
                var c = (UINavigationController) controller;
                return new UINavigationControllerObserver(ref c);
            }	
            if(controller as UIPageViewController != null)
            {
                var c = (UIPageViewController) controller;
                return new UIPageViewControllerObserver(ref c);
            }	
            if(controller as UISplitViewController != null)
            {
                var c = (UISplitViewController) controller;
                return new UISplitViewControllerObserver(ref c);
            }

            return new UIViewControllerObserver(ref controller);
        }
    }
}
