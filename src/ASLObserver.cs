/*
 * Collects this process's Apple System Log messages as text through libSystem's C API.
 * gatherASLForThisProcess runs the blocking native calls on the thread pool. It builds a PID
 * query, searches, walks the response, then frees the response and after it the query.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.InsightsCore
{
	/// <summary>
	/// Reads this process's messages from the Apple System Log.
	/// </summary>
	internal static class ASLObserver
	{
		const uint ASL_TYPE_QUERY = 1;
		const uint ASL_QUERY_OP_EQUAL = 1;

		[DllImport("/usr/lib/libSystem.dylib")]
		static extern IntPtr asl_new(uint type);

		[DllImport("/usr/lib/libSystem.dylib")]
		static extern int asl_set_query(IntPtr query, [MarshalAs (UnmanagedType.LPStr)]string key, [MarshalAs (UnmanagedType.LPStr)]string value, uint op);

		[DllImport("/usr/lib/libSystem.dylib")]
		static extern IntPtr asl_search(IntPtr client, IntPtr query);

		[DllImport("/usr/lib/libSystem.dylib")]
		static extern IntPtr aslresponse_next(IntPtr response);

		[DllImport("/usr/lib/libSystem.dylib")]
		static extern IntPtr asl_get(IntPtr message, [MarshalAs (UnmanagedType.LPStr)]string key);

		[DllImport("/usr/lib/libSystem.dylib")]
		static extern void aslresponse_free(IntPtr response);

		[DllImport("/usr/lib/libSystem.dylib")]
		static extern void asl_free(IntPtr message);

		/// <summary>
		/// One line a message, in the log's order: time, sender and text.
		/// </summary>
		public static Task<string> gatherASLForThisProcess()
		{
			return Task.Run(() =>
			{
				var query = asl_new(ASL_TYPE_QUERY);
				// ASL keys and values are C strings, so the PID is compared as text.
				asl_set_query(query, "PID", Process.GetCurrentProcess().Id.ToString(), ASL_QUERY_OP_EQUAL);
				var response = asl_search(IntPtr.Zero, query);

				var logs = new StringBuilder();
				IntPtr message;
				while ((message = aslresponse_next(response)) != IntPtr.Zero)
				{
					// asl_get gives a pointer owned by the message, or zero for a missing key.
					// PtrToStringAnsi copies the text or yields null, which concatenation prints
					// as nothing, so a message lacking Sender reads "time : text".
					logs.AppendLine(Marshal.PtrToStringAnsi(asl_get(message, "Time")) + " " +
									Marshal.PtrToStringAnsi(asl_get(message, "Sender")) + ": " +
									Marshal.PtrToStringAnsi(asl_get(message, "Message")));
				}

				aslresponse_free(response);
				asl_free(query);
				return logs.ToString();
			});
		}
	}
}
