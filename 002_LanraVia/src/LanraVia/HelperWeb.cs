/*
 * Fetches content over HTTP and wraps the outcome in a DownloadResult that holds either the
 * payload in the requested form or an error message. Each call builds and disposes its own
 * HttpClient with a fixed User-Agent. An optional connectivity check, registered through
 * InitNetStuff, runs before each request and is skipped while unset. DownloadAsyncResult returns
 * the result directly, while DownloadAsync and DownloadAsyncJsonPost pass it to a callback and
 * return whether the request finished without an exception.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Threading.Tasks;
using LanraVia.Localization;
using System.Net.Http;
using System.IO;
using System.Text;
using System.Net.Http.Headers;

namespace LanraVia
{
	public class HelperWeb
	{
		public delegate bool NetworkOk();
		public delegate bool ReportProgress (string mess);
		private static NetworkOk _networkOk;

		public enum eWhat
		{
			text = 0,
			xml,
			image,
			json,
			/// <summary>
			/// bytes has the same value as image, so it takes every image path, including the
			/// IsImage check in IsOk.
			/// </summary>
			bytes = image
		}

		public class DownloadResult
		{
			private eWhat expected;

			public string ErrorMessage { get; set; }
			public string ResultAsString { get; set; }
			public byte[] ResultAsBytes { get; set; }
			public XElement ResultAsXml { get; set; }

			public DownloadResult(eWhat expected)
			{
				this.expected = expected;
			}

			public bool IsOk 
			{
				get{
					if (String.IsNullOrEmpty (ErrorMessage)) {
						if (expected == eWhat.text || expected == eWhat.json) {
							if (!string.IsNullOrEmpty (ResultAsString))
								return true;
						}
						if (expected == eWhat.xml && ResultAsXml != null)
							return true;
						if (expected == eWhat.image && ResultAsBytes != null) {
							if (HelperX.IsImage (ResultAsBytes))
								return true;
							// A body that is not an image is decoded as UTF-8 into ErrorMessage,
							// so reading IsOk can change the object, and later reads return false.
							ErrorMessage = Encoding.UTF8.GetString (ResultAsBytes, 0, ResultAsBytes.Length);
							return false;
						}
						// Reached with no error when the payload expected for the mode is missing
						// or empty.
						return true;
					} else
						return false;
				}
			}
		}


		public static void InitNetStuff(NetworkOk networkOk)
		{
			_networkOk = networkOk;
		}

		public static async Task<DownloadResult> DownloadAsyncResult(string url, eWhat what = eWhat.text)
		{
			var dr = new DownloadResult (what);
			try {
				// Fails fast with the localized no-internet text before any client is created.
				if (_networkOk != null && !_networkOk.Invoke()) {
					dr.ErrorMessage = AppResources.TextNoInternet;
					return dr;
				}

				using (var client = new HttpClient ()) {
					client.DefaultRequestHeaders.UserAgent.Clear ();
					client.DefaultRequestHeaders.UserAgent.Add (new ProductInfoHeaderValue ("FENLENOR", "1.0.0"));
					Stream stream = await client.GetStreamAsync (url);
					if (stream != null) {
						// Only text, image and xml bodies are read here; a json request leaves
						// every payload property null.
						if (what == eWhat.text) {
							using (var reader = new System.IO.StreamReader (stream, Encoding.UTF8)) {
								dr.ResultAsString = reader.ReadToEnd ();
							}
						} else if (what == eWhat.image) {
							using (var ms = new MemoryStream ()) {
								stream.CopyTo (ms);
								dr.ResultAsBytes = ms.ToArray ();
							}
						} else if (what == eWhat.xml) {
							dr.ResultAsXml = XElement.Load (stream);
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Any failure, including a network error or malformed XML, ends up in
				// ErrorMessage; the method itself does not throw.
				dr.ErrorMessage = ex.Message;
			}
			return dr;
		}

		public static async Task<bool> DownloadAsync(string url, eWhat what, Action<DownloadResult> resultAction)
		{
			// Without a callback no request is made.
			if (resultAction == null)
				return false;

			DownloadResult dr = new DownloadResult (what);

			if (_networkOk != null && !_networkOk.Invoke ()) {
				dr.ErrorMessage = AppResources.TextNoInternet;
				resultAction.Invoke (dr);
				return false;
			}

			try
			{
				using (var client = new HttpClient ()) {
					client.DefaultRequestHeaders.UserAgent.Clear ();
					client.DefaultRequestHeaders.UserAgent.Add (new ProductInfoHeaderValue ("FENLENOR", "1.0.0"));
					Stream stream = await client.GetStreamAsync (url);
					if (stream != null) {
						if (what == eWhat.text) {
							using (var reader = new System.IO.StreamReader(stream, Encoding.UTF8)) {
								dr.ResultAsString = reader.ReadToEnd ();
							}
						} else if (what == eWhat.image) {
							using (var ms = new MemoryStream()) {
								stream.CopyTo (ms);
								dr.ResultAsBytes = ms.ToArray ();
							}
						} else if (what == eWhat.xml) {
							dr.ResultAsXml = XElement.Load (stream);
						}
					}
				}
				// True means no exception was thrown, not that IsOk holds.
				resultAction.Invoke(dr);
				return true;
			}
			catch (Exception ex) {
				dr.ErrorMessage = ex.Message;
				resultAction.Invoke (dr);
				return false;
			}
		}

		public static async Task<bool> DownloadAsyncJsonPost(string url, Action<DownloadResult> resultAction, string json_post)
		{
			if (resultAction == null)
				return false;

			DownloadResult dr = new DownloadResult (eWhat.json);

			if (_networkOk != null && !_networkOk.Invoke ()) {
				dr.ErrorMessage = AppResources.TextNoInternet;
				resultAction.Invoke (dr);
				return false;
			}

			try
			{
				using (var client = new HttpClient ()) {
					client.DefaultRequestHeaders.UserAgent.Clear ();
					client.DefaultRequestHeaders.UserAgent.Add (new ProductInfoHeaderValue ("FENLENOR", "1.0.0"));
					// The body is sent as UTF-8 with media type text/json. PostAsync does not
					// throw on error status codes, so an error response body is still read into
					// ResultAsString.
					var postContent = new StringContent (json_post, Encoding.UTF8, "text/json");
					HttpResponseMessage hrm = await client.PostAsync (url, postContent);
					if (hrm != null) {
						Stream stream = await hrm.Content.ReadAsStreamAsync ();
						if (stream != null) {
							using (var reader = new System.IO.StreamReader (stream, Encoding.UTF8)) {
								 dr.ResultAsString = reader.ReadToEnd ();
							 }
						}
					}
				}
				resultAction.Invoke(dr);
				return true;
			}
			catch (Exception ex) {
				// Because the callback runs inside the try, an exception thrown by it lands here,
				// and the callback is invoked a second time with the error.
				dr.ErrorMessage = ex.Message;
				resultAction.Invoke (dr);
				return false;
			}
		}
		
	}
}
