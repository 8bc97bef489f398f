/*
 * Checks the crash-report path. When Ready runs, a report file left at the reporter's path is
 * expected to reach NewCrashBlob as raw bytes of type plcrashreporter, and the file is removed.
 * Reading with nothing pending is expected to give null and raise InternalException rather than
 * throw.
 */
using System.IO;
using System.Text;
using Xamarin.InsightsCore;
using Xunit;
using Reporter = PLCrashReporter.PLCrashReporter;

public class CrashReportTests
{
    [Fact]
    public void PendingReportReachesNewCrashBlobAtReadyAndIsPurged()
    {
        var services = Host.NewServices();
        // A fresh app folder need not hold the reporter's folder yet, so the folder is created
        // before the report file is written.
        Directory.CreateDirectory(Path.GetDirectoryName(Reporter.ReportPath));
        File.WriteAllText(Reporter.ReportPath, "System.Exception: crashed before");
        PortableCrashBlobEventArgs received = null;
        services.NewCrashBlob += (s, e) => received = e;

        services.Ready();

        Assert.Equal("System.Exception: crashed before", Encoding.UTF8.GetString(received.Data));
        Assert.Equal("plcrashreporter", received.Type);
        Assert.False(File.Exists(Reporter.ReportPath));
    }

    [Fact]
    public void ReadingWithNothingPendingReportsAnInternalException()
    {
        var services = Host.NewServices();
        PortableUnhandledExceptionEventArgs received = null;
        services.InternalException += (s, e) => received = e;

        Assert.Null(new PLCrashReporterHandler().PendingCrashReports);
        Assert.IsType<PLCrashReporterReadDataException>(received.Exception);
    }
}
