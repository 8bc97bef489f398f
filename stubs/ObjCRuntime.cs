// Stand-in for MonoTouch.ObjCRuntime (the Objective-C runtime bridge): selectors, dlopen/dlsym
// over this machine's libraries (mapped as NativeLibraries says), and the block layout that
// SwizzleSupport declares.
using System;
using System.Runtime.InteropServices;

namespace MonoTouch.ObjCRuntime
{
    public class Selector
    {
        public Selector(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public static class Dlfcn
    {
        public static IntPtr dlopen(string path, int mode)
        {
            return NativeLibrary.Load(NativeLibraries.Map(path) ?? path);
        }

        // Reads the pointer-sized value stored at the symbol.
        public static IntPtr GetIntPtr(IntPtr handle, string symbol)
        {
            return Marshal.ReadIntPtr(NativeLibrary.GetExport(handle, symbol));
        }

        public static int dlclose(IntPtr handle)
        {
            NativeLibrary.Free(handle);
            return 0;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BlockLiteral
    {
        IntPtr isa;
        int flags;
        int reserved;
        IntPtr invoke;
        IntPtr block_descriptor;
    }
}
