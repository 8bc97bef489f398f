/*
 * Holds the crash blob type identifier string used for PLCrashReporter output.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Xamarin.InsightsCore.Json
{
    internal static class CrashBlobTypes
    {
        public const string PLCrashReporter = "plcrashreporter";
    }
}
