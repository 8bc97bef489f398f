/*
 * Adapts the iOS runtime to the portable IPlatformServices contract used by the rest of the
 * library. The constructor hooks AppDomain crashes, background and termination notices, and
 * reachability changes, then re-raises each as this class's own events with itself as sender.
 * Ready must be called after subscribers attach, because it emits the initial network state,
 * pending crash blobs, a startup-timing track event and, optionally, view-controller track events.
 * File helpers keep all stored data in one Caches folder. MemoryHelper reads process and host
 * memory figures through Mach calls for the app-state snapshot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;
using MonoTouch.UIKit;
using Xamarin.InsightsCore.Json;
using Xamarin.InsightsCore.Resources.TrackStrings;
using Xamarin.InsightsCore.States;
using AppState = Xamarin.InsightsCore.Json.AppState;

namespace Xamarin.InsightsCore
{
	/// <summary>
	/// Preserve keeps every member from being stripped by the linker, since callers reach them only
	/// through the interface.
	/// </summary>
	[Preserve(AllMembers = true)]
	internal class PlatformServices : IPlatformServices
	{
		private readonly BackgroundObserver backgroundObserver;
		private readonly PLCrashReporterHandler crashReporterHandler;
		/// <summary>
		/// Stays at -1 by -1 until the main-thread callback in the constructor replaces it, so
		/// device info read before then carries that placeholder.
		/// </summary>
		private DeviceResolution deviceResolution = new DeviceResolution {Height = -1, Width = -1};
		private UIObserver uiObserver;

		public PlatformServices()
		{
			LogDebug("Connecting to unhandled exception handler");
			AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
			backgroundObserver = new BackgroundObserver();
			// Forwarding lambdas replace the observer as sender with this instance, so subscribers
			// see the same source for every event.
			backgroundObserver.BackgroundedChanged += (source, args) =>
			{
				EventHandler<BackgroundedChangedEventArgs> handler = BackgroundStateChange;
				if (handler != null)
					handler(this, args);
			};
			backgroundObserver.Terminating += (source, args) =>
			{
				EventHandler<EventArgs> handler = Terminating;
				if (handler != null)
					handler(this, args);
			};

			crashReporterHandler = new PLCrashReporterHandler();

			// UIScreen must be read on the main thread, so the screen size is captured
			// asynchronously and stored later under the lock.
			new NSObject().BeginInvokeOnMainThread(() =>
			{
				var deviceResolution = new DeviceResolution
				{
					Width = UIScreen.MainScreen.Bounds.Width,
					Height = UIScreen.MainScreen.Bounds.Height
				};
				UpdateDeviceResolution(deviceResolution);
			});

			//Connecting to network change detector
			Reachability.InternetConnectionStatus();
			Reachability.ReachabilityChanged += OnReachabilityChanged;
		}

		private void OnReachabilityChanged(object sender, EventArgs eventArgs)
		{
			EventHandler<FuzzyNetworkChangeEventArgs> handler = NetworkChanged;
			if (handler != null)
				handler(this,
						new FuzzyNetworkChangeEventArgs(HardwareDetector.FuzzyNetworkState,
														HardwareDetector.detailedNetworkState()));
		}

		/// <summary>
		/// Shares the lock with GetDeviceInfoDataBlocking, which runs on a pool thread, so the
		/// main-thread write and that read do not overlap.
		/// </summary>
		private void UpdateDeviceResolution(DeviceResolution res)
		{
			lock (this)
			{
				deviceResolution = res;
			}
		}

		/// <summary>
		/// Hashes the UTF-16 bytes of the input with SHA-512; the 64-byte digest becomes 64
		/// uppercase hex pairs joined by hyphens, 191 characters in all.
		/// </summary>
		public string GenerateHash(string input)
		{
			var sha512 = new SHA512Managed();
			var hash = sha512.ComputeHash(Encoding.Unicode.GetBytes(input));
			return BitConverter.ToString(hash);
		}

		public void EmitInternalException(Exception exception, bool disableInsights = false)
		{
			if (InternalException == null)
				return;

			EventHandler<PortableUnhandledExceptionEventArgs> handler = InternalException;
			if (handler != null)
				handler(this, new PortableUnhandledExceptionEventArgs(exception, disableInsights));
		}

		public long GetMilliSecondsSinceEpoch()
		{
			// The epoch value has an unspecified kind, and Subtract ignores kind, so the result is
			// UTC milliseconds since the Unix epoch; one second after it yields 1000.
			return (long) DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds;
		}
		
		public string SystemLogs()
		{
			// Blocks the caller until the log-gathering task finishes.
			return ASLObserver.gatherASLForThisProcess().Result;
		}
		
        public delegate void UnhandledExceptionMockHandler(Exception exception);

		public event EventHandler<PortableUnhandledExceptionEventArgs> UnhandledException;
		public event EventHandler<PortableUnhandledExceptionEventArgs> InternalException;
		public event EventHandler<BackgroundedChangedEventArgs> BackgroundStateChange;
		public event EventHandler<EventArgs> Terminating;
		public event EventHandler<PortableCrashBlobEventArgs> NewCrashBlob;
		public event EventHandler<FuzzyNetworkChangeEventArgs> NetworkChanged;
		public event EventHandler<PortableTrackEventArgs> TrackEvent;

		/// <summary>
		/// Order matters: subscribers first get the current network state, then any pending crash
		/// reports, then the uptime event, and only then is UI tracking set up.
		/// </summary>
		public void Ready()
		{
			EventHandler<FuzzyNetworkChangeEventArgs> handler = NetworkChanged;
			if (handler != null)
				handler(this, new FuzzyNetworkChangeEventArgs(HardwareDetector.FuzzyNetworkState));

			CheckForNewCrashReporterReports();

			GetAppUptime();

			if (GetIsUITrackingEnabled())
			{
				LogDebug("UITracking is enabled.");
				uiObserver = new UIObserver();
				uiObserver.ViewControllerChanged += UIObserverOnViewControllerChanged;
			}
			else
			{
				LogWarning("UITracking is disabled.");
			}
		}

		private void UIObserverOnViewControllerChanged(object sender, UIViewController uiViewController)
		{
			if(uiViewController == null)
				return;

			// Title and NibName may be null; they are stored as null values rather than skipped.
			var extras = new Dictionary<string, string>();

			extras.Add(UIChanged.Title, uiViewController.Title);
			extras.Add(UIChanged.Handle, uiViewController.Handle.ToString());
			extras.Add(UIChanged.NibName, uiViewController.NibName);

			EmitTrackEvent(UIChanged.Key, extras);
		}

		public void InjectMockEventEmitter(IMockUnhandledExceptionEventEmitter eventEmitter)
		{
			if (eventEmitter != null)
				eventEmitter.UnhandledException += MockOnUnhandledException;
		}

		public Assembly[] GetAssemblies()
		{
			return AppDomain.CurrentDomain.GetAssemblies();
		}

		public bool IsBackgrounded()
		{
			return backgroundObserver.IsBackgrounded;
		}

		public IExceptionProcessor GetExceptionProcessor()
		{
			return new DefaultExceptionProcessor();
		}


		public string GetDeviceId()
		{
			return UIDevice.CurrentDevice.IdentifierForVendor.AsString();
		}

		public Task<AppState> GetAppState()
		{
			return Task.Run(() => GetAppStateBlocking());
		}

		public Task<DeviceState> GetDeviceState()
		{
			return Task.Run(() => GetDeviceStateBlocking());
		}


		public bool IsCompressedStreamSupported()
		{
			return CompressionHandler.PerformCompressionCheck();
		}


		public Stream GetCompressedStream(Stream stream, CompressionMode compressionMode)
		{
			return CompressionHandler.GetCompressedStream(stream, compressionMode);
		}

		public IWebPoster CreateWebPoster()
		{
			return new WebPoster40();
		}

		public IStopwatch GetStopwatch()
		{
			return new PlatformStopWatch();
		}


		public Task<Stream> GetFileReadStream(string id)
		{
			return Task.Run(() => GetFileReadStreamBlocking(id));
		}

		/// <summary>
		/// If the file is missing, an empty file is created and its stream returned, so callers
		/// always get a stream of length zero or more rather than an exception.
		/// </summary>
		private Stream GetFileReadStreamBlocking(string id)
		{
			//Create the folder is it does not exist, if it does not, you get a exception
			if (!Directory.Exists(ConfigDirectory))
				Directory.CreateDirectory(ConfigDirectory);
			var filename = Path.Combine(ConfigDirectory, id);
			try
			{
				//Read the file from folder.
				return File.OpenRead(filename);
			}
			catch (FileNotFoundException)
			{
				return File.Create(filename);
			}
		}

		public Task<Stream> GetFileWriteStream(string id)
		{
			return Task.Run(() => GetFileWriteStreamBlocking(id));
		}

		/// <summary>
		/// Orientation is always reported as Unknown; memory use is -1 when the Mach query fails.
		/// </summary>
		public AppState GetAppStateBlocking()
		{
			return new AppState {Backgrounded = IsBackgrounded(), MemoryUse = MemoryHelper.GetResidentSize(), Orientation = Orientation.Unknown};
		}

		public DeviceState GetDeviceStateBlocking()
		{
			return HardwareDetector.DeviceState;
		}
		
		private bool GetIsUITrackingEnabled()
		{
			if (NSBundle.MainBundle == null)
				return true;

			// Tracking stays on when the bundle or key is absent or when the value is not a
			// number; only an NSNumber whose BoolValue is false turns it off.
			var disabledValue = NSBundle.MainBundle.ObjectForInfoDictionary("XIEnableUITracking");
			if (disabledValue == null)
				return true;

			return !(disabledValue is NSNumber) || (disabledValue as NSNumber).BoolValue;
		}

		public string GetAppVersion()
		{
			if (NSBundle.MainBundle == null)
				return "0.0.0";

			// Missing bundle or key falls back to "0.0.0", while GetAppExtraVersion falls back to
			// an empty string.
			var version = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleVersion");
			if (version == null)
				return "0.0.0";

			return version.ToString();
		}

		public string GetAppExtraVersion()
		{
			if (NSBundle.MainBundle == null)
				return "";

			var version = NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString");
			if (version == null)
				return "";

			return version.ToString();
		}

		public Task<DeviceInfoData> GetDeviceInfoData()
		{
			return Task.Run(() => GetDeviceInfoDataBlocking());
		}

		public DeviceInfoData GetDeviceInfoDataBlocking()
		{
			// Resolution is set on the object HardwareDetector returns, under the same lock used
			// by UpdateDeviceResolution.
			lock (this)
			{
				var infoData = HardwareDetector.DeviceInfoData;

				infoData.Resolution = deviceResolution;
				return infoData;
			}
		}

		/// <summary>
		/// Recomputed on each access: the Caches folder that sits beside the Personal folder, under
		/// the app's Library folder.
		/// </summary>
		private static string ConfigDirectory
		{
			get
			{
				var directory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				return Path.Combine(directory, "..", "Library", "Caches");
			}
		}

		public Stream GetFileWriteStreamBlocking(string id)
		{
			//Create the folder is it does not exist, if it does not, you get a exception
			if (!Directory.Exists(ConfigDirectory))
				Directory.CreateDirectory(ConfigDirectory);

			// Write file in folder
			var filename = Path.Combine(ConfigDirectory, id);
			// File.Create truncates any existing file, so each write stream starts from empty
			// content.
			return File.Create(filename);
		}

		public string[] GetDirectoryListing()
		{
			if (!Directory.Exists(ConfigDirectory))
				Directory.CreateDirectory(ConfigDirectory);
			// Returns full paths; DeleteFile still works with them because Path.Combine returns
			// its second argument when that argument is rooted.
			return Directory.GetFiles(ConfigDirectory);
		}

		public void DeleteFile(string filename)
		{
			if (!Directory.Exists(ConfigDirectory))
				Directory.CreateDirectory(ConfigDirectory);

			// A missing file does not throw from File.Delete; other failures are logged and
			// swallowed so cleanup never propagates errors.
			try
			{
				File.Delete(Path.Combine(ConfigDirectory, filename));
			}
			catch (Exception e)
			{
				LogDebug("Could not delete file: " + filename + ": " + e.Message);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LogDebug(string message)
		{
			Console.WriteLine(message);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LogWarning(string message)
		{
			message = "Warning: " + message;
			Console.WriteLine(message);
		}

		private void CheckForNewCrashReporterReports()
		{
			if (!crashReporterHandler.HasPendingCrashReport)
				return;
			LogDebug("PLCrashReporter has pending crash report");
			HandlePendingCrashReporterReport();
		}

		private void HandlePendingCrashReporterReport()
		{
			// All pending reports go out as one blob tagged as PLCrashReporter data.
			var data = crashReporterHandler.PendingCrashReports;
			var eventArgs = new PortableCrashBlobEventArgs(data, CrashBlobTypes.PLCrashReporter);
			EventHandler<PortableCrashBlobEventArgs> handler = NewCrashBlob;
			if (handler != null)
				handler(this, eventArgs);
		}

		private void CurrentDomainOnUnhandledException(object sender,
													   UnhandledExceptionEventArgs unhandledExceptionEventArgs)
		{
			// The cast throws if the runtime reports a non-Exception object.
			var ex = (Exception) unhandledExceptionEventArgs.ExceptionObject;
			HandleException(sender, ex);

			if (unhandledExceptionEventArgs.IsTerminating)
			{
				// Runs only after UnhandledException subscribers have received the exception, and
				// only when the runtime is terminating.
				SignalHelper.sigaction(SignalHelper.Signal.SIGABRT, IntPtr.Zero, IntPtr.Zero);
			}
		}

		/// <summary>
		/// Forwards mock exceptions with the mock's own sender and arguments unchanged, so tests
		/// drive the same UnhandledException event as real crashes.
		/// </summary>
		private void MockOnUnhandledException(object sender,
											  PortableUnhandledExceptionEventArgs portableUnhandledExceptionEventArgs)
		{
			EventHandler<PortableUnhandledExceptionEventArgs> handler = UnhandledException;
			if (handler != null)
				handler(sender, portableUnhandledExceptionEventArgs);
		}

		private void HandleException(object sender, Exception exception)
		{
			var handler = UnhandledException;

			var eventArgs = new PortableUnhandledExceptionEventArgs
			{
				Exception = exception,
			};
			if (handler != null)
				handler(sender, eventArgs);
		}

		private void EmitTrackEvent(string id, IDictionary<string, string> data)
		{
			EventHandler<PortableTrackEventArgs> handler = TrackEvent;
			if (handler != null)
				handler(this, new PortableTrackEventArgs(id, data));
		}

		/// <summary>
		/// Wraps a single key and value in a new dictionary for the general overload.
		/// </summary>
		private void EmitTrackEvent(string id, string key, string value)
		{
			EmitTrackEvent(id, new Dictionary<string, string> {{key, value}});
		}

		private void GetAppUptime()
		{
			// Now minus process start, both in UTC milliseconds since the epoch; a process started
			// 1500 ms ago yields the invariant-culture text "1500" or a fractional value such as
			// "1500.25".
			var duration = GetMilliSecondsSinceEpoch() -
						   Process.GetCurrentProcess()
								  .StartTime.ToUniversalTime()
								  .Subtract(new DateTime(1970, 1, 1))
								  .TotalMilliseconds;

			EmitTrackEvent(StartupTiming.Key, StartupTiming.EstimatedStartupTime, duration.ToString(CultureInfo.InvariantCulture));
		}
	}

	[Preserve(AllMembers = true)]
	internal class MemoryHelper
	{
		const int KERN_SUCCESS = 0;

		const int TASK_BASIC_INFO = 4;
		const int HOST_VM_INFO = 2;
		[DllImport("/usr/lib/libSystem.dylib", CharSet = CharSet.Auto)]
		static extern int task_info(int target_task, int flavor, ref task_basic_info task_info_out, ref int task_info_outCnt);

		[DllImport("/usr/lib/libSystem.dylib", CharSet = CharSet.Auto)]
		static extern int mach_host_self();

		[DllImport("/usr/lib/libSystem.dylib", CharSet = CharSet.Auto)]
		static extern int host_page_size(int host_priv, out int page_size);

		[DllImport("/usr/lib/libSystem.dylib", CharSet = CharSet.Auto)]
		static extern int host_statistics(int host_priv, int flavor, ref vm_statistics host_info, ref int host_info_count);


		/// <summary>
		/// Sequential layout with fields in this order is required because the struct is filled in
		/// place by the native task_info call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct task_basic_info {
			public int  suspend_count;
			public int  virtual_size;
			public int  resident_size;
			public long  user_time;
			public long  system_time;
			public int  policy;
		}

		/// <summary>
		/// Field order must match the native statistics record, since host_statistics writes into
		/// it by reference.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct vm_statistics {
			public int free_count;
			public int active_count;
			public int inactive_count;
			public int wire_count;
			public int zero_fill_count;
			public int reactivations;
			public int pageins;
			public int pageouts;
			public int faults;
			public int cow_faults;
			public int lookups;
			public int hits;
		}
		/// <summary>
		/// -2 marks the task port as not yet looked up; once resolved it is cached for the life of
		/// the process.
		/// </summary>
		private static int machTaskSelf = -2;

		public static long GetResidentSize() {
			task_basic_info ti = new task_basic_info();
			int count = Marshal.SizeOf (typeof(task_basic_info));

			//In Xamarin.iOS build 10130 there is a bug where MonoTouch.Dialog interferes with mach_task_self causing a cascading exception to the appdomain
			if (machTaskSelf == -2) {
				//Specifically work around this by doing it manually with dlsym
				var libSystem = MonoTouch.ObjCRuntime.Dlfcn.dlopen("/usr/lib/libSystem.dylib", 0);
				// GetIntPtr reads the value stored at the exported symbol, which is then used as
				// the task port for task_info.
				machTaskSelf = (int)MonoTouch.ObjCRuntime.Dlfcn.GetIntPtr (libSystem, "mach_task_self_");                    
				MonoTouch.ObjCRuntime.Dlfcn.dlclose (libSystem);
			}

			int kerr = task_info(machTaskSelf, TASK_BASIC_INFO, ref ti, ref count);
			// The resident size is widened to long; any non-success kernel result becomes -1.
			return kerr == KERN_SUCCESS ? ti.resident_size : -1;
		}

		public static long GetFreeMemory() {
			vm_statistics vmStats = new vm_statistics ();
			int host = mach_host_self ();
			int pageSize;

			// Any failed query returns -1, which callers must treat as unknown rather than as a
			// size.
			if (host_page_size (host, out pageSize) != KERN_SUCCESS)
				return -1;

			// The count is given in 4-byte units: twelve int fields make 48 bytes, so 12 is
			// passed.
			int size = Marshal.SizeOf (typeof(vm_statistics)) / 4;

			int kerr = host_statistics (host, HOST_VM_INFO, ref vmStats, ref size);
			if (kerr != KERN_SUCCESS)
				return -1;

			long free = vmStats.free_count;
			
			// Free pages times page size gives bytes; 1000 free pages at 4096 bytes each yields
			// 4,096,000.
			return free * pageSize;
		}
	}
}
