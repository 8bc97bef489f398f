/*
 * Declares the internal contracts that the platform layer implements: exception processing,
 * network availability, platform services, timing and web posting, plus enums for compression
 * choice and message-bus events. IPlatformServices is the hub. It raises lifecycle, crash, network
 * and track events. It also hands out the exception processor, the web poster and the stopwatch,
 * and it covers device and app state, file storage, compression and logging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.InsightsCore.Json;
using Xamarin.InsightsCore.States;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.InsightsCore
{
    /// <summary>
    /// Lets a substitute source of unhandled-exception events be supplied through
    /// IPlatformServices.InjectMockEventEmitter.
    /// </summary>
    internal interface IMockUnhandledExceptionEventEmitter
    {
        event EventHandler<PortableUnhandledExceptionEventArgs> UnhandledException;
    }

	internal interface IExceptionProcessor {
		string GetStackTrace(Exception exception);

		IDictionary GatherExtraDataForException(Exception exception);

        IEnumerable<Log> GatherLogs();
	}
	
	internal interface INetworkAvailability
	{
		/// <summary>
		/// Coarse network class expressed as FuzzyNetworkState (Unlimited, Limited, Expensive or
		/// None) rather than as a concrete connection type.
		/// </summary>
		FuzzyNetworkState NetworkState
		{
			get;
			set;
		}
		
		bool ForceCommunication
		{
			get;
			set;
		}
		
		bool IsActive
		{
			get;
			set;
		}
		
		string IsActiveReason
		{
            get;
		}

	    int LastCommunicationTime
	    {
	        get;
            set;
	    }

		bool TestCommunication(string apiHost);
	}
	
	internal interface IPlatformServices
	{
	    event EventHandler<PortableUnhandledExceptionEventArgs> UnhandledException;
	    event EventHandler<PortableUnhandledExceptionEventArgs> InternalException;
	    event EventHandler<BackgroundedChangedEventArgs> BackgroundStateChange;
        event EventHandler<EventArgs> Terminating;
        event EventHandler<PortableCrashBlobEventArgs> NewCrashBlob;
        event EventHandler<FuzzyNetworkChangeEventArgs> NetworkChanged;
        event EventHandler<PortableTrackEventArgs> TrackEvent;

        void Ready();
		void InjectMockEventEmitter(IMockUnhandledExceptionEventEmitter eventEmitter);
		string GetDeviceId();
		bool IsBackgrounded();
		IExceptionProcessor GetExceptionProcessor();
		Assembly[] GetAssemblies();
        /// <summary>
        /// Several getters come in pairs: a Task-returning form and a Blocking form with the same
        /// result type, for callers that cannot await.
        /// </summary>
        Task<AppState> GetAppState();
        Task<DeviceState> GetDeviceState();
        Task<DeviceInfoData> GetDeviceInfoData();
	    DeviceInfoData GetDeviceInfoDataBlocking();
        Task<Stream> GetFileReadStream(string id);
        Task<Stream> GetFileWriteStream(string id);
        Stream GetFileWriteStreamBlocking(string id);
        string[] GetDirectoryListing();
        void DeleteFile(string filename);
	    AppState GetAppStateBlocking();
	    DeviceState GetDeviceStateBlocking();
		string GetAppVersion();
		string GetAppExtraVersion();
		void LogDebug(string message);
		void LogWarning(string message);
		/// <summary>
		/// Callers can check IsCompressedStreamSupported before asking GetCompressedStream to wrap
		/// a stream in a given CompressionMode.
		/// </summary>
		bool IsCompressedStreamSupported();
		Stream GetCompressedStream(Stream stream, CompressionMode compressionMode);
		IWebPoster CreateWebPoster();
	    IStopwatch GetStopwatch();
        string GenerateHash(string input);
        /// <summary>
        /// disableInsights is optional and defaults to false.
        /// </summary>
        void EmitInternalException(Exception exception, bool disableInsights = false);
        long GetMilliSecondsSinceEpoch();
        string SystemLogs();
	}

    internal interface IStopwatch
    {
        void Start();
        void Stop();
        void Restart();
        long ElapsedMilliseconds { get; }
    }

	internal interface IWebPoster {
	    void WebPostBlob(string host, string apikey, ApiBlob blob);
		/// <summary>
		/// Omitting compressionType selects WebPosterCompression.GZip.
		/// </summary>
		void WebPostString(string endpoint, string json, WebPosterCompression compressionType = WebPosterCompression.GZip);
	    IDictionary<string, string> TestPing(string host);
	}

    internal delegate void WebPostBlobWithCallbackCallback(string returnValue);

    internal enum WebPosterCompression
    {
        None,
        GZip
    }

    internal enum MessageBusEvent
    {
        SendDeviceInfo,
        NetworkActive
    }
}
