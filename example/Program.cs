// The one example: it plays the app (its sandbox, Info.plist, screen, delegate and views, and the
// iOS notifications it receives) and the library's core, which creates PlatformServices, listens
// to its events and calls each job's members. "crash" as an argument ends it with an unhandled
// exception, which the next run reports.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MonoTouch.Foundation;
using MonoTouch.UIKit;
using ReportService;
using Xamarin.InsightsCore;
using Xamarin.InsightsCore.Json;
using Xamarin.InsightsCore.States;

/// <summary>
/// NSObject.RespondsToSelector counts a virtual getter such as this Window only when its declaring
/// type sits in an assembly other than NSObject's. Main fills Window with the window it builds and
/// installs this delegate on the shared application.
/// </summary>
class AppDelegate : UIApplicationDelegate
{
    public override UIWindow Window { get; set; }
}

class MockEmitter : IMockUnhandledExceptionEventEmitter
{
    public event EventHandler<PortableUnhandledExceptionEventArgs> UnhandledException;

    /// <summary>
    /// Invokes UnhandledException with no null check, so a handler has to be attached first; Main
    /// hands the emitter to InjectMockEventEmitter before calling Raise. disableInsights is always
    /// false here.
    /// </summary>
    public void Raise(Exception exception)
    {
        UnhandledException(this, new PortableUnhandledExceptionEventArgs(exception, false));
    }
}

