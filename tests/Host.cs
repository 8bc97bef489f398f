/*
 * Gives each test a fresh PlatformServices that becomes the current Device.PlatformServices. Once
 * per run it also sets up a unique temp app folder whose Documents folder becomes HOME. Tests run
 * one at a time because they share this global state.
 */
using System;
using System.IO;
using Xamarin.InsightsCore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays the app's sandbox and the library's core for the tests.
static class Host
{
    public static readonly string AppFolder = Path.Combine(Path.GetTempPath(), "tests-app-" + Guid.NewGuid().ToString("N"));

    static Host()
    {
        Directory.CreateDirectory(Path.Combine(AppFolder, "Documents"));
        Environment.SetEnvironmentVariable("HOME", Path.Combine(AppFolder, "Documents"));
    }

    public static PlatformServices NewServices()
    {
        var services = new PlatformServices();
        Device.PlatformServices = services;
        return services;
    }
}
