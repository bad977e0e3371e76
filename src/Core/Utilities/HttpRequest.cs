using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

using quanerel.Core.DataSources;

namespace quanerel.Core.Utilities
{
	/// <summary>
	/// Sends the app's requests with its API and session keys, and answers them from the data
	/// cache as the caching mode asks: None never caches; Normal and Persist answer from a stored
	/// copy, else fetch and store it (Persist rows survive a normal clear); the Refresh variants
	/// always fetch and store.
	/// </summary>
	public static class HttpRequest
	{
		/// <summary>
		/// Milliseconds a request may take.
		/// </summary>
		public static int RequestTimeout = 30000;

		public static string GetString(string url)
		{
			return GetString(url, CoreGlobals.DefaultCacheMode);
		}

		public static string GetString(string url, CachingMode cacheMode)
		{
			byte[] data = Get(url, cacheMode);
			return data == null ? null : Encoding.UTF8.GetString(data);
		}

		public static byte[] GetByte(string url)
		{
			return Get(url, CoreGlobals.DefaultCacheMode);
		}

		public static HttpWebRequest Send(string url, Action<HttpWebResponse, string> callback)
		{
			return Send("GET", url, null, callback, CoreGlobals.DefaultCacheMode, CoreGlobals.DefaultKeepAlive);
		}

		public static HttpWebRequest Send(string url, Action<HttpWebResponse, string> callback, CachingMode cacheMode)
		{
			return Send("GET", url, null, callback, cacheMode, CoreGlobals.DefaultKeepAlive);
		}

		public static HttpWebRequest Send(string method, string url, Action<HttpWebResponse, string> callback, CachingMode cacheMode)
		{
			return Send(method, url, null, callback, cacheMode, CoreGlobals.DefaultKeepAlive);
		}

		public static HttpWebRequest Send(string method, string url, Dictionary<string, string> parameters, Action<HttpWebResponse, string> callback, CachingMode cacheMode)
		{
			return Send(method, url, parameters, callback, cacheMode, CoreGlobals.DefaultKeepAlive);
		}

		public static HttpWebRequest Send(string method, string url, Dictionary<string, string> parameters, Action<HttpWebResponse, string> callback, CachingMode cacheMode, bool keepAlive)
		{
			return Send(method, url, parameters, (HttpWebResponse response, byte[] data) => callback(response, data == null ? null : Encoding.UTF8.GetString(data)), cacheMode, keepAlive);
		}

		/// <summary>
		/// Returns the request at once; the callback runs on a worker thread with the response
		/// (null when a cached copy answers or no answer came) and the body, also for error
		/// statuses.
		/// </summary>
		public static HttpWebRequest Send(string method, string url, Dictionary<string, string> parameters, Action<HttpWebResponse, byte[]> callback, CachingMode cacheMode, bool keepAlive)
		{
			string form = Form(parameters);
			if (method == "GET" && form != "")
				url += (url.Contains("?") ? "&" : "?") + form;

			HttpWebRequest request = Create(method, url, keepAlive);
			byte[] body = method == "GET" ? null : Encoding.UTF8.GetBytes(form);
			string cacheKey = method + " " + url + (method == "GET" ? "" : " " + form);

			Task.Run(() => {
				DataCache cached = Cached(cacheKey, cacheMode);
				if (cached != null)
				{
					// A cached answer never reaches the server, so the session is kept alive apart.
					if (keepAlive)
						MobileApp.AuthenticationManager.KeepAlive();
					callback(null, cached.Data);
					return;
				}

				Answer(request, "application/x-www-form-urlencoded", body, (response, data) => {
					Store(cacheKey, cacheMode, response, data);
					callback(response, data);
				});
			});

			return request;
		}

		public static HttpWebRequest Upload(string method, string url, byte[] source, string sourceName, string filename, Dictionary<string, string> parameters, Action<HttpWebResponse, string> callback)
		{
			return Upload(method, url, source, sourceName, filename, parameters, (HttpWebResponse response, byte[] data) => callback(response, data == null ? null : Encoding.UTF8.GetString(data)));
		}

