// Maps the iOS libraries that src/ imports to this machine: libc.dylib to libc, libSystem.dylib
// to libSystem.so, the C stand-in built from libSystem.c beside this file.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;

static class NativeLibraries
{
    [ModuleInitializer]
    internal static void Register()
    {
        AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) =>
        {
            var path = Map(name);
            return path == null ? IntPtr.Zero : NativeLibrary.Load(path);
        };
    }

    internal static string Map(string name)
    {
        if (name == "/usr/lib/libc.dylib")
            return "libc.so.6";
        if (name == "/usr/lib/libSystem.dylib")
            return Path.Combine(Path.GetDirectoryName(typeof(NativeLibraries).Assembly.Location), "libSystem.so");
        return null;
    }
}