static class Program
{
    /// <summary>
    /// Sets up a fake app (sandbox folder, Info.plist keys, screen and tab bar window), creates the
    /// services and prints their events. Unless asked to crash, it then calls Ready(), works
    /// through each group of service members in turn, and ends with view changes.
    /// </summary>
    static void Main(string[] args)
    {
        // A fixed app folder, so that a crash in one run is reported by the next.
        var app = Path.Combine(Path.GetTempPath(), "example-app");
        Directory.CreateDirectory(Path.Combine(app, "Documents"));
        // HOME points at Documents, as in an iOS sandbox. With Personal resolving to HOME, the
        // crash reporter's path climbs one level, so a report lands at
        // example-app/Library/Caches/PLCrashReporter/pending.report and survives into the next
        // run.
        Environment.SetEnvironmentVariable("HOME", Path.Combine(app, "Documents"));

        NSBundle.MainBundle.InfoDictionary["CFBundleVersion"] = new NSString("42");
        NSBundle.MainBundle.InfoDictionary["CFBundleShortVersionString"] = new NSString("1.2");
        UIScreen.MainScreen.Bounds = new RectangleF(0, 0, 320, 568);
        var first = new UIViewController { Title = "First" };
        var navigation = new UINavigationController(new UIViewController { Title = "Second" }) { Title = "Navigation" };
        var tabs = new UITabBarController { Title = "Tabs", ViewControllers = new[] { first, navigation }, SelectedViewController = first };
        var window = new UIWindow { RootViewController = tabs };
        UIApplication.SharedApplication.Delegate = new AppDelegate { Window = window };

        var services = new PlatformServices();
        // Registered before any other call, for code that reaches the services through Device
        // rather than through a reference.
        Device.PlatformServices = services;
        services.UnhandledException += (sender, e) => Console.WriteLine("UnhandledException: " + e.Exception.Message + ", sent by " + sender);
        services.InternalException += (sender, e) => Console.WriteLine("InternalException: " + e.Exception.Message + ", disableInsights " + e.DisableInsights);
        services.BackgroundStateChange += (sender, e) => Console.WriteLine("BackgroundStateChange: " + e.IsBackgrounded);
        services.Terminating += (sender, e) => Console.WriteLine("Terminating");
        // The crash reporter stores the exception's ToString(), so after a crashing run the first
        // line reads "System.InvalidOperationException: The example crashes, as asked".
        services.NewCrashBlob += (sender, e) => Console.WriteLine("NewCrashBlob: " + e.Data.Length + " bytes, " + e.Type + ", " + Encoding.UTF8.GetString(e.Data).Split('\n')[0]);
        services.NetworkChanged += (sender, e) => Console.WriteLine("NetworkChanged: " + e.State + " " + e.DetailedState);
        services.TrackEvent += (sender, e) => Console.WriteLine("TrackEvent " + e.Id + ": " + string.Join(", ", e.Data.Select(pair => pair.Key + "=" + pair.Value)));

        // Comes before Ready() and every other call, and nothing catches it, so a crashing run
        // ends here as an unhandled exception.
        if (args.Contains("crash"))
            throw new InvalidOperationException("The example crashes, as asked");

        services.Ready();
        // Times the span since Ready(). If the steps below take 1200 ms, the final sleep lasts
        // 5500 - 1200 = 4300 ms; past 5500 ms, Math.Max keeps it at 0. Either way the UI changes
        // come about half a second after tracking starts.
        var sinceReady = Stopwatch.StartNew();

        // Lifecycle, then exceptions.
        NSNotificationCenter.DefaultCenter.PostNotificationName(UIApplication.DidEnterBackgroundNotification.ToString(), null);
        // The notification center runs each matching observer before PostNotificationName returns,
        // so the state can be read back at once.
        Console.WriteLine("IsBackgrounded: " + services.IsBackgrounded());
        NSNotificationCenter.DefaultCenter.PostNotificationName(UIApplication.WillEnterForegroundNotification.ToString(), null);
        Console.WriteLine("IsBackgrounded: " + services.IsBackgrounded());
        NSNotificationCenter.DefaultCenter.PostNotificationName(UIApplication.WillTerminateNotification.ToString(), null);
        var emitter = new MockEmitter();
        services.InjectMockEventEmitter(emitter);
        emitter.Raise(new Exception("raised through the mock emitter"));
        services.EmitInternalException(new Exception("internal failure"), true);

        // App and device state.
        Console.WriteLine("DeviceId: " + services.GetDeviceId());
        Console.WriteLine("AppVersion: " + services.GetAppVersion() + ", extra " + services.GetAppExtraVersion());
        Console.WriteLine("Assemblies: " + services.GetAssemblies().Length);
        var appState = services.GetAppState().Result;
        Console.WriteLine("AppState: backgrounded " + appState.Backgrounded + ", memory " + appState.MemoryUse + ", orientation " + appState.Orientation);
        var deviceState = services.GetDeviceState().Result;
        Console.WriteLine("DeviceState: free memory " + deviceState.FreeMemory + ", network " + deviceState.Network);
        var info = services.GetDeviceInfoData().Result;
        Console.WriteLine("DeviceInfo: " + info.Model + ", " + info.CpuCount + " cpus, system " + info.SystemVersion + ", screen " + info.Resolution.Width + "x" + info.Resolution.Height);

        // Storage, compression, time and hash.
        using (var writer = new StreamWriter(services.GetFileWriteStream("example.txt").Result))
            writer.Write("stored text");
        // Disposing the writer also closes the write stream, which must happen before the file is
        // reopened for reading.
        using (var reader = new StreamReader(services.GetFileReadStream("example.txt").Result))
            Console.WriteLine("Read back: " + reader.ReadToEnd());
        // Listed before DeleteFile, so example.txt is among the names; GetFileName strips each
        // path to its last part.
        Console.WriteLine("Listing: " + string.Join(", ", services.GetDirectoryListing().Select(Path.GetFileName)));
        services.DeleteFile("example.txt");
        Console.WriteLine("Compression supported: " + services.IsCompressedStreamSupported());
        var compressed = new MemoryStream();
        using (var writer = new StreamWriter(services.GetCompressedStream(compressed, CompressionMode.Compress)))
            writer.Write("compressed text");
        // ToArray works even once compressed is closed, and a new MemoryStream over those bytes
        // starts at position 0, where decompression must begin.
        using (var reader = new StreamReader(services.GetCompressedStream(new MemoryStream(compressed.ToArray()), CompressionMode.Decompress)))
            Console.WriteLine("Decompressed " + compressed.ToArray().Length + " bytes: " + reader.ReadToEnd());
        Console.WriteLine("Hash of 'abc': " + services.GenerateHash("abc"));
        Console.WriteLine("Epoch ms: " + services.GetMilliSecondsSinceEpoch());
        var stopwatch = services.GetStopwatch();
        stopwatch.Start();
        Thread.Sleep(50);
        stopwatch.Stop();
        Console.WriteLine("Stopwatch: " + stopwatch.ElapsedMilliseconds + " ms");

        // Posting, to the report server stand-in.
        using (var server = new ReportServer())
        {
            var poster = services.CreateWebPoster();
            Console.WriteLine("Ping: " + string.Join(", ", poster.TestPing(server.Address).Select(pair => pair.Key + "=" + pair.Value)));
            poster.WebPostString(server.Address + "/track", "{\"sent\":\"gzipped\"}");
            poster.WebPostString(server.Address + "/track", "{\"sent\":\"plain\"}", WebPosterCompression.None);
            poster.WebPostBlob(server.Address, "example-key", new ApiBlob { Type = CrashBlobTypes.PLCrashReporter, Data = Encoding.UTF8.GetBytes("a small report") });
            foreach (var report in server.Received)
                Console.WriteLine("Server got /" + report.Path + " key " + report.ApiKey + ", gzipped " + report.Gzipped + ": " + report.Body);
        }

        // System logs and exception processing.
        var log = Path.Combine(app, "system.log");
        // File.Delete does nothing for a missing file, and clearing the log keeps earlier runs'
        // messages out of this listing.
        File.Delete(log);
        SystemLog.Use(log);
        var pid = Process.GetCurrentProcess().Id;
        SystemLog.Write(pid, "Example", "first message of this process");
        // Another process id: ASLObserver queries only messages whose PID equals this process's,
        // so a listing drawn from that query holds the first and third messages but not this one.
        SystemLog.Write(1, "Other", "a message of another process");
        SystemLog.Write(pid, "Example", "second message of this process");
        Console.Write("SystemLogs:\n" + services.SystemLogs());
        try
        {
            var exception = new InvalidOperationException("processed");
            exception.Data["order"] = "42";
            // Thrown rather than only constructed, because StackTrace stays null until an
            // exception has been thrown; the Data entry then shows up among the extra data.
            throw exception;
        }
        catch (Exception exception)
        {
            var processor = services.GetExceptionProcessor();
            Console.WriteLine("Stack trace: " + processor.GetStackTrace(exception).Trim());
            foreach (var key in processor.GatherExtraDataForException(exception).Keys)
                Console.WriteLine("Extra data: " + key + "=" + exception.Data[key]);
            // With DefaultExceptionProcessor this is one log named system whose text ends every
            // line with a newline, hence Write instead of WriteLine.
            foreach (var gathered in processor.GatherLogs())
                Console.Write("Log " + gathered.Name + ":\n" + gathered.Text);
        }

        // UI tracking starts five seconds after Ready().
        Thread.Sleep(Math.Max(0, 5500 - (int) sinceReady.ElapsedMilliseconds));
        // Each change comes after the wait, so UI tracking is running: a tab switch, a push onto
        // the navigation stack, then a whole new root.
        tabs.SelectedViewController = navigation;
        navigation.PushViewController(new UIViewController { Title = "Pushed" }, true);
        window.RootViewController = new UISplitViewController { Title = "Split", ViewControllers = new[] { new UIViewController { Title = "Master" }, new UIViewController { Title = "Detail" } } };
    }
}
