using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using ReportService;
using Xamarin.InsightsCore;
using Xamarin.InsightsCore.Json;
using Xunit;

public class PostingTests
{
    [Fact]
    public void ReportsArriveAndPingAnswers()
    {
        var poster = Host.NewServices().CreateWebPoster();
        using (var server = new ReportServer())
        {
            // The blob is posted to the bare server address, and the test expects it to arrive at
            // crashblob, so the poster adds that path itself.
            poster.WebPostBlob(server.Address, "key-1", new ApiBlob { Type = CrashBlobTypes.PLCrashReporter, Data = Encoding.UTF8.GetBytes("report") });
            poster.WebPostString(server.Address + "/track", "{\"a\":1}");
            poster.WebPostString(server.Address + "/session", "{\"b\":2}", WebPosterCompression.None);
            var ping = poster.TestPing(server.Address);

            var received = server.Received;
            Assert.Equal("crashblob", received[0].Path);
            Assert.Equal("key-1", received[0].ApiKey);
            var blob = JObject.Parse(received[0].Body);
            Assert.Equal("plcrashreporter", (string) blob["Type"]);
            // Json.NET turns the base64 string in Data back into bytes on the byte[] cast.
            Assert.Equal("report", Encoding.UTF8.GetString((byte[]) blob["Data"]));
            Assert.True(received[1].Gzipped);
            Assert.Equal("{\"a\":1}", received[1].Body);
            Assert.False(received[2].Gzipped);
            Assert.Equal("{\"b\":2}", received[2].Body);
            Assert.Equal("3", ping["received"]);
        }
    }

    [Fact]
    public void RefusedRequestThrows()
    {
        var poster = Host.NewServices().CreateWebPoster();
        using (var server = new ReportServer())
            Assert.Throws<WebException>(() => poster.WebPostString(server.Address + "/nowhere", "{}"));
    }
}
