/*
 * Reads the stack trace and extra data straight from the exception, and gathers one log of this
 * process's system messages by waiting on ASLObserver's task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Xamarin.InsightsCore.Json;

namespace Xamarin.InsightsCore
{
	internal class DefaultExceptionProcessor : IExceptionProcessor
	{
		public string GetStackTrace(Exception exception)
		{
			return exception.StackTrace;
		}

		public IDictionary GatherExtraDataForException(Exception exception)
		{
			return exception.Data;
		}

		public IEnumerable<Log> GatherLogs()
		{
			return new[] {new Log {Name = "system", Text = ASLObserver.gatherASLForThisProcess().Result}};
		}
	}
}
