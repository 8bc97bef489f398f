/*
 * Constant strings and limits shared across the core. They cover API endpoint names, a journal
 * size cap, and track-event keys and field names for app state, network changes, startup timing,
 * durations and UI changes. Network and orientation state labels are included too.
 */
namespace Xamarin.InsightsCore.Resources
{
	static class Api
	{
		public const string Collected = "collected";
		public const string Crash = "crash";
        public const string CrashBlob = "crashblob";
		public const string Device = "device";
        public const string Identity = "identity";
        public const string Ping = "ping";
        public const string Session = "session";
		public const string Track = "track";
	}
	
	struct Numbers {
		/// <summary>
		/// Evaluates to 262,144, that is 256 times 1024.
		/// </summary>
		public const int MaxJournalSize = 256 * 1024;		
	}
}

namespace Xamarin.InsightsCore.Resources.TrackStrings
{
    /// <summary>
    /// These structs serve only as containers for const strings, so no instance is ever needed.
    /// </summary>
    struct AppState
    {
        public const string Key = "X-App-State";
        public const string Status = "status";
        public const string Terminated = "Terminated";
        public const string Started = "Started";
        public const string Resumed = "Resumed";
        /// <summary>
        /// The constant is named Backgrounded, but its value is "Background"; match on the constant
        /// rather than on the spelling of its name.
        /// </summary>
        public const string Backgrounded = "Background";
        public const string Crashed = "Crashed";
    }

    struct NetworkChange
    {
        public const string Key = "X-Network-Change";
        public const string Status = "genericStatus";
        public const string StatusWifi = "wifi";
        public const string StatusCellular = "cellular";
        public const string StatusRoaming = "roaming";
        /// <summary>
        /// StatusUnknown holds "unavailable", not "unknown", unlike States.Network.Unknown.
        /// </summary>
        public const string StatusUnknown = "unavailable";
        public const string StatusWired = "wired";
        public const string DetailedStatus = "detailedStatus";
    }

    struct StartupTiming
    {
        public const string Key = "X-Startup-Timing";
        /// <summary>
        /// Holds the same string as TrackTime.Key.
        /// </summary>
        public const string EstimatedStartupTime = "X-Xamarin-Duration";
    }

    struct TrackTime
    {
        public const string Key = "X-Xamarin-Duration";
    }

    struct UIChanged
    {
        public const string Key = "X-UIView-Changed";
        public const string Title = "viewTitle";
        public const string Handle = "viewHandle";
        public const string NibName = "nibName";
    }

}

namespace Xamarin.InsightsCore.States
{
    /// <summary>
    /// These labels overlap with the NetworkChange statuses, except that None and Unknown are
    /// spelled "none" and "unknown".
    /// </summary>
    internal static class Network
    {
        public const string Wired = "wired";
        public const string Wifi = "wifi";
        public const string Cellular = "cellular";
        public const string Roaming = "roaming";
        public const string None = "none";
        public const string Unknown = "unknown";
        public const string Connected = "connected";
    }

    internal static class Orientation
    {
        public const string Landscape = "landscape";
        public const string Portrait = "portrait";
        public const string LandscapeFlipped = "landscapeFlipped";
        public const string PortraitFlipped = "portraitFlipped";
        public const string FaceUp = "faceUp";
        public const string FaceDown = "faceDown";
        public const string Unknown = "unknown";
    }
}
