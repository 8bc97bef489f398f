/*
 * Carries an exception and its disableInsights flag; the settable properties let an instance made
 * with the parameterless constructor be filled in afterwards.
 */
using System;

namespace Xamarin.InsightsCore
{
	internal class PortableUnhandledExceptionEventArgs : EventArgs
	{
		public PortableUnhandledExceptionEventArgs()
		{
		}

		public PortableUnhandledExceptionEventArgs(Exception exception, bool disableInsights)
		{
			Exception = exception;
			DisableInsights = disableInsights;
		}

		public Exception Exception { get; set; }

		public bool DisableInsights { get; set; }
	}
}
