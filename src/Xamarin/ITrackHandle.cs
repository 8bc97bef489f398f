/*
 * Public disposable handle that can be started and stopped and carries string key-value data.
 */
using System;
using System.Collections.Generic;

namespace Xamarin
{
    public interface ITrackHandle : IDisposable
    {
        void Start();

        void Stop();

        IDictionary<string, string> Data { get; }
    }
}
