/*
 * Exercises the services' file storage, gzip streams, stopwatch, hash and epoch clock. A shorter
 * rewrite must leave only the new text, and a missing file reads as empty and deletes without
 * error, even when its folder is missing. Compressed output must carry the gzip magic bytes and
 * round-trip.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.InsightsCore.States;
using Xunit;

public class StorageTests
{
    static string Read(Stream stream)
    {
        using (var reader = new StreamReader(stream))
            return reader.ReadToEnd();
    }

    /// <summary>
    /// Disposing the writer flushes the text and closes the given stream, which commits the text
    /// before the next read.
    /// </summary>
    static void Write(Stream stream, string text)
    {
        using (var writer = new StreamWriter(stream))
            writer.Write(text);
    }

    [Fact]
    public void ShorterRewriteReadsBackAloneAndDeleteRemovesTheFile()
    {
        var services = Host.NewServices();

        Write(services.GetFileWriteStream("report.json").Result, "abcdef");
        // Two bytes go over six, so the blocking write stream must truncate, or the read would
        // give "xycdef".
        Write(services.GetFileWriteStreamBlocking("report.json"), "xy");

        Assert.Equal("xy", Read(services.GetFileReadStream("report.json").Result));
        Assert.Contains("report.json", services.GetDirectoryListing().Select(Path.GetFileName));
        services.DeleteFile("report.json");
        Assert.DoesNotContain("report.json", services.GetDirectoryListing().Select(Path.GetFileName));
    }

    [Fact]
    public void MissingFilesReadEmptyAndDeleteQuietly()
    {
        var services = Host.NewServices();

        Assert.Equal("", Read(services.GetFileReadStream("missing.json").Result));
        services.DeleteFile("missing.json");
        services.DeleteFile("no-such-folder/missing.json");
    }

    [Fact]
    public void GzipRoundTrip()
    {
        var services = Host.NewServices();
        var compressed = new MemoryStream();

        Assert.True(services.IsCompressedStreamSupported());
        Write(services.GetCompressedStream(compressed, CompressionMode.Compress), "a report");

        // 0x1f and 0x8b are the first two bytes of a gzip header, so this shows the stream writes
        // gzip and not raw deflate.
        Assert.Equal(new byte[] { 0x1f, 0x8b }, compressed.ToArray().Take(2));
        Assert.Equal("a report", Read(services.GetCompressedStream(new MemoryStream(compressed.ToArray()), CompressionMode.Decompress)));
    }

    [Fact]
    public void HashStopwatchAndEpochTime()
    {
        var services = Host.NewServices();
        var stopwatch = services.GetStopwatch();

        stopwatch.Start();
        Thread.Sleep(30);

        // The 30 ms sleep is a lower bound, so only at-least is asserted.
        Assert.True(stopwatch.ElapsedMilliseconds >= 30);
        Assert.Equal("AD-D8-B8-15-4D-F7-A7-34-D2-94-7A-98-1F-4E-61-C5-36-67-10-D6-10-04-0E-5B-54-89-4D-10-06-E8-92-83-CB-A0-82-28-7E-D5-DD-4C-25-CD-AA-5A-F5-6D-24-AB-9F-BE-DC-56-89-71-30-B0-B5-F3-E5-0C-7F-9E-E6-DF", services.GenerateHash("abc"));
        Assert.InRange(services.GetMilliSecondsSinceEpoch() - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), -1000, 1000);
    }
}
