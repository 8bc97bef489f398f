// Stand-in for MonoTouch.UIKit: the app, its delegate and window, the view controllers that the
// UI observers follow, the device and the screen. Setting a window's root, selecting a tab and
// pushing or popping raise the observed key's change with the new value, as UIKit's
// key-value observing does.
using System;
using System.Collections.Generic;
using System.Drawing;
using MonoTouch.Foundation;

namespace MonoTouch.UIKit
{
    public class UIApplication : NSObject
    {
        public static readonly NSString DidEnterBackgroundNotification = new NSString("UIApplicationDidEnterBackgroundNotification");
        public static readonly NSString WillEnterForegroundNotification = new NSString("UIApplicationWillEnterForegroundNotification");
        public static readonly NSString WillTerminateNotification = new NSString("UIApplicationWillTerminateNotification");

        public static readonly UIApplication SharedApplication = new UIApplication();

        public UIApplicationDelegate Delegate { get; set; }
    }

    public class UIApplicationDelegate : NSObject
    {
        // Optional: an app delegate answers "window" only when its class overrides this.
        public virtual UIWindow Window { get; set; }

        public UIWindow GetWindow()
        {
            return Window;
        }
    }

    public class UIWindow : NSObject
    {
        UIViewController rootViewController;

        public UIViewController RootViewController
        {
            get { return rootViewController; }
            set
            {
                rootViewController = value;
                DidChangeValue("rootViewController", value);
            }
        }
    }

    public class UIViewController : NSObject
    {
        public string Title { get; set; }

        public string NibName { get; set; }
    }

    public class UITabBarController : UIViewController
    {
        UIViewController selectedViewController;

        public UIViewController[] ViewControllers { get; set; }

        public UIViewController SelectedViewController
        {
            get { return selectedViewController; }
            set
            {
                selectedViewController = value;
                DidChangeValue("selectedViewController", value);
            }
        }
    }

    public class UINavigationController : UIViewController
    {
        readonly List<UIViewController> stack = new List<UIViewController>();

        public UINavigationController(UIViewController rootViewController)
        {
            stack.Add(rootViewController);
        }

        public UIViewController VisibleViewController
        {
            get { return stack[stack.Count - 1]; }
        }

        public void PushViewController(UIViewController viewController, bool animated)
        {
            stack.Add(viewController);
            DidChangeValue("visibleViewController", viewController);
        }

        /// <summary>
        /// Popping the root here empties the stack, and the VisibleViewController read then throws.
        /// UIKit leaves the root in place and returns null.
        /// </summary>
        public UIViewController PopViewControllerAnimated(bool animated)
        {
            var popped = VisibleViewController;
            stack.RemoveAt(stack.Count - 1);
            DidChangeValue("visibleViewController", VisibleViewController);
            return popped;
        }
    }

    public class UIPageViewController : UIViewController
    {
    }

    public class UISplitViewController : UIViewController
    {
        public UIViewController[] ViewControllers { get; set; }
    }

    public class UIDevice : NSObject
    {
        public static readonly UIDevice CurrentDevice = new UIDevice();

        static readonly NSUuid identifierForVendor = new NSUuid();

        public NSUuid IdentifierForVendor
        {
            get { return identifierForVendor; }
        }

        public string SystemVersion
        {
            get { return Environment.OSVersion.Version.ToString(); }
        }
    }

    // The host sets the screen's size.
    public class UIScreen : NSObject
    {
        public static readonly UIScreen MainScreen = new UIScreen();

        public RectangleF Bounds { get; set; }
    }
}
