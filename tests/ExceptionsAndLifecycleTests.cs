/*
 * Checks how the services relay exceptions and app lifecycle. An injected mock emitter's unhandled
 * exceptions come out of UnhandledException with the emitter as sender, and EmitInternalException
 * passes its exception and flag through InternalException. The app's background, foreground and
 * terminate notifications become BackgroundStateChange and Terminating events.
 */
using System;
using System.Collections.Generic;
using MonoTouch.Foundation;
using MonoTouch.UIKit;
using Xamarin.InsightsCore;
using Xunit;

public class ExceptionsAndLifecycleTests
{
    class MockEmitter : IMockUnhandledExceptionEventEmitter
    {
        public event EventHandler<PortableUnhandledExceptionEventArgs> UnhandledException;

        public void Raise(Exception exception)
        {
            // Raise must come after InjectMockEventEmitter, which the test expects to attach a
            // handler to this event, because the event is invoked directly.
            UnhandledException(this, new PortableUnhandledExceptionEventArgs(exception, false));
        }
    }

    [Fact]
    public void MockEmitterExceptionArrivesAsUnhandledException()
    {
        var services = Host.NewServices();
        object sender = null;
        PortableUnhandledExceptionEventArgs received = null;
        services.UnhandledException += (s, e) => { sender = s; received = e; };
        var emitter = new MockEmitter();
        var exception = new Exception("mock");

        services.InjectMockEventEmitter(emitter);
        emitter.Raise(exception);

        Assert.Same(emitter, sender);
        Assert.Same(exception, received.Exception);
    }

    [Fact]
    public void InternalExceptionArrivesWithItsFlag()
    {
        var services = Host.NewServices();
        // This is emitted before anyone subscribes, so the test also shows that an internal
        // exception with no listener goes through without throwing.
        services.EmitInternalException(new Exception("nobody listens"), true);
        PortableUnhandledExceptionEventArgs received = null;
        services.InternalException += (s, e) => received = e;
        var exception = new Exception("internal");

        services.EmitInternalException(exception, true);

        Assert.Same(exception, received.Exception);
        Assert.True(received.DisableInsights);
    }

    [Fact]
    public void LifecycleNotificationsGiveBackgroundStateAndTerminating()
    {
        var services = Host.NewServices();
        var events = new List<string>();
        // IsBackgrounded is read inside the handler, so each entry also shows whether the
        // services' own state was already updated when the event fired.
        services.BackgroundStateChange += (s, e) => events.Add("backgrounded " + e.IsBackgrounded + ", " + services.IsBackgrounded());
        services.Terminating += (s, e) => events.Add("terminating");

        NSNotificationCenter.DefaultCenter.PostNotificationName(UIApplication.DidEnterBackgroundNotification.ToString(), null);
        NSNotificationCenter.DefaultCenter.PostNotificationName(UIApplication.WillEnterForegroundNotification.ToString(), null);
        NSNotificationCenter.DefaultCenter.PostNotificationName(UIApplication.WillTerminateNotification.ToString(), null);

        Assert.Equal(new[] { "backgrounded True, True", "backgrounded False, False", "terminating" }, events);
    }
}
