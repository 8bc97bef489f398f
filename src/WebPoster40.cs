/*
 * Sends JSON over HTTP. Blobs go uncompressed to host/Api.CrashBlob with an apikey header, strings
 * go to any endpoint and are gzipped by default, and TestPing GETs host/Api.Ping and reads a JSON
 * object of strings. Both posts share Post, which sets the method and headers, writes the body,
 * then waits for and disposes the response.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Xamarin.InsightsCore.Json;
using Xamarin.InsightsCore.Resources;
using Xamarin.InsightsCore.States;

namespace Xamarin.InsightsCore
{
	/// <summary>
	/// Posts reports to the reporting service through HttpWebRequest. A failed request throws to
	/// the caller.
	/// </summary>
	internal class WebPoster40 : IWebPoster
	{
		public void WebPostBlob(string host, string apikey, ApiBlob blob)
		{
			var request = (HttpWebRequest) WebRequest.Create(host + "/" + Api.CrashBlob);
			request.Headers["apikey"] = apikey;
			// Json.NET writes the Data byte array as a base64 string.
			Post(request, JsonConvert.SerializeObject(blob), false);
		}

		public void WebPostString(string endpoint, string json, WebPosterCompression compressionType = WebPosterCompression.GZip)
		{
			Post((HttpWebRequest) WebRequest.Create(endpoint), json, compressionType == WebPosterCompression.GZip);
		}

		public IDictionary<string, string> TestPing(string host)
		{
			var request = (HttpWebRequest) WebRequest.Create(host + "/" + Api.Ping);
			using (var response = request.GetResponse())
			using (var reader = new StreamReader(response.GetResponseStream()))
				return JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd());
		}

		private static void Post(HttpWebRequest request, string json, bool gzip)
		{
			request.Method = "POST";
			request.ContentType = "application/json";
			if (gzip)
				request.Headers["Content-Encoding"] = "gzip";

			var body = Encoding.UTF8.GetBytes(json);
			// Headers are set before GetRequestStream, since HttpWebRequest refuses header changes
			// once the body has been opened.
			using (var requestStream = request.GetRequestStream())
			using (var stream = gzip ? CompressionHandler.GetCompressedStream(requestStream, CompressionMode.Compress) : requestStream)
				stream.Write(body, 0, body.Length);

			// GetResponse sends the request and throws WebException on an error status; the
			// response body is never read, only disposed.
			request.GetResponse().Dispose();
		}
	}
}
