/*
 * Reads pending crash reports from the shared PLCrashReporter instance and enables that reporter
 * without losing the Mono runtime's own signal handlers. The constructor enables the reporter
 * inside SignalHelper.HookSignalHandling. That helper saves the FPE, BUS and SEGV handlers first
 * and reinstalls them after the reporter has installed its own. Callers check
 * HasPendingCrashReport and then read PendingCrashReports, which copies the report into managed
 * memory and then purges it. Load and copy failures are reported through Device.PlatformServices
 * instead of being thrown.
 */
using System;
using System.Runtime.InteropServices;
using MonoTouch.Foundation;
using Xamarin.InsightsCore;
using PLCrashReporter;

namespace Xamarin.InsightsCore {

	/// <summary>
	/// Carries the NSError from a failed load, so the internal exception report keeps the native
	/// error and uses its description as the message.
	/// </summary>
	internal class PLCrashReporterReadDataException : Exception {

		public NSError Error;

		public PLCrashReporterReadDataException (NSError error) : base(error.Description) {
			this.Error = error;
		}
	}

	internal class PLCrashReporterHandler {
		readonly PLCrashReporter.PLCrashReporter crashReporter;

		public bool HasPendingCrashReport
		{
			get { return crashReporter.HasPendingCrashReport; }
		}

		public byte[] PendingCrashReports
		{
			get {
				NSError error;
				var crashData = crashReporter.LoadPendingCrashReportDataAndReturnError(out error);

				byte[] data = null;
				// A non-null error with code 0 is not treated as a failure, and the data is used.
				// On a real failure the method returns before the purge, so the report stays
				// pending.
				if (error != null && error.Code != 0) 
				{
					Device.PlatformServices.LogDebug("Could not load crash report: " + error);
					Device.PlatformServices.EmitInternalException(new PLCrashReporterReadDataException(error), false);
					return null;
				}

				// A null data pointer also returns null before the purge, with the NSData attached
				// to the reported exception.
				if (crashData.Bytes == IntPtr.Zero) {
					var e = new Exception ("Got pending crash report but crashData.Bytes is zero");
					e.Data["crashData"] = crashData;
					Device.PlatformServices.EmitInternalException(e, false);
					return null;
				}

				// The native bytes are copied into a managed array, so the result stays usable
				// after the purge below. An exception here is reported rather than thrown, and the
				// purge still runs.
				try {
					data = new byte [crashData.Length];
					Marshal.Copy(crashData.Bytes, data, 0, Convert.ToInt32(crashData.Length));
				} catch (Exception ex) {
					ex.Data["crashData"] = crashData;
					Device.PlatformServices.EmitInternalException(ex, false);
				}

				// Removing the pending report after reading it keeps the next read from returning
				// the same crash.
				crashReporter.PurgePendingCrashReportAndReturnError(ref error);

				return data;
			}
		}


		public PLCrashReporterHandler ()
		{
			crashReporter = PLCrashReporter.PLCrashReporter.SharedReporter;
			// Enabling runs inside the hook, so any handlers the reporter installs for FPE, BUS
			// and SEGV are replaced by Mono's saved ones once the delegate returns. A failure to
			// enable is only logged.
			SignalHelper.HookSignalHandling (()=>{
				NSError error;
				crashReporter.EnableCrashReporterAndReturnError(out error);

				if (error != null && error.Code != 0)
					Device.PlatformServices.LogDebug("Could not connect to pl crash reporter: " + error.Description);
			});
		}
	}


	internal static class SignalHelper
	{
		public enum Signal
		{
			SIGABRT=6,
			SIGFPE=8,
			SIGBUS=10,
			SIGSEGV=11
		};

		/// <summary>
		/// With a null action and a buffer, sigaction copies the current handler into the buffer.
		/// With a buffer and a null old action, it installs the handler held in that buffer.
		/// </summary>
		[DllImport("/usr/lib/libc.dylib")]
		public static extern int sigaction(Signal sig, IntPtr action, IntPtr oldAction);


		/// <summary>
		/// The Mono runtime already hooks into these signals,
		/// so we need to restore them afterwards.
		///
		/// This method saves mono's hooks, calls the delegate and then restores mono's hooks
		/// </summary>
		/// <param name="signalHandlingCode">Method to call during the hooking period</param>
		public static void HookSignalHandling (Action signalHandlingCode)
		{
			// Each 512-byte buffer receives one saved sigaction struct. Only FPE, BUS and SEGV are
			// saved and restored here.
			IntPtr oldActionFpe = Marshal.AllocHGlobal (512);
			IntPtr oldActionBus = Marshal.AllocHGlobal (512);
			IntPtr oldActionSegv = Marshal.AllocHGlobal (512);

			SignalHelper.sigaction (Signal.SIGFPE, IntPtr.Zero, oldActionFpe);
			SignalHelper.sigaction (Signal.SIGBUS, IntPtr.Zero, oldActionBus);
			SignalHelper.sigaction (Signal.SIGSEGV, IntPtr.Zero, oldActionSegv);

			// Between the saves and the restores, the delegate may install its own handlers for
			// these signals.
			signalHandlingCode.Invoke ();

			SignalHelper.sigaction (Signal.SIGFPE, oldActionFpe, IntPtr.Zero);
			SignalHelper.sigaction (Signal.SIGBUS, oldActionBus, IntPtr.Zero);
			SignalHelper.sigaction (Signal.SIGSEGV, oldActionSegv, IntPtr.Zero);

			// The buffers are freed only after the restores, because sigaction reads the saved
			// handlers from them.
			Marshal.FreeHGlobal (oldActionFpe);
			Marshal.FreeHGlobal (oldActionBus);
			Marshal.FreeHGlobal (oldActionSegv);
		}
	}
}
