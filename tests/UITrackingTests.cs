using System.Collections.Generic;
using System.IO;
using System.Threading;
using MonoTouch.Foundation;
using MonoTouch.UIKit;
using Xamarin.InsightsCore;
using Xunit;

public class UITrackingTests
{
    class AppDelegate : UIApplicationDelegate
    {
        public override UIWindow Window { get; set; }
    }

    class WindowlessDelegate : UIApplicationDelegate
    {
    }

    static List<string> ViewChanges(PlatformServices services)
    {
        var titles = new List<string>();
        // Collects only X-UIView-Changed events, keeping each viewTitle in arrival order, and the
        // returned list fills as later events come in.
        services.TrackEvent += (s, e) => { if (e.Id == "X-UIView-Changed") titles.Add(e.Data["viewTitle"]); };
        return titles;
    }

    [Fact]
    public void TabSelectionAndPushRaiseViewChanged()
    {
        var first = new UIViewController { Title = "First" };
        var navigation = new UINavigationController(new UIViewController { Title = "Second" }) { Title = "Navigation" };
        var tabs = new UITabBarController { ViewControllers = new[] { first, navigation }, SelectedViewController = first };
        UIApplication.SharedApplication.Delegate = new AppDelegate { Window = new UIWindow { RootViewController = tabs } };
        // The first services are made while this key says false, and removing it afterwards lets
        // the second services use the default, which the test expects to track.
        NSBundle.MainBundle.InfoDictionary["XIEnableUITracking"] = new NSNumber(false);
        var disabled = Host.NewServices();
        var disabledChanges = ViewChanges(disabled);
        disabled.Ready();
        NSBundle.MainBundle.InfoDictionary.Remove("XIEnableUITracking");
        var services = Host.NewServices();
        var changes = ViewChanges(services);
        services.Ready();
        var observer = new UIObserver();
        Assert.Null(observer.CurrentView);
        // Waits six seconds after Ready before changing the UI, expecting the observers to be in
        // place by then.
        Thread.Sleep(6000);

        tabs.SelectedViewController = navigation;
        var pushed = new UIViewController { Title = "Pushed" };
        navigation.PushViewController(pushed, true);

        // Selecting the navigation tab reports the navigation controller's own title, not that of
        // its visible child "Second", and the push reports the pushed controller.
        Assert.Equal(new[] { "Navigation", "Pushed" }, changes);
        Assert.Same(pushed, observer.CurrentView);
        Assert.Empty(disabledChanges);
    }

    [Fact]
    public void DelegateWithoutWindowIsLoggedAndObservesNothing()
    {
        var window = new UIWindow { RootViewController = new UIViewController { Title = "Root" } };
        UIApplication.SharedApplication.Delegate = new WindowlessDelegate { Window = window };
        var services = Host.NewServices();
        var changes = ViewChanges(services);
        var log = new StringWriter();
        var console = System.Console.Out;
        System.Console.SetOut(log);
        try
        {
            services.Ready();
            Thread.Sleep(6000);
        }
        finally
        {
            System.Console.SetOut(console);
        }

        // Changing the root after Ready must raise no view change, since this delegate's window
        // was never observed.
        window.RootViewController = new UIViewController { Title = "Other" };

        Assert.Contains("AppDelegate does not have a Window", log.ToString());
        Assert.Empty(changes);
    }

    [Fact]
    public void FactoryPicksTheObserverByControllerType()
    {
        var detail = new UINavigationController(new UIViewController());
        // The split's second controller is the detail, and the factory is expected to observe it
        // through a navigation observer and report it as the current view.
        var split = new UISplitViewController { ViewControllers = new UIViewController[] { new UIViewController(), detail } };

        Assert.IsType<TabBarControllerObserver>(UIObserverFactory.GetObserverForUIViewController(new UITabBarController()));
        Assert.IsType<UINavigationControllerObserver>(UIObserverFactory.GetObserverForUIViewController(detail));
        Assert.IsType<UIPageViewControllerObserver>(UIObserverFactory.GetObserverForUIViewController(new UIPageViewController()));
        Assert.IsType<UIViewControllerObserver>(UIObserverFactory.GetObserverForUIViewController(new UIViewController()));
        Assert.IsType<UIViewControllerObserver>(UIObserverFactory.GetObserverForUIViewController(null));
        var splitObserver = UIObserverFactory.GetObserverForUIViewController(split);
        Assert.IsType<UISplitViewControllerObserver>(splitObserver);
        Assert.IsType<UINavigationControllerObserver>(splitObserver.CurrentUIObserver);
        Assert.Same(detail, splitObserver.CurrentView);
    }
}
