/*
 * Wraps streams in gzip and tells whether gzip works here. PerformCompressionCheck round-trips a
 * fixed sample through GetCompressedStream and compares the bytes. GetCompressedStream maps the
 * library's CompressionMode onto System.IO.Compression's, treating every value other than Compress
 * as Decompress.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using CompressionMode = Xamarin.InsightsCore.States.CompressionMode;

namespace Xamarin.InsightsCore
{
	internal static class CompressionHandler
	{
		/// <summary>
		/// Gzip counts as working when a small sample compresses and reads back unchanged.
		/// </summary>
		public static bool PerformCompressionCheck()
		{
			try
			{
				var sample = Encoding.UTF8.GetBytes("compression check");
				var compressed = new MemoryStream();
				// Disposing the compressing stream writes the gzip trailer, which must happen
				// before compressed is read.
				using (var stream = GetCompressedStream(compressed, CompressionMode.Compress))
					stream.Write(sample, 0, sample.Length);

				var decompressed = new MemoryStream();
				using (var stream = GetCompressedStream(new MemoryStream(compressed.ToArray()), CompressionMode.Decompress))
					stream.CopyTo(decompressed);
				return decompressed.ToArray().SequenceEqual(sample);
			}
			catch (Exception)
			{
				// Any failure, including missing gzip support, reports false instead of throwing.
				return false;
			}
		}

		public static Stream GetCompressedStream(Stream stream, CompressionMode compressionMode)
		{
			return new GZipStream(stream, compressionMode == CompressionMode.Compress
				? System.IO.Compression.CompressionMode.Compress
				: System.IO.Compression.CompressionMode.Decompress);
		}
	}
}