		/// <summary>
		/// Sends the file as multipart form data under sourceName (or "file"), with the parameters
		/// as fields of their own.
		/// </summary>
		public static HttpWebRequest Upload(string method, string url, byte[] source, string sourceName, string filename, Dictionary<string, string> parameters, Action<HttpWebResponse, byte[]> callback)
		{
			string boundary = "----quanerel" + Guid.NewGuid().ToString("N");
			MemoryStream body = new MemoryStream();

			if (parameters != null)
			{
				foreach (var parameter in parameters)
					Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + parameter.Key + "\"\r\n\r\n" + parameter.Value + "\r\n");
			}
			Write(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + (sourceName ?? "file") + "\"; filename=\"" + filename + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
			body.Write(source, 0, source.Length);
			Write(body, "\r\n--" + boundary + "--\r\n");

			HttpWebRequest request = Create(method, url, CoreGlobals.DefaultKeepAlive);

			Task.Run(() => Answer(request, "multipart/form-data; boundary=" + boundary, body.ToArray(), callback));

			return request;
		}

		private static byte[] Get(string url, CachingMode cacheMode)
		{
			string cacheKey = "GET " + url;
			DataCache cached = Cached(cacheKey, cacheMode);
			if (cached != null)
				return cached.Data;

			HttpWebResponse response;
			byte[] data = Fetch(Create("GET", url, CoreGlobals.DefaultKeepAlive), null, null, out response);
			Store(cacheKey, cacheMode, response, data);

			return data;
		}

		/// <summary>
		/// Fetches the answer and hands it on; a request that failed to get any gives nulls, an
		/// aborted one nothing.
		/// </summary>
		private static void Answer(HttpWebRequest request, string contentType, byte[] body, Action<HttpWebResponse, byte[]> done)
		{
			HttpWebResponse response;
			byte[] data;
			try
			{
				data = Fetch(request, contentType, body, out response);
			}
			catch (WebException e) when (e.Status == WebExceptionStatus.RequestCanceled)
			{
				return;
			}
			catch (Exception)
			{
				response = null;
				data = null;
			}

			done(response, data);
		}

		private static HttpWebRequest Create(string method, string url, bool keepAlive)
		{
			HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
			request.Method = method;
			request.Timeout = RequestTimeout;
			request.KeepAlive = keepAlive;

			if (MobileApp.ApiKey != null && MobileApp.ApiKey != "")
				request.Headers["quanerel-REST-API-Key"] = MobileApp.ApiKey;
			if (MobileApp.SessionKey != null && MobileApp.SessionKey != "")
				request.Headers["quanerel-Session-Key"] = MobileApp.SessionKey;

			return request;
		}

		/// <summary>
		/// Sends the request and reads the whole answer; an error status still gives its body.
		/// </summary>
		private static byte[] Fetch(HttpWebRequest request, string contentType, byte[] body, out HttpWebResponse response)
		{
			if (body != null)
			{
				request.ContentType = contentType;
				request.ContentLength = body.Length;
				using (Stream stream = request.GetRequestStream())
					stream.Write(body, 0, body.Length);
			}

			try
			{
				response = (HttpWebResponse) request.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				response = (HttpWebResponse) e.Response;
			}

			using (Stream stream = response.GetResponseStream())
			using (MemoryStream memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}

		/// <summary>
		/// Normal and Persist answer from a stored copy; the other modes always fetch.
		/// </summary>
		private static DataCache Cached(string cacheKey, CachingMode cacheMode)
		{
			return (cacheMode == CachingMode.Normal || cacheMode == CachingMode.Persist) ? DataCache.Get(cacheKey) : null;
		}

		private static void Store(string cacheKey, CachingMode cacheMode, HttpWebResponse response, byte[] data)
		{
			if (cacheMode != CachingMode.None && response != null && response.StatusCode == HttpStatusCode.OK)
				DataCache.Set(cacheKey, data, cacheMode == CachingMode.Persist || cacheMode == CachingMode.PersistRefresh);
		}

		private static string Form(Dictionary<string, string> parameters)
		{
			if (parameters == null)
				return "";

			return string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
		}

		private static void Write(Stream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
