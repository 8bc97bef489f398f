using System;

namespace Xamarin.InsightsCore
{
	internal class PortableCrashBlobEventArgs : EventArgs
	{
		public PortableCrashBlobEventArgs(byte[] data, string type)
		{
			Data = data;
			Type = type;
		}

		public byte[] Data { get; private set; }

		/// <summary>
		/// The report's format tag, one of CrashBlobTypes.
		/// </summary>
		public string Type { get; private set; }
	}
}
