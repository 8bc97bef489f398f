using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Xunit;

public class LogsAndExceptionProcessingTests
{
    static LogsAndExceptionProcessingTests()
    {
        SystemLog.Use(Path.Combine(Host.AppFolder, "system.log"));
        var pid = Process.GetCurrentProcess().Id;
        SystemLog.Write(pid, "Tests", "first of this process");
        SystemLog.Write(pid + 1, "Other", "another process");
        SystemLog.Write(pid, "Tests", "second of this process");
    }

    /// <summary>
    /// NoInlining keeps ThrowWithData as its own frame, so its name can appear in the stack trace
    /// that the test asserts on.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void ThrowWithData()
    {
        var exception = new InvalidOperationException("processed");
        exception.Data["order"] = 42;
        throw exception;
    }

    [Fact]
    public void SystemLogsHoldThisProcessAlone()
    {
        var lines = Host.NewServices().SystemLogs().Split('\n', StringSplitOptions.RemoveEmptyEntries);

        Assert.Equal(2, lines.Length);
        Assert.EndsWith("Tests: first of this process", lines[0]);
        Assert.EndsWith("Tests: second of this process", lines[1]);
    }

    [Fact]
    public void ProcessorGivesStackTraceDataAndLogs()
    {
        var processor = Host.NewServices().GetExceptionProcessor();
        var exception = Record.Exception(ThrowWithData);

        Assert.Contains("ThrowWithData", processor.GetStackTrace(exception));
        Assert.Equal(42, processor.GatherExtraDataForException(exception)["order"]);
        Assert.Contains("second of this process", processor.GatherLogs().Single().Text);
    }
}
