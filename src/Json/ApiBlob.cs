namespace Xamarin.InsightsCore.Json
{
	/// <summary>
	/// Report data with its format tag, one of CrashBlobTypes.
	/// </summary>
	internal class ApiBlob
	{
		public string Type { get; set; }

		public byte[] Data { get; set; }
	}
}
