/*
 * Contract for disposable observers that report view controller changes, optionally through a
 * nested child observer.
 */
using System;
using MonoTouch.UIKit;

namespace Xamarin.InsightsCore
{
    internal interface IUIObserver : IDisposable
    {
        event EventHandler<UIViewController> ViewControllerChanged;
        bool hasChildren { get; }
        UIViewController CurrentView { get; }
        IUIObserver CurrentUIObserver { get; }
    }
}
