// Stand-in for the app's REST server: an HttpListener bound to http://localhost:PORT/ that answers the
// URLs the app's UrlManager names, from one JSON data file (clients, users, pages, counts, lists of values,
// styles, help pages) and from the request itself.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quanerel.Server
{
	public class RestServer : IDisposable
	{
		private const string ApiKeyHeader = "quanerel-REST-API-Key";
		private const string SessionKeyHeader = "quanerel-Session-Key";

		private class Session
		{
			public string Key;
			public JObject Client;
			public JObject User;
			public DateTime LastUsed;
			public int CountsCalls;
			public Dictionary<string, int> PageLoads = new Dictionary<string, int>();
		}

		private readonly int Port;
		private readonly string DataFile;
		private readonly object Sync = new object();
		private readonly List<string> Log = new List<string>();
		private readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
		private readonly Dictionary<string, byte[]> Images = new Dictionary<string, byte[]>();
		private JObject Data;
		private HttpListener Listener;
		private Thread ListenerThread;

		public TimeSpan SessionTimeout { get; set; } = TimeSpan.FromMinutes(30);
		public string UploadFolder { get; set; } = Path.Combine(Path.GetTempPath(), "quanerel-server-uploads");

		public RestServer(int port = 5252, string dataFile = null)
		{
			Port = port;
			DataFile = dataFile ?? Path.Combine(Path.GetDirectoryName(typeof(RestServer).Assembly.Location), "data.json");
		}

		public IReadOnlyList<string> RequestLog
		{
			get { lock (Sync) return Log.ToArray(); }
		}

		public int ActiveSessions
		{
			get { lock (Sync) { DropExpiredSessions(); return Sessions.Count; } }
		}

		public void EndAllSessions()
		{
			lock (Sync) Sessions.Clear();
		}

		#region Start and stop
		public void Start()
		{
			if (Listener != null)
				return;

			Data = JObject.Parse(File.ReadAllText(DataFile));
			Images.Clear();
			foreach (var image in (JObject)Data["images"] ?? new JObject())
			{
				string[] rgb = ((string)image.Value["color"]).Split(',');
				Images[image.Key] = SolidPng((int)image.Value["width"], (int)image.Value["height"], byte.Parse(rgb[0]), byte.Parse(rgb[1]), byte.Parse(rgb[2]));
			}

			Listener = new HttpListener();
			Listener.Prefixes.Add("http://localhost:" + Port + "/");
			Listener.Start();

			HttpListener listener = Listener;
			ListenerThread = new Thread(() => {
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try { context = listener.GetContext(); }
					catch (Exception) { break; }
					ThreadPool.QueueUserWorkItem(_ => Handle(context));
				}
			}) { IsBackground = true, Name = "RestServer" };
			ListenerThread.Start();
		}

		public void Stop()
		{
			if (Listener == null)
				return;

			try { Listener.Stop(); Listener.Close(); } catch (Exception) {}
			ListenerThread.Join(2000);
			Listener = null;
			ListenerThread = null;
		}

		public void Dispose()
		{
			Stop();
		}
		#endregion

		#region Requests
		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath.TrimStart('/');
			lock (Sync) Log.Add(request.HttpMethod + " " + path);

			try
			{
				Route(context, path);
			}
			catch (Exception ex)
			{
				try { Json(context, 500, new JObject { ["success"] = false, ["message"] = "The server failed: " + ex.Message }); } catch (Exception) {}
			}
		}

		private void Route(HttpListenerContext context, string path)
		{
			HttpListenerRequest request = context.Request;
			JObject client = ClientForKey(request.Headers[ApiKeyHeader]);
			Session session = client == null ? null : SessionForKey(request.Headers[SessionKeyHeader], client);
			if (client != null)
				context.Response.Headers[ApiKeyHeader] = request.Headers[ApiKeyHeader];
			if (session != null)
				context.Response.Headers[SessionKeyHeader] = session.Key;

			// Answers that need no key: registration, the two checks and public help pages.
			if (path == "rest/auth/register")
			{
				Register(context, Form(request)["apiKey"]);
				return;
			}
			if (path == "rest/auth/registered")
			{
				Json(context, 200, Result(client != null, client != null ? "Registered to " + client["name"] + "." : "This device is not registered."));
				return;
			}
			if (path == "rest/auth/authenticated")
			{
				Json(context, 200, Result(session != null, session != null ? "Signed in as " + session.User["username"] + "." : "Not signed in."));
				return;
			}
			JObject help = HelpPage(path);
			if (help != null && (bool?)help["public"] == true)
			{
				Html(context, help);
				return;
			}

			// Answers that need a registered API key.
			if (client == null)
			{
				Json(context, 401, Result(false, "This device is not registered. Enter your access code again."));
				return;
			}
			if (path == "rest/auth/login")
			{
				NameValueCollection form = Form(request);
				Login(context, client, form["username"], form["password"]);
				return;
			}
			if (path == "rest/app/styles")
			{
				Text(context, 200, "text/css", string.Join("\n", ((JArray)client["styles"] ?? new JArray()).Select(line => (string)line)));
				return;
			}
			if (path.StartsWith("rest/files/") && request.HttpMethod == "GET")
			{
				string name = path.Substring("rest/files/".Length);
				if (Images.ContainsKey(name))
					Send(context, 200, "image/png", Images[name]);
				else
					Json(context, 404, Result(false, "There is no file named " + name + "."));
				return;
			}

			// Answers that need a live session; each one counts as a use of it.
			if (session == null)
			{
				Json(context, 401, Result(false, "Your session has ended. Please log in again."));
				return;
			}
			lock (Sync) session.LastUsed = DateTime.UtcNow;

			if (path == "rest/auth/logout")
			{
				lock (Sync) Sessions.Remove(session.Key);
				Json(context, 200, Result(true, "Goodbye, " + session.User["firstName"] + "."));
			}
			else if (path == "rest/auth/keepAlive")
			{
				JObject answer = Result(true, "Session extended.");
				answer["expires"] = (session.LastUsed + SessionTimeout).ToString("o");
				Json(context, 200, answer);
			}
			else if (path == "rest/app/home" || path == "rest/app/settings" || path.StartsWith("rest/app/page/"))
				Page(context, session, path.Substring(path.LastIndexOf('/') + 1));
			else if (help != null)
				Html(context, help);
			else if (path == "rest/nav/counts")
				Counts(context, session);
			else if (path == "rest/nav/items")
			{
				JObject answer = Result(true, "");
				answer["items"] = PageItems((JObject)Data["pages"]["home"], session);
				Json(context, 200, answer);
			}
			else if (path == "rest/lov/common")
				Json(context, 200, new JObject(((JArray)Data["commonLovs"]).Select(key => new JProperty((string)key, Data["lovs"][(string)key]))));
			else if (path.StartsWith("rest/lov/load/"))
			{
				string key = path.Substring("rest/lov/load/".Length);
				if (Data["lovs"][key] != null)
					Json(context, 200, new JObject(new JProperty(key, Data["lovs"][key])));
				else
					Json(context, 404, Result(false, "There is no list of values named " + key + "."));
			}
			else if (path == "rest/files/upload" && (request.HttpMethod == "POST" || request.HttpMethod == "PUT"))
				Upload(context);
			else
				Json(context, 404, Result(false, "Nothing is served at " + path + "."));
		}
		#endregion

		#region Authentication
		/// <summary>
		/// A client's API key is derived from its access code and licence, so it stays valid when the
		/// server restarts (the app keeps it across runs).
		/// </summary>
		private static string ApiKeyFor(JObject client)
		{
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes("quanerel:" + client["accessCode"] + ":" + client["licenseId"]));
			return Convert.ToHexString(hash, 0, 16).ToLowerInvariant();
		}

		private JObject ClientForKey(string apiKey)
		{
			if (string.IsNullOrEmpty(apiKey))
				return null;
			return Data["clients"].Cast<JObject>().FirstOrDefault(client => ApiKeyFor(client) == apiKey);
		}

		private Session SessionForKey(string sessionKey, JObject client)
		{
			if (string.IsNullOrEmpty(sessionKey))
				return null;
			lock (Sync)
			{
				DropExpiredSessions();
				Session session;
				if (Sessions.TryGetValue(sessionKey, out session) && (int)session.Client["licenseId"] == (int)client["licenseId"])
					return session;
				return null;
			}
		}

		private void DropExpiredSessions()
		{
			DateTime now = DateTime.UtcNow;
			foreach (string key in Sessions.Where(pair => now - pair.Value.LastUsed > SessionTimeout).Select(pair => pair.Key).ToList())
				Sessions.Remove(key);
		}

		private void Register(HttpListenerContext context, string accessCode)
		{
			JObject client = Data["clients"].Cast<JObject>().FirstOrDefault(c => string.Equals((string)c["accessCode"], (accessCode ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
			if (client == null)
			{
				Json(context, 200, Result(false, "The access code \"" + accessCode + "\" is not known. Please check it and try again."));
				return;
			}

			context.Response.Headers[ApiKeyHeader] = ApiKeyFor(client);
			JObject answer = Result(true, "This device is now registered to " + client["name"] + ".");
			answer["client"] = new JObject {
				["url"] = "http://" + context.Request.Headers["Host"] + "/",
				["licenseId"] = (int)client["licenseId"],
				["name"] = client["name"]
			};
			Json(context, 200, answer);
		}

		private void Login(HttpListenerContext context, JObject client, string username, string password)
		{
			JObject user = Data["users"].Cast<JObject>().FirstOrDefault(u =>
				string.Equals((string)u["username"], (username ?? "").Trim(), StringComparison.OrdinalIgnoreCase)
				&& (string)u["password"] == password
				&& (int)u["licenseId"] == (int)client["licenseId"]);
			if (user == null)
			{
				JObject refused = Result(false, "The username or password is not correct.");
				refused["state"] = "INVALID";
				Json(context, 200, refused);
				return;
			}

			Session session = new Session {
				Key = Guid.NewGuid().ToString("N"),
				Client = client,
				User = (JObject)user["details"],
				LastUsed = DateTime.UtcNow
			};
			lock (Sync) Sessions[session.Key] = session;

			context.Response.Headers[SessionKeyHeader] = session.Key;
			JObject answer = Result(true, "Welcome, " + session.User["firstName"] + ".");
			answer["state"] = "AUTHENTICATED";
			answer["user"] = session.User.DeepClone();
			answer["dateFormat"] = Data["dateFormat"];
			Json(context, 200, answer);
		}
		#endregion

		#region Pages and counts
		private void Page(HttpListenerContext context, Session session, string name)
		{
			JObject page = (JObject)Data["pages"][name];
			if (page == null)
			{
				Json(context, 404, Result(false, "There is no page named " + name + "."));
				return;
			}

			// A page may fail its first loads in each session, so the app's Retry can be seen working.
			int loads;
			lock (Sync)
			{
				session.PageLoads.TryGetValue(name, out loads);
				session.PageLoads[name] = ++loads;
			}
			if (loads <= ((int?)page["failFirst"] ?? 0))
			{
				Json(context, 503, Result(false, (string)page["failMessage"] ?? "The page is not available right now."));
				return;
			}

			JObject answer = Result(true, "");
			foreach (var property in page)
			{
				if (property.Key != "items" && property.Key != "itemsFrom" && property.Key != "failFirst" && property.Key != "failMessage")
					answer[property.Key] = property.Value.DeepClone();
			}
			answer["items"] = PageItems(page, session);
			Json(context, 200, answer);
		}

		/// <summary>
		/// The page's items, or the records it names, each with its current count when a count rule
		/// exists for its id.
		/// </summary>
		private JArray PageItems(JObject page, Session session)
		{
			JArray items = (JArray)(page["itemsFrom"] != null ? Data["records"][(string)page["itemsFrom"]] : page["items"] ?? new JArray()).DeepClone();
			foreach (JObject item in items)
			{
				JObject rule = item["id"] != null ? (JObject)Data["counts"][(string)item["id"]] : null;
				if (rule != null)
					item["count"] = Count(rule, session);
			}
			return items;
		}

		private int Count(JObject rule, Session session)
		{
			if (rule["counterStart"] != null)
				return (int)rule["counterStart"] + session.CountsCalls;

			JObject where = (JObject)rule["where"] ?? new JObject();
			return ((JArray)Data["records"][(string)rule["records"]]).Count(record => where.Properties().All(p => JToken.DeepEquals(record[p.Name], p.Value)));
		}

		private void Counts(HttpListenerContext context, Session session)
		{
			lock (Sync) session.CountsCalls++;
			JObject answer = Result(true, "");
			foreach (var rule in (JObject)Data["counts"])
				answer[rule.Key] = Count((JObject)rule.Value, session);
			Json(context, 200, answer);
		}
		#endregion

		#region Help pages
		private JObject HelpPage(string path)
		{
			if (path == "rest/app/help")
				return (JObject)Data["help"]["main"];
			if (path.StartsWith("rest/app/help/"))
				return (JObject)Data["help"][path.Substring("rest/app/help/".Length)];
			return null;
		}

		/// <summary>
		/// Builds the page from its title, body and links. Dialog links carry their arguments as
		/// URL-encoded JSON (or plain text for a simple alert), as HTMLScreen reads them; a select
		/// naming a list of values gets that list as its options.
		/// </summary>
		private void Html(HttpListenerContext context, JObject page)
		{
			string[] dialogs = { "alert", "confirm", "prompt", "select", "action", "datepicker" };
			List<string> callbacks = new List<string>();
			StringBuilder html = new StringBuilder();
			html.Append("<!DOCTYPE html>\n<html>\n<head><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode((string)page["title"])).Append("</title></head>\n<body>\n");
			html.Append("<h1>").Append(WebUtility.HtmlEncode((string)page["title"])).Append("</h1>\n").Append((string)page["body"]).Append("\n<ul>\n");
			foreach (JObject link in (JArray)page["links"] ?? new JArray())
			{
				string href = (string)link["href"];
				string dialog = dialogs.FirstOrDefault(d => link[d] != null);
				if (dialog != null && link[dialog].Type == JTokenType.String)
					href = dialog + ":" + Uri.EscapeDataString((string)link[dialog]);
				else if (dialog != null)
				{
					JObject arguments = (JObject)link[dialog].DeepClone();
					if (arguments["lov"] != null)
					{
						arguments[dialog == "action" ? "actions" : "options"] = Data["lovs"][(string)arguments["lov"]].DeepClone();
						arguments.Remove("lov");
					}
					if (arguments["callback"] != null && !callbacks.Contains((string)arguments["callback"]))
						callbacks.Add((string)arguments["callback"]);
					href = dialog + ":" + Uri.EscapeDataString(arguments.ToString(Formatting.None));
				}
				html.Append("<li><a href=\"").Append(WebUtility.HtmlEncode(href)).Append("\">").Append(WebUtility.HtmlEncode((string)link["text"])).Append("</a></li>\n");
			}
			html.Append("</ul>\n<p id=\"result\"></p>\n");
			if (callbacks.Count > 0)
			{
				html.Append("<script>\nfunction showResult(name, args) { document.getElementById('result').textContent = name + ': ' + Array.prototype.slice.call(args).join(', '); }\n");
				foreach (string callback in callbacks)
					html.Append("function ").Append(callback).Append("() { showResult('").Append(callback).Append("', arguments); }\n");
				html.Append("</script>\n");
			}
			html.Append("</body>\n</html>\n");
			Text(context, 200, "text/html", html.ToString());
		}
		#endregion

		#region Uploads
		/// <summary>
		/// Stores the file parts of a multipart/form-data body in UploadFolder and answers with the
		/// first file's name and size.
		/// </summary>
		private void Upload(HttpListenerContext context)
		{
			string contentType = context.Request.ContentType ?? "";
			string boundary = contentType.Split(';').Select(p => p.Trim()).Where(p => p.StartsWith("boundary=")).Select(p => p.Substring(9).Trim('"')).FirstOrDefault();
			if (!contentType.StartsWith("multipart/form-data") || boundary == null)
			{
				Json(context, 400, Result(false, "Uploads must be sent as multipart/form-data."));
				return;
			}

			byte[] body;
			using (MemoryStream buffer = new MemoryStream())
			{
				context.Request.InputStream.CopyTo(buffer);
				body = buffer.ToArray();
			}

			Directory.CreateDirectory(UploadFolder);
			JObject answer = null;
			byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
			int start = IndexOf(body, delimiter, 0);
			while (start >= 0)
			{
				int headersStart = start + delimiter.Length + 2;
				int next = IndexOf(body, delimiter, headersStart);
				int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headersStart);
				if (next < 0 || headersEnd < 0 || headersEnd > next)
					break;

				string headers = Encoding.UTF8.GetString(body, headersStart, headersEnd - headersStart);
				string fileName = headers.Split(';', '\r', '\n').Select(p => p.Trim()).Where(p => p.StartsWith("filename=")).Select(p => p.Substring(9).Trim('"')).FirstOrDefault();
				if (!string.IsNullOrEmpty(fileName))
				{
					int dataStart = headersEnd + 4;
					int length = next - 2 - dataStart;
					string name = Path.GetFileName(fileName);
					using (FileStream file = File.Create(Path.Combine(UploadFolder, name)))
						file.Write(body, dataStart, length);
					if (answer == null)
					{
						answer = Result(true, "Received " + name + ".");
						answer["name"] = name;
						answer["size"] = length;
					}
				}
				start = next;
			}

			Json(context, answer != null ? 200 : 400, answer ?? Result(false, "The upload held no file."));
		}

		private static int IndexOf(byte[] data, byte[] pattern, int from)
		{
			for (int i = Math.Max(from, 0); i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
					j++;
				if (j == pattern.Length)
					return i;
			}
			return -1;
		}
		#endregion

		#region Helpers
		private static NameValueCollection Form(HttpListenerRequest request)
		{
			NameValueCollection form = HttpUtility.ParseQueryString(request.Url.Query);
			if (request.HasEntityBody && (request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded"))
			{
				using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
					form.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
			}
			return form;
		}

		private static JObject Result(bool success, string message)
		{
			return new JObject { ["success"] = success, ["message"] = message };
		}

		private static void Json(HttpListenerContext context, int status, JObject json)
		{
			Text(context, status, "application/json", json.ToString(Formatting.None));
		}

		private static void Text(HttpListenerContext context, int status, string contentType, string text)
		{
			Send(context, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
		}

		private static void Send(HttpListenerContext context, int status, string contentType, byte[] body)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		/// <summary>
		/// A PNG of one colour: 8-bit RGB rows, each with filter byte 0, zlib-compressed.
		/// </summary>
		private static byte[] SolidPng(int width, int height, byte red, byte green, byte blue)
		{
			byte[] pixels = new byte[height * (width * 3 + 1)];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int i = y * (width * 3 + 1) + 1 + x * 3;
					pixels[i] = red;
					pixels[i + 1] = green;
					pixels[i + 2] = blue;
				}
			}

			MemoryStream compressed = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
				zlib.Write(pixels, 0, pixels.Length);

			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			byte[] header = new byte[13];
			WriteInt(header, 0, width);
			WriteInt(header, 4, height);
			header[8] = 8;		// bit depth
			header[9] = 2;		// colour type RGB
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", compressed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteChunk(Stream stream, string type, byte[] data)
		{
			byte[] chunk = new byte[data.Length + 12];
			WriteInt(chunk, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
			Array.Copy(data, 0, chunk, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < data.Length + 8; i++)
			{
				crc ^= chunk[i];
				for (int bit = 0; bit < 8; bit++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			WriteInt(chunk, data.Length + 8, (int)~crc);
			stream.Write(chunk, 0, chunk.Length);
		}

		private static void WriteInt(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}
		#endregion
	}
}
