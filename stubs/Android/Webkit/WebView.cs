// Stand-in for Mono.Android: Android.Webkit (WebView keeps the HTML it is given or fetches, lists its links, asks its WebViewClient before following one; no script engine runs, so javascript: URLs are reported by the device).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Webkit
{
	public partial class WebSettings : Java.Lang.Object
	{
		internal WebSettings()
		{
		}

		public bool JavaScriptEnabled { get; set; }
	}

	public partial class WebViewClient : Java.Lang.Object
	{
		public WebViewClient()
		{
		}

		public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			return false;
		}

		public virtual void OnPageFinished(WebView view, string url)
		{
		}
	}

	public partial class WebView : ViewGroup
	{
		static readonly HttpClient Http = new HttpClient();

		WebViewClient client;
		// Bumped on every load, so a slow fetch does not replace a later page.
		int loadSerial;

		public WebView(Context context) : base(context)
		{
			Settings = new WebSettings();
			Focusable = true;
			FocusableInTouchMode = true;
			Links = new List<(string Url, string Label)>();
		}

		public WebSettings Settings { get; private set; }

		public string Url { get; private set; }

		internal string Html { get; private set; }

		internal string BaseUrl { get; private set; }

		internal List<(string Url, string Label)> Links { get; private set; }

		// The page's text as the screen shows it (the title, else the body's text).
		internal string PageText { get; private set; }

		public void SetWebViewClient(WebViewClient client)
		{
			this.client = client;
		}

		public void LoadData(string data, string mimeType, string encoding)
		{
			// The encoding argument is not used, so the data is kept as given; Android decodes it
			// first when encoding is "base64".
			Show(++loadSerial, "data:" + (mimeType ?? "text/html") + "," + (data ?? ""), data, null);
		}

		public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
		{
			Show(++loadSerial, string.IsNullOrEmpty(baseUrl) ? "about:blank" : baseUrl, data, baseUrl);
		}

		public void LoadUrl(string url)
		{
			if (url == null)
				return;
			if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
			{
				Android.Hosting.Device.Report("javascript: " + url.Substring("javascript:".Length));
				return;
			}
			int serial = ++loadSerial;
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				Url = url;
				Task.Run(async () =>
				{
					string html;
					try
					{
						html = await Http.GetStringAsync(url);
					}
					catch (Exception e)
					{
						// A failed fetch becomes the generated error page and the client is told
						// nothing, whereas Android also reports such a failure through
						// WebViewClient.OnReceivedError.
						html = ErrorPage(url, e.Message);
					}
					Looper.MainLooper.Post(() => Show(serial, url, html, url));
				});
				return;
			}
			const string assetPrefix = "file:///android_asset/";
			if (url.StartsWith(assetPrefix, StringComparison.Ordinal))
			{
				string html;
				try
				{
					using (Stream s = Context.Assets.Open(Uri.UnescapeDataString(url.Substring(assetPrefix.Length))))
					using (StreamReader r = new StreamReader(s, Encoding.UTF8))
						html = r.ReadToEnd();
				}
				catch (Exception)
				{
					html = ErrorPage(url, "net::ERR_FILE_NOT_FOUND");
				}
				Show(serial, url, html, url);
				return;
			}
			Show(serial, url, ErrorPage(url, "net::ERR_UNKNOWN_URL_SCHEME"), url);
		}

		static string ErrorPage(string url, string error)
		{
			return "<html><head><title>Webpage not available</title></head><body>The webpage at " + WebUtility.HtmlEncode(url) + " could not be loaded because: " + WebUtility.HtmlEncode(error) + "</body></html>";
		}

		void Show(int serial, string url, string html, string baseUrl)
		{
			if (serial != loadSerial)
				return;
			Url = url;
			Html = html ?? "";
			BaseUrl = baseUrl;
			Links = ParseLinks(Html, baseUrl);
			PageText = ParseText(Html);
			// The page finishes loading after the caller returns, as on Android.
			Looper.MainLooper.Post(() =>
			{
				if (serial == loadSerial && client != null)
					client.OnPageFinished(this, url);
			});
		}

		// Following a link: the client may take it (ShouldOverrideUrlLoading returns true), else the view loads it.
		internal void FollowLink(string url)
		{
			string target = Resolve(url, BaseUrl);
			if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
			{
				LoadUrl(url);
				return;
			}
			if (client != null && client.ShouldOverrideUrlLoading(this, target))
				return;
			LoadUrl(target);
		}

		static readonly Regex AnchorPattern = new Regex("<a\\s[^>]*?href\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]+))[^>]*>(.*?)</a\\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		static readonly Regex TagPattern = new Regex("<[^>]*>", RegexOptions.Singleline);
		static readonly Regex SpacePattern = new Regex("\\s+");
		static readonly Regex SchemePattern = new Regex("^[a-zA-Z][a-zA-Z0-9+.-]*:");
		static readonly Regex HiddenPattern = new Regex("<(script|style|head)[^>]*>.*?</\\1\\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
		static readonly Regex TitlePattern = new Regex("<title[^>]*>(.*?)</title\\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		static List<(string Url, string Label)> ParseLinks(string html, string baseUrl)
		{
			List<(string Url, string Label)> links = new List<(string Url, string Label)>();
			foreach (Match m in AnchorPattern.Matches(html))
			{
				string href = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
				href = WebUtility.HtmlDecode(href).Trim();
				if (href == "" || href.StartsWith("#"))
					continue;
				links.Add((Resolve(href, baseUrl), Plain(m.Groups[4].Value)));
			}
			return links;
		}

		static string ParseText(string html)
		{
			string text = Plain(HiddenPattern.Replace(html, " "));
			if (text == "")
			{
				Match t = TitlePattern.Match(html);
				if (t.Success)
					text = Plain(t.Groups[1].Value);
			}
			return text;
		}

		static string Plain(string html)
		{
			return SpacePattern.Replace(WebUtility.HtmlDecode(TagPattern.Replace(html, " ")), " ").Trim();
		}

		static string Resolve(string href, string baseUrl)
		{
			if (SchemePattern.IsMatch(href) || string.IsNullOrEmpty(baseUrl))
				return href;
			Uri b;
			Uri r;
			if (Uri.TryCreate(baseUrl, UriKind.Absolute, out b) && Uri.TryCreate(b, href, out r))
				return r.AbsoluteUri;
			return href;
		}

		// A web view takes the gestures over it (it scrolls).
		public override bool OnTouchEvent(MotionEvent e)
		{
			return true;
		}
	}
}
