/*
 * Enums for compression direction and for a coarse, cost-oriented classification of network
 * availability.
 */
namespace Xamarin.InsightsCore.States
{
    internal enum CompressionMode
    {
        Compress,
        Decompress
    }

    internal enum FuzzyNetworkState
    {
        Unlimited,
        Limited,
        Expensive,
        None
    }
}
