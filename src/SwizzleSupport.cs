/*
 * P/Invoke bindings into the Objective-C runtime library. They look up an instance method, read
 * its implementation, build an implementation from a block and install an implementation on a
 * method.
 */
using System;
using System.Runtime.InteropServices;
using MonoTouch.Foundation;
using MonoTouch.UIKit;
using MonoTouch.ObjCRuntime;

namespace Xamarin.InsightsCore
{
    internal delegate void TrackHandleReadyEvent(object source, TrackHandleReadyEventArgs e);

    internal static class SwizzleSupport
    {
        #region Objective C dll's

        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "class_getInstanceMethod")]
        public static extern IntPtr class_getInstanceMethod(IntPtr classHandle, IntPtr selector);

        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "method_getImplementation")]
        public static extern IntPtr method_getImplementation(IntPtr method);

        /// <summary>
        /// The block is passed by ref so that the runtime receives a pointer to the BlockLiteral.
        /// </summary>
        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "imp_implementationWithBlock")]
        public static extern IntPtr imp_implementationWithBlock(ref BlockLiteral block);

        /// <summary>
        /// Replacing a method's implementation affects every instance of that class.
        /// </summary>
        [DllImport("/usr/lib/libobjc.dylib", EntryPoint = "method_setImplementation")]
        public static extern void method_setImplementation(IntPtr method, IntPtr imp);
        #endregion
    }
}
