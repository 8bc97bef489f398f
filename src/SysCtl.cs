/*
 * Reads system values by name through sysctlbyname and returns them as a 32-bit integer or a
 * string. ByNameAsPtr does the native calls into a newly allocated buffer, which the two public
 * readers decode and then free.
 */
using System;
using System.Runtime.InteropServices;

namespace Xamarin.InsightsCore {
	internal static class SysCtl {
		[DllImport("/usr/lib/libSystem.dylib")]
		static extern int sysctlbyname([MarshalAs (UnmanagedType.LPStr)]string property, IntPtr output, IntPtr oldLen, IntPtr newp, uint newlen);

		private static IntPtr ByNameAsPtr(string name)
		{
			var lenPtr = Marshal.AllocHGlobal (4);
			Marshal.WriteInt32(lenPtr, 0);

			try
			{
				// With a null output buffer, the first call only writes the needed size into
				// lenPtr. A size below 1 is treated as failure.
				sysctlbyname(name, IntPtr.Zero, lenPtr, IntPtr.Zero, 0);
				var len = Marshal.ReadInt32(lenPtr);
				if(len < 1)
					throw new Exception("Could not read hardware paramater: " + name);
				
				// The caller owns this buffer and must free it with FreeHGlobal. If the second
				// call fails, the buffer is freed here before throwing.
				var ptr = Marshal.AllocHGlobal(len);

				if(sysctlbyname(name, ptr, lenPtr, IntPtr.Zero, 0) != 0) 
				{
					Marshal.FreeHGlobal(ptr);
					throw new Exception("Calling sysctlbyname failed");
				}

				return ptr;
			}
			finally
			{
				Marshal.FreeHGlobal (lenPtr);
			}
		}

		public static int ByNameAsInt(string name)
		{
			var ptr = ByNameAsPtr (name);
			// Only the first four bytes of the buffer are read.
			var intval = Marshal.ReadInt32 (ptr);
			Marshal.FreeHGlobal (ptr);
			return intval; 
		}

		public static string ByNameAsString(string name)
		{
			var ptr = ByNameAsPtr (name);
			// Reads ANSI characters up to the first zero byte.
			var str = Marshal.PtrToStringAnsi(ptr);
			Marshal.FreeHGlobal (ptr);
			return str; 
		}
	}
}
