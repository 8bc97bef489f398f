/*
 * Carries a tracked event's identifier and its key-value data, keeping the dictionary as given.
 */
using System;
using System.Collections.Generic;

namespace Xamarin.InsightsCore
{
	internal class PortableTrackEventArgs : EventArgs
	{
		public PortableTrackEventArgs(string id, IDictionary<string, string> data)
		{
			Id = id;
			Data = data;
		}

		public string Id { get; private set; }

		public IDictionary<string, string> Data { get; private set; }
	}
}
