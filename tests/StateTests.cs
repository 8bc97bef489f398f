using System;
using System.Diagnostics;
using System.Drawing;
using MonoTouch.Foundation;
using MonoTouch.UIKit;
using Xamarin.InsightsCore;
using Xunit;

public class StateTests
{
    [Fact]
    public void AppAndDeviceStateComeFromThisMachine()
    {
        UIScreen.MainScreen.Bounds = new RectangleF(0, 0, 375, 667);
        NSBundle.MainBundle.InfoDictionary["CFBundleVersion"] = new NSString("7");
        NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"] = new NSString("7.1");
        var services = Host.NewServices();
        var uname = Process.Start(new ProcessStartInfo("uname", "-m") { RedirectStandardOutput = true });

        var info = services.GetDeviceInfoData().Result;

        Assert.True(services.GetAppState().Result.MemoryUse > 0);
        Assert.True(services.GetDeviceState().Result.FreeMemory > 0);
        Assert.Equal(uname.StandardOutput.ReadToEnd().Trim(), info.Model);
        Assert.Equal(Environment.ProcessorCount, info.CpuCount);
        Assert.Equal(375, info.Resolution.Width);
        Assert.Equal(667, info.Resolution.Height);
        Assert.Equal("7", services.GetAppVersion());
        Assert.Equal("7.1", services.GetAppExtraVersion());
        // Two separate services must give the same ID, so the ID cannot be made afresh for each
        // instance.
        Assert.Equal(services.GetDeviceId(), Host.NewServices().GetDeviceId());
    }

    [Fact]
    public void MissingVersionsAndUnknownHardwareNames()
    {
        // The main bundle's dictionary is shared by every test, so the keys set elsewhere are
        // removed here whatever order the tests run in.
        NSBundle.MainBundle.InfoDictionary.Remove("CFBundleVersion");
        NSBundle.MainBundle.InfoDictionary.Remove("CFBundleShortVersionString");
        var services = Host.NewServices();

        Assert.Equal("0.0.0", services.GetAppVersion());
        Assert.Equal("", services.GetAppExtraVersion());
        Assert.Throws<Exception>(() => SysCtl.ByNameAsInt("hw.unknown"));
    }
}
