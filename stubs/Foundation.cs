// Stand-in for MonoTouch.Foundation (iOS's Foundation framework): plain objects with only the
// members that src/ calls, plus what a host needs to play iOS (posting notifications, filling the
// info dictionary).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace MonoTouch.Foundation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    public delegate void NSAction();

    [Flags]
    public enum NSKeyValueObservingOptions
    {
        New = 1
    }

    public class NSObservedChange
    {
        public NSObservedChange(NSObject newValue)
        {
            NewValue = newValue;
        }

        public NSObject NewValue { get; private set; }
    }

    public class NSObject
    {
        static long lastHandle;
        readonly List<KeyValuePair<string, Action<NSObservedChange>>> observers = new List<KeyValuePair<string, Action<NSObservedChange>>>();

        public NSObject()
        {
            // Handles here are values of a process-wide counter starting at 1, not native object
            // pointers as on iOS.
            Handle = new IntPtr(Interlocked.Increment(ref lastHandle));
        }

        public IntPtr Handle { get; private set; }

        // There is no separate main loop here: the action runs at once.
        public void BeginInvokeOnMainThread(NSAction action)
        {
            action();
        }

        // As Objective-C answers for an optional protocol method: a virtual member of these
        // stand-ins answers only once the app's own class overrides it.
        public bool RespondsToSelector(MonoTouch.ObjCRuntime.Selector selector)
        {
            var name = char.ToUpperInvariant(selector.Name[0]) + selector.Name.Substring(1);
            var property = GetType().GetProperty(name);
            var method = property != null ? property.GetGetMethod() : GetType().GetMethod(name);
            return method != null && (!method.IsVirtual || method.DeclaringType.Assembly != typeof(NSObject).Assembly);
        }

        // Key-value observing: the returned object ends the observation when disposed.
        public IDisposable AddObserver(string key, NSKeyValueObservingOptions options, Action<NSObservedChange> observer)
        {
            var entry = new KeyValuePair<string, Action<NSObservedChange>>(key, observer);
            lock (observers)
                observers.Add(entry);
            return new Observation(() => { lock (observers) observers.Remove(entry); });
        }

        protected void DidChangeValue(string key, NSObject newValue)
        {
            List<KeyValuePair<string, Action<NSObservedChange>>> matching;
            lock (observers)
                matching = observers.Where(o => o.Key == key).ToList();
            foreach (var observer in matching)
                observer.Value(new NSObservedChange(newValue));
        }

        class Observation : IDisposable
        {
            readonly Action end;

            public Observation(Action end)
            {
                this.end = end;
            }

            public void Dispose()
            {
                end();
            }
        }
    }

    public class NSRunLoop : NSObject
    {
        public static readonly NSRunLoop Main = new NSRunLoop();
    }

    public class NSString : NSObject
    {
        readonly string value;

        public NSString(string value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value;
        }
    }

    public class NSNumber : NSObject
    {
        public NSNumber(bool value)
        {
            BoolValue = value;
        }

        public bool BoolValue { get; private set; }
    }

    public class NSError : NSObject
    {
        public NSError(string description, int code)
        {
            Description = description;
            Code = code;
        }

        public string Description { get; private set; }

        public int Code { get; private set; }

        public override string ToString()
        {
            return Description;
        }
    }

    // Bytes live in unmanaged memory, as a native NSData's do; they stay for the process's life.
    public class NSData : NSObject
    {
        public NSData(byte[] bytes)
        {
            Length = (uint) bytes.Length;
            Bytes = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, Bytes, bytes.Length);
        }

        public IntPtr Bytes { get; private set; }

        public uint Length { get; private set; }
    }

    // The app bundle: the host fills InfoDictionary as an app's Info.plist would.
    public class NSBundle : NSObject
    {
        public static readonly NSBundle MainBundle = new NSBundle();

        public readonly Dictionary<string, NSObject> InfoDictionary = new Dictionary<string, NSObject>();

        public NSObject ObjectForInfoDictionary(string key)
        {
            NSObject value;
            return InfoDictionary.TryGetValue(key, out value) ? value : null;
        }
    }

    public class NSUuid : NSObject
    {
        readonly Guid guid = Guid.NewGuid();

        public string AsString()
        {
            return guid.ToString().ToUpperInvariant();
        }
    }

    public class NSNotification : NSObject
    {
    }

    public class NSNotificationCenter : NSObject
    {
        public static readonly NSNotificationCenter DefaultCenter = new NSNotificationCenter();

        readonly List<KeyValuePair<string, Action<NSNotification>>> observers = new List<KeyValuePair<string, Action<NSNotification>>>();

        public NSObject AddObserver(NSString name, Action<NSNotification> notify)
        {
            lock (observers)
                observers.Add(new KeyValuePair<string, Action<NSNotification>>(name.ToString(), notify));
            // The returned token has no link to the registration and nothing here removes
            // observers, whereas on iOS this token is what RemoveObserver takes.
            return new NSObject();
        }

        public void PostNotificationName(string name, NSObject sender)
        {
            List<KeyValuePair<string, Action<NSNotification>>> matching;
            lock (observers)
                matching = observers.Where(o => o.Key == name).ToList();
            foreach (var observer in matching)
                observer.Value(new NSNotification());
        }
    }
}
