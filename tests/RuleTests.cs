// Tests of the rules, branches and error paths the jobs rest on, related cases grouped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Newtonsoft.Json.Linq;
using quanerel.Core;
using quanerel.Core.DataSources;
using quanerel.Core.Managers;
using quanerel.Core.Utilities;
using quanerel.norreVan.Screen;
using quanerel.norreVan.Utilities;
using quanerel.norreVan.Widget;
using Xunit;

namespace quanerel.Tests
{
	/// <summary>
	/// Each test sets up the exact case it needs through the app's public members and asserts that
	/// branch's result. Most still open an AppSession, because the managers they use hang off
	/// MobileApp.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void StyleSheetsParseCommentsVariantsShorthandColoursAndGlyphs()
		{
			using (AppSession app = new AppSession())
			{
				StyleManager styles = MobileApp.StyleManager;
				styles.Parse(string.Join("\n",
					"/* a comment over lines",
					"   T1 { Width: 99; } */",
					"T1 { Width: 10; } // Height: 20;",
					"V { Width: 1; Height: 1; Opacity: 0.25; }",
					"V.XHDPI { Width: 2; }",
					"V.Android { Width: 3; Height: 3; }",
					"V.Android.XHDPI { Width: 4; }",
					"W { Alpha: 0.5; Height: none; }",
					"M { MarginTop: 4; Margin: 10; PaddingLeft: 1; Padding: 2; PaddingLeft: 3; }",
					"C { BackgroundColor: 1,2,3; FontColor: Transparent; BorderColor: 1,2; FontSize: 30; }",
					"B { Hidden: true; Orientation: Sideways; TextAlignment: Center, Middle; ImageScale: Fill; }",
					"Glyphicon.Zap { Glyph: e001; }",
					"GLYPHICON.Zap { Glyph: e002; }"));

				Assert.Equal(20, styles.Get("T1", "Width"));
				Assert.Null(styles.Get("T1", "Height"));

				// Plain, scale, platform, platform and scale: later variants and later selectors win; "none" removes.
				Dictionary<string, object> merged = styles.Get("V W");
				// For "V W", V.Android.XHDPI's Width 4 beats the other V variants and doubles to
				// 8. W's Alpha 0.5 beats V's Opacity 0.25, which is stored under Alpha, and W's
				// Height: none removes V's Height.
				Assert.Equal(8, merged["Width"]);
				Assert.Equal(0.5f, merged["Alpha"]);
				Assert.False(merged.ContainsKey("Height"));
				Assert.Equal(0.25f, styles.Get("V")["Alpha"]);
				Assert.Equal(6, styles.Get("V W", "Width"));
				// With Height removed, the default 7 is returned as given, not doubled. A selector
				// with no rules gives null.
				Assert.Equal(7, styles.Get("V W", "Height", 7));
				Assert.Null(styles.Get("Nothing Here"));

				Dictionary<string, object> m = styles.Get("M");
				// Shorthand fills only the sides not set before it: MarginTop 4 doubles to 8,
				// while Margin 10 gives 20 to the other three sides. Padding 2 gives 4 on every
				// side, and the later PaddingLeft 3 sets left to 6.
				Assert.Equal(new object[] { 8, 20, 20, 20 }, new object[] { m["MarginTop"], m["MarginLeft"], m["MarginRight"], m["MarginBottom"] });
				Assert.Equal(new object[] { 4, 6, 4, 4 }, new object[] { m["PaddingTop"], m["PaddingLeft"], m["PaddingRight"], m["PaddingBottom"] });

				Dictionary<string, object> c = styles.Get("C");
				// Colours take three numbers or a name such as Transparent, so BorderColor with
				// two numbers is dropped. FontSize 30 reads 15, halved rather than doubled.
				Assert.Equal(new Color(1, 2, 3), c["BackgroundColor"]);
				Assert.Equal(Color.Transparent, c["FontColor"]);
				Assert.False(c.ContainsKey("BorderColor"));
				Assert.Equal(15f, c["FontSize"]);

				Dictionary<string, object> b = styles.Get("B");
				// Hidden is stored as a bool and an unknown Orientation value is dropped. "Center,
				// Middle" becomes horizontal and vertical centring.
				Assert.Equal(true, b["Hidden"]);
				Assert.False(b.ContainsKey("Orientation"));
				Assert.Equal(GravityFlags.CenterHorizontal | GravityFlags.CenterVertical, b["TextAlignment"]);

				// A glyph keeps its first definition; a property takes the later sheet's value.
				Assert.Equal("\ue001", styles.Glyph("Zap"));
				// Glyph codes are read as hex, and "GLYPHICON.Zap" counts as the same glyph, so
				// its e002 is ignored. The built-in Home keeps its character despite a later e000,
				// and T1's new Width 30 doubles to 60.
				styles.Parse("Glyphicon.Home { Glyph: e000; }\nT1 { Width: 30; }");
				Assert.Equal("\u2302", styles.Glyph("Home"));
				Assert.Equal(60, styles.Get("T1", "Width"));
				Assert.Null(styles.Glyph("Unknown"));

				// Applied to a view: visibility, alpha, padding and the text glyph.
				Android.Widget.TextView view = new Android.Widget.TextView(HomeScreen.Instance);
				styles.Parse("Icon { Glyph: 2713; Padding: 5; Hidden: true; Alpha: 0.5; }");
				// ApplyStyles returns a value for a selector with rules and null for one without.
				// Hidden gives Invisible, not Gone; Padding 5 becomes 10 pixels; and Glyph sets
				// the text to the check mark.
				Assert.NotNull(styles.ApplyStyles(view, "Icon"));
				Assert.Equal("\u2713", view.Text);
				Assert.Equal(ViewStates.Invisible, view.Visibility);
				Assert.Equal(10, view.PaddingLeft);
				Assert.Null(styles.ApplyStyles(view, "Nothing"));

				// A comment closed on its own line ends there.
				styles.Parse("T2 { Height: 1; } /* one line */\nT3 { Height: 2; }");
				// T2's Height 1 reads 2, and T3 is still parsed after the closed one-line comment,
				// its 2 reading 4.
				Assert.Equal(2, styles.Get("T2", "Height"));
				Assert.Equal(4, styles.Get("T3", "Height"));

				// The "//" of an absolute image address is no comment.
				styles.Parse("T4 { Image: http://localhost:5252/rest/files/logo.png; Height: 3; }");
				// The address keeps its full text, and the Height after it still parses, 3 reading
				// 6.
				Assert.EndsWith("logo.png", (string)styles.Get("T4", "Image"));
				Assert.Equal(6, styles.Get("T4", "Height"));
			}
		}

		[Fact]
		public void UrlsAreBuiltFromTheBaseUrl()
		{
			using (AppSession app = new AppSession())
			{
				// BaseUrl splits into Domain (scheme, host and port) and Path, with the query and
				// fragment dropped. A relative address throws UriFormatException.
				UrlManager urls = MobileApp.UrlManager;
				urls.BaseUrl = "https://example.org:8443/app/v1/?x=1#top";
				Assert.Equal("https://example.org:8443", urls.Domain);
				Assert.Equal("/app/v1/", urls.Path);
				Assert.Throws<UriFormatException>(() => urls.BaseUrl = "rest/only");

				urls.BaseUrl = "http://localhost:5252/";
				// Get joins a known key's path to the base and gives the bare base for an unknown
				// key. GetFullUrl prefixes relative paths, leaves absolute ones alone and passes
				// null through.
				Assert.Equal("http://localhost:5252/rest/auth/keepAlive", urls.Get("keepAlive"));
				Assert.Equal("http://localhost:5252/", urls.Get("no such key"));
				Assert.Equal("http://localhost:5252/rest/x", urls.GetFullUrl("rest/x"));
				Assert.Equal("http://localhost:5252/rest/x", urls.GetFullUrl("http://localhost:5252/rest/x"));
				Assert.Null(urls.GetFullUrl(null));

				// Set adds a new key but throws ArgumentException for one that already exists,
				// here "home".
				urls.Set("report", "rest/app/page/reports");
				Assert.Equal("http://localhost:5252/rest/app/page/reports", urls.Get("report"));
				Assert.Throws<ArgumentException>(() => urls.Set("home", "rest/elsewhere"));
			}
		}

		[Fact]
		public void RequestsRouteFailuresThroughTheSessionCheck()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				string text = null, json = null, bytes = null, blank = null, noSuccess = null, upload = null;
				// Six requests each end in failure by a different route. Each callback folds its
				// arguments into a string, and Until waits up to 5 seconds for all six.
				MobileApp.RequestManager.GetString("rest/app/page/nothing", (s, t, m) => text = s + "|" + m + "|" + t.Length);
				MobileApp.RequestManager.GetJSON("rest/app/page/nothing", (s, j, m) => json = s + "|" + m);
				MobileApp.RequestManager.GetByte("rest/files/nothing.png", (s, d, m) => bytes = s + "|" + m);
				MobileApp.RequestManager.GetJSON("rest/lov/common", (s, j, m) => noSuccess = s + "|" + m + "|" + (j != null));
				string cached = MobileApp.UrlManager.GetFullUrl("rest/blank");
				DataCache.Set("GET " + cached, new byte[] { 32, 10 }, false);
				MobileApp.RequestManager.GetString(cached, (s, t, m) => blank = s + "|" + m, CachingMode.Normal);
				MobileApp.RequestManager.UploadGetString("rest/files/nothing", new byte[] { 1 }, "a.bin", (s, t, m) => upload = s + "|" + m);
				app.Until(() => text != null && json != null && bytes != null && blank != null && noSuccess != null && upload != null, 5000);

				// GetString reports the generic failed-request text yet still passes the server's
				// body, whose length is checked. GetJSON passes the server's own message. The
				// bytes, the upload and the entry set straight into the cache get the generic
				// text, and the common lists report False with a non-null object.
				string failed = MobileApp.LanguageManager.Get("error.requestFailed");
				Assert.Equal("False|" + failed + "|" + "{\"success\":false,\"message\":\"There is no page named nothing.\"}".Length, text);
				Assert.Equal("False|There is no page named nothing.", json);
				Assert.Equal("False|" + failed, bytes);
				Assert.Equal("False|" + failed, upload);
				Assert.Equal("False|" + failed + "|True", noSuccess);
				Assert.Equal("False|" + failed, blank);

				// With the session gone, a failed request never calls back: the app logs out instead.
				app.Server.EndAllSessions();
				bool called = false;
				// Once the server has ended the session, the failure goes to the session check
				// instead of the callback. The extra 300 ms after the Login screen gives a late
				// callback time to show up.
				MobileApp.RequestManager.GetJSON("rest/app/page/inbox", (s, j, m) => called = true);
				app.WaitFor("== LoginScreen ==");
				app.Do("wait 300");
				Assert.False(called);
				Assert.Contains("Your session has expired.", app.Screen);
			}
		}

		[Fact]
		public void CachingModesStoreAnswerRefreshAndClear()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				string url = MobileApp.UrlManager.Get("navigationCounts");
				// The server's approvals value rises by one with every counts request that reaches
				// it. An equal value therefore means the cache answered, and first + 1 means the
				// server did.
				Func<string, int> approvals = t => (int)JObject.Parse(t)["approvals"];

				// None never stores the answer: both calls reach the server and nothing is cached
				// under "GET " plus the URL. Each mode uses its own query string so their cache
				// entries do not share a key.
				int first = approvals(HttpRequest.GetString(url + "?none", CachingMode.None));
				Assert.Equal(first + 1, approvals(HttpRequest.GetString(url + "?none", CachingMode.None)));
				Assert.Null(DataCache.Get("GET " + url + "?none"));

				// Normal answers the second call from a non-persistent entry. NormalRefresh goes
				// to the server and replaces the entry, which the next Normal call then returns.
				int normal = approvals(HttpRequest.GetString(url + "?normal", CachingMode.Normal));
				Assert.Equal(normal, approvals(HttpRequest.GetString(url + "?normal", CachingMode.Normal)));
				Assert.False(DataCache.Get("GET " + url + "?normal").Persistent);
				int refreshed = approvals(HttpRequest.GetString(url + "?normal", CachingMode.NormalRefresh));
				Assert.Equal(normal + 1, refreshed);
				Assert.Equal(refreshed, approvals(HttpRequest.GetString(url + "?normal", CachingMode.Normal)));

				// Persist and PersistRefresh behave the same way with a persistent entry.
				int persist = approvals(HttpRequest.GetString(url + "?persist", CachingMode.Persist));
				Assert.Equal(persist, approvals(HttpRequest.GetString(url + "?persist", CachingMode.Persist)));
				Assert.Equal(persist + 1, approvals(HttpRequest.GetString(url + "?persist", CachingMode.PersistRefresh)));
				Assert.True(DataCache.Get("GET " + url + "?persist").Persistent);

				// A failed request is not cached, even in Normal mode.
				HttpRequest.GetString(MobileApp.UrlManager.GetFullUrl("rest/app/page/nothing"), CachingMode.Normal);
				Assert.Null(DataCache.Get("GET " + MobileApp.UrlManager.GetFullUrl("rest/app/page/nothing")));

				// A cached answer comes without a response.
				string answer = null;
				// Send calls back with a null response when the answer comes from the cache, and
				// the body is the last refreshed value, persist + 1.
				HttpRequest.Send(url + "?persist", (response, body) => answer = (response == null) + " " + approvals(body), CachingMode.Persist);
				app.Until(() => answer != null, 3000);
				Assert.Equal("True " + (persist + 1), answer);

				// ClearAsync(false) removes only non-persistent entries; ClearAsync(true) removes
				// the persistent ones as well.
				DataCache.ClearAsync(false).Wait();
				Assert.Null(DataCache.Get("GET " + url + "?normal"));
				Assert.NotNull(DataCache.Get("GET " + url + "?persist"));
				DataCache.ClearAsync(true).Wait();
				Assert.Null(DataCache.Get("GET " + url + "?persist"));
			}
		}

		[Fact]
		public void DatesConvertByFormatAndEpoch()
		{
			// Epoch values are milliseconds since 1970 in UTC, so 86400000 is exactly one day
			// after the epoch.
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			Assert.Equal(epoch, DateUtilities.EpochToDate(0));
			Assert.Equal(DateTimeKind.Utc, DateUtilities.EpochToDate(86400000).Kind);
			Assert.Equal(epoch.AddDays(1), DateUtilities.EpochToDate(86400000));
			// 16000 ticks are 1.6 milliseconds, and DateToEpoch gives 2, so the fraction is not
			// dropped. Local times convert through their offset, and midnight UTC on 2025-06-16 is
			// 1750032000000.
			Assert.Equal(2, epoch.AddTicks(16000).DateToEpoch());
			DateTime local = new DateTime(2025, 6, 16, 0, 0, 0, DateTimeKind.Local);
			Assert.Equal(new DateTimeOffset(local).ToUnixTimeMilliseconds(), local.DateToEpoch());
			Assert.Equal(1750032000000, new DateTime(2025, 6, 16, 0, 0, 0, DateTimeKind.Utc).DateToEpoch());

			// ToDate parses with the given format exactly, so a single-digit month fails; ToString
			// uses whatever format it is given.
			Assert.Equal(new DateTime(2025, 6, 16), "16/06/2025".ToDate("dd/MM/yyyy"));
			Assert.Throws<FormatException>(() => "2025-6-16".ToDate("yyyy-MM-dd"));
			Assert.Equal("16.06.2025 13:05", DateUtilities.ToString(new DateTime(2025, 6, 16, 13, 5, 0), "dd.MM.yyyy HH:mm"));
		}

		[Fact]
		public void FilesAreLookedUpByPathThenLibraryThenAssets()
		{
			using (AppSession app = new AppSession())
			{
				string name = "quanerel-lookup.txt";
				// The file is written both to the Library and to the current directory. The
				// current directory wins until its copy is deleted, and the finally block removes
				// that copy if an assert fails first.
				string here = System.IO.Path.Combine(Directory.GetCurrentDirectory(), name);
				try
				{
					FileUtilities.Write(name, "library");
					File.WriteAllText(here, "path");
					Assert.Equal("path", FileUtilities.ReadText(name));
					File.Delete(here);
					Assert.Equal("library", FileUtilities.ReadText(name));
					Assert.Equal("library", System.Text.Encoding.UTF8.GetString(FileUtilities.Read(name)));
				}
				finally
				{
					File.Delete(here);
				}

				// A Library copy of the style sheet overrides the bundled one. Once it is deleted,
				// the bundled text, which starts with a comment, is read again.
				FileUtilities.Write(CoreGlobals.Styles, "Library { Width: 1; }");
				Assert.Equal("Library { Width: 1; }", FileUtilities.ReadText(CoreGlobals.Styles));
				FileUtilities.Delete(CoreGlobals.Styles);
				Assert.StartsWith("/*", FileUtilities.ReadText(CoreGlobals.Styles));
				Assert.True(FileUtilities.Exists(CoreGlobals.OSStyles));
				Assert.NotNull(FileUtilities.Read(CoreGlobals.OSStyles));

				// A file found in neither place gives false from Exists and null from both Read
				// and ReadText.
				Assert.False(FileUtilities.Exists("Styles/None.css"));
				Assert.Null(FileUtilities.Read("Styles/None.css"));
				Assert.Null(FileUtilities.ReadText("Styles/None.css"));

				// Write creates the missing folders under the temporary file cache, and
				// DeleteDirectory removes them together with the file.
				FileUtilities.Write(FileUtilities.TemporaryFileCache + "a/b/c.bin", new byte[] { 7 });
				Assert.Equal(new byte[] { 7 }, FileUtilities.Read(FileUtilities.TemporaryFileCache + "a/b/c.bin"));
				FileUtilities.DeleteDirectory(FileUtilities.TemporaryFileCache);
				Assert.False(FileUtilities.Exists(FileUtilities.TemporaryFileCache + "a/b/c.bin"));
			}
		}

		[Fact]
		public void ImagesScaleByMode()
		{
			using (AppSession app = new AppSession())
			{
				// For a 200x100 bitmap, Info by default fits the image inside the box: it shrinks
				// to 100x50 for a 100x100 box but never enlarges, so a width of 400 with height -1
				// stays 200x100.
				Bitmap image = Bitmap.CreateBitmap(200, 100, Bitmap.Config.Argb8888);
				Func<ImageReference, string> size = r => r.Width + "x" + r.Height;
				Assert.Equal("200x100", size(ImageUtilities.Info(image)));
				Assert.Equal("100x50", size(ImageUtilities.Info(image, 100, 100)));
				Assert.Equal("200x100", size(ImageUtilities.Info(image, 400, -1)));
				// "minimum" is matched regardless of case. It enlarges 200x100 to 400x200 for a
				// 400x400 box but leaves the image as it is for a 100x50 box.
				Assert.Equal("400x200", size(ImageUtilities.Info(image, 400, 400, "minimum")));
				Assert.Equal("200x100", size(ImageUtilities.Info(image, 100, 50, "MINIMUM")));
				// "EXACT MAINTAIN ASPECT" both shrinks and enlarges while keeping the 2:1 shape,
				// and "EXACT" takes the box as given, 30x40.
				Assert.Equal("50x25", size(ImageUtilities.Info(image, 50, 50, "EXACT MAINTAIN ASPECT")));
				Assert.Equal("400x200", size(ImageUtilities.Info(image, 400, 400, "EXACT MAINTAIN ASPECT")));
				Assert.Equal("30x40", size(ImageUtilities.Info(image, 30, 40, "EXACT")));
				// A missing image and a null bitmap both give null rather than throwing.
				Assert.Null(ImageUtilities.GetBitmap("Styles/None.png"));
				Assert.Null(ImageUtilities.ApplyMaskColor((Bitmap)null));

				// Registering downloads the logo named by the server's sheet, and that file is
				// 96x32.
				app.Register();
				string logo = (string)MobileApp.StyleManager.Get("Logo", "Image");
				Assert.Equal("96x32", size(ImageUtilities.Info(logo)));
			}
		}

		[Fact]
		public void MenusSelectOneItemAndTakeCountsByItemId()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				// The real counts are allowed to load first, so a late reply cannot overwrite the
				// counts the test injects next.
				app.Until(() => app.Requests("rest/nav/counts") > 0, 3000);
				app.Do("wait 300");
				// Counts go to the item with the matching id. The 4 for departments appears
				// nowhere on the home menu, and the unknown id is ignored.
				HomeScreen.Instance.NavigationCountsLoaded(new JObject { ["inbox"] = 9, ["departments"] = 4, ["unknown"] = 1 });
				app.Do("screen");
				Assert.Equal(9, app.Count("Inbox"));
				Assert.DoesNotContain("\"4\"", app.Screen);

				// A screen built later takes the counts already loaded, without asking again; counts
				// reach the hidden screens of the stack too.
				int refreshes = app.Requests("rest/nav/counts");
				// Departments is built after the counts arrived, so it shows them without a new
				// counts request.
				app.Open("Departments", "\"Support\"");
				Assert.Equal(refreshes, app.Requests("rest/nav/counts"));
				// Sales on the visible screen takes 5, and Inbox on the hidden home screen takes
				// 7, which shows after going back.
				HomeScreen.Instance.NavigationCountsLoaded(new JObject { ["inbox"] = 7, ["sales"] = 5 });
				app.Do("screen");
				Assert.Equal(5, app.Count("Sales"));
				app.Do("back");
				app.Until(() => !app.Screen.Contains("\"Support\""), 3000);
				Assert.Equal(7, app.Count("Inbox"));

				// One selected item, marked by the ItemSelected colour; a not reselectable item selects once.
				MobileApp.StyleManager.Parse("RuleItem { BackgroundColor: 1,1,1; Height: 40; }\nRuleItemSelected { BackgroundColor: 9,9,9; }");
				// Alpha starts selected and shows the ItemSelected colour 9,9,9. With Reselectable
				// false, tapping Beta twice fires Select only once, with its value B, and
				// selection moves the colour to Beta while Alpha gets back its own 1,1,1.
				ListMenu menu = new ListMenu(HomeScreen.Instance, JArray.Parse("[{ id: 'a', name: 'Alpha', selected: true }, { id: 'b', name: 'Beta', value: 'B' }]")) { Styles = "Menu ListMenu Rule", Reselectable = false };
				menu.Render(HomeScreen.Instance.Layout);
				HomeScreen.Instance.Layout.AddView(menu);
				List<string> selected = new List<string>();
				menu.Select += (sender, e) => selected.Add(((MenuItem)sender).Value);
				app.Do("screen");
				Func<string, Color> background = id => ((ColorDrawable)menu.GetMenuItem(id).Element.Background).Color;
				Assert.Equal(new Color(9, 9, 9), background("a"));
				app.Do("tap Beta");
				app.Do("tap Beta");
				Assert.Equal(new string[] { "B" }, selected);
				Assert.Equal(new Color(9, 9, 9), background("b"));
				Assert.Equal(new Color(1, 1, 1), background("a"));
				Assert.Equal("Beta", menu.SelectedItem.Name);
				// An unknown id gives an item with a null Id rather than a null item.
				Assert.Null(menu.GetMenuItem("zzz").Id);

				// Laid out the other way, the entries lose the old way's spacing.
				menu.ItemLayout = ListMenuLayout.Horitonzal;
				// Switching ItemLayout to horizontal resets an entry's top margin to 0.
				Assert.Equal(0, ((Android.Widget.LinearLayout.LayoutParams)menu.GetMenuItem("b").Element.LayoutParameters).TopMargin);

				// Without a styled background, deselection restores none, not the selected colour.
				MobileApp.StyleManager.Parse("BareItem { BackgroundColor: none; }\nBareItemSelected { BackgroundColor: 9,9,9; }");
				// With BackgroundColor none, deselecting Gamma leaves it transparent instead of
				// keeping 9,9,9.
				ListMenu bare = new ListMenu(HomeScreen.Instance, JArray.Parse("[{ id: 'a', name: 'Gamma', selected: true }, { id: 'b', name: 'Delta' }]")) { Styles = "Menu ListMenu Bare" };
				bare.Render(HomeScreen.Instance.Layout);
				HomeScreen.Instance.Layout.AddView(bare);
				app.Do("screen");
				app.Do("tap Delta");
				Assert.Equal(Color.Transparent, ((ColorDrawable)bare.GetMenuItem("a").Element.Background).Color);
			}
		}

		[Fact]
		public void DialogsReportCancelAndChoicesOnce()
		{
			using (AppSession app = new AppSession())
			{
				// The Register screen is the top activity, and the OK tap closes its help overlay
				// first.
				quanerelScreenActivity screen = (quanerelScreenActivity)app.Device.TopActivity;
				app.Do("tap OK");
				List<string> answers = new List<string>();

				// Each dialog's callback adds one line to answers, and the list at the end proves
				// each dialog called back once with the button's answer. An alert with no title
				// shows "Alert", and a null callback causes no fault.
				screen.Alert("First", null, () => answers.Add("alert"));
				app.Do("screen");
				Assert.Contains("TextView \"Alert\"", app.Screen);
				app.Do("tap OK");
				screen.Alert("Second", "Note", null);
				app.Do("screen");
				app.Do("tap OK");

				// Cancel answers false, and a cancelled prompt gives an empty value.
				screen.Confirm("Sure?", null, ok => answers.Add("confirm " + ok));
				app.Do("screen");
				app.Do("tap Cancel");

				screen.Prompt(PromptDialog.PromptDialogFieldType.Small, "Name?", null, "Ann", (ok, value) => answers.Add("prompt " + ok + " " + value));
				app.Do("screen");
				app.Do("tap Cancel");
				screen.Prompt(PromptDialog.PromptDialogFieldType.Small, "Name?", null, "Ann", (ok, value) => answers.Add("prompt " + ok + " " + value));
				app.Do("screen");
				// "type Ann Bo" replaces the field's Ann with Bo, and "enter Bo" submits from the
				// keyboard.
				app.Do("type Ann Bo");
				app.Do("enter Bo");

				JArray options = JArray.Parse("[{ name: 'Low', value: 'L' }, { name: 'Mid', value: 'M', selected: true }, { name: 'High', value: 'H' }]");
				// Each Select gets its own deep copy of the options. With no value, the
				// preselected Mid is kept and the null title becomes "Please Select". With value
				// H, tapping Low answers L Low, and Cancel answers False with an empty value and
				// name.
				screen.Select((JArray)options.DeepClone(), null, null, (ok, value, name) => answers.Add("select " + ok + " " + value + " " + name));
				app.Do("screen");
				Assert.Contains("TextView \"Please Select\"", app.Screen);
				app.Do("tap OK");
				screen.Select((JArray)options.DeepClone(), "Level", "H", (ok, value, name) => answers.Add("select " + ok + " " + value + " " + name));
				app.Do("screen");
				app.Do("tap Low");
				app.Do("tap OK");
				screen.Select((JArray)options.DeepClone(), "Level", "L", (ok, value, name) => answers.Add("select " + ok + " " + value + " " + name));
				app.Do("screen");
				app.Do("tap Cancel");

				// Cancelling an action sheet also answers False with an empty value and name.
				screen.Action(JArray.Parse("[{ name: 'Copy', value: 'C' }]"), null, (ok, value, name) => answers.Add("action " + ok + " " + value + " " + name));
				app.Do("screen");
				app.Do("tap Cancel");

				// A start date before the minimum comes back as the minimum, and one after the
				// maximum as the maximum, each in its own format. An unreadable date still opens
				// the picker, and Cancel answers False.
				screen.DatePicker("2025-01-01", "2025-06-02", "2025-12-19", "yyyy-MM-dd", null, (ok, value) => answers.Add("date " + ok + " " + value));
				app.Do("screen");
				app.Do("tap OK");
				screen.DatePicker("31/12/2030", "01/06/2025", "19/12/2025", "dd/MM/yyyy", null, (ok, value) => answers.Add("date " + ok + " " + value));
				app.Do("screen");
				app.Do("tap OK");
				screen.DatePicker("not a date", null, null, "yyyy-MM-dd", null, (ok, value) => answers.Add("date " + ok + " " + value));
				app.Do("screen");
				app.Do("tap Cancel");

				Assert.Equal(new string[] {
					"alert",
					"confirm False",
					"prompt False ",
					"prompt True Bo",
					"select True M Mid",
					"select True L Low",
					"select False  ",
					"action False  ",
					"date True 2025-06-02",
					"date True 19/12/2025",
					"date False "
				}, answers);
				// No dialog remains in the dump once every answer is in.
				Assert.DoesNotContain("-- dialog", app.Do("wait 200"));

				// Hidden before it exists, or without actions or options: no fault.
				AlertDialog hidden = new AlertDialog(screen);
				// Toggling a dialog that was never built, and opening action and select boxes that
				// have no options, must raise no exception report.
				hidden.Toggle(true);
				hidden.Toggle(false);
				Assert.DoesNotContain("-- dialog", app.Do("wait 200"));
				new ActionBox(screen) { Styles = "Dialog ActionDialog" }.Toggle(true);
				app.Do("screen");
				app.Do("tap Cancel");
				new ComboBox(screen) { Styles = "Dialog SelectDialog" }.Toggle(true);
				app.Do("screen");
				app.Do("tap Cancel");
				Assert.DoesNotContain(app.Device.Reports, r => r.StartsWith("exception:"));
			}
		}

		[Fact]
		public void FlyOutOpensAndClosesOnlyPastHalfItsWidthFromTheEdge()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				app.Open("Departments", "\"Support\"");
				FlyOutMenu menu = HomeScreen.Instance.CurrentNavigationMenu;
				Assert.NotNull(menu);
				// The menu is 260 dp (520 px) wide; a drag must start within 40 dp (80 px) of the edge.
				Func<string, bool> swipe = s =>
				{
					app.Do("swipe " + s);
					app.Do("wait 350");
					return menu.Showing;
				};
				// A drag from x 10 to 260 covers 250 px, short of half the 520-px width, so the
				// menu stays shut. A start at x 100 lies outside the 80-px edge. A drag from 10 to
				// 280 covers 270 px and opens the menu.
				Assert.False(swipe("10 260"));
				Assert.False(swipe("100 500"));
				Assert.True(swipe("10 280"));
				// Open, the drag starts on the shade right of the menu.
				Assert.True(swipe("700 450"));
				Assert.False(swipe("700 430"));
				Assert.Equal(ViewStates.Gone, menu.Visibility);
			}
		}

		[Fact]
		public void BackStackPopsPrunesAndRebuilds()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				app.Open("Departments", "\"Support\"");
				app.Open("Sales", "Bay Bakery");
				// Three screens are stacked: home, Departments and Sales.
				Assert.Equal(3, HomeScreen.Instance.SubScreens.Count);

				// A flyout item drops the screens between the menu's owner and the new one.
				app.Do("tap \u2630");
				// Picking Catalogue from Sales' flyout drops Sales, leaving home, Departments and
				// Catalogue. The 700 ms wait lets the change finish before the stack is read.
				app.Do("tap " + app.Number("Catalogue", "FlyOutMenu"));
				app.WaitFor("Espresso beans");
				app.Do("wait 700");
				Assert.Equal(new string[] { MobileApp.UrlManager.Get("home"), "rest/app/page/departments", "rest/app/page/catalogue" }, HomeScreen.Instance.SubScreens.Select(r => r.Content));

				// The same screen is not stacked twice.
				HomeScreen.Instance.LoadSubScreen("NavigationScreen", "rest/app/page/catalogue", null);
				app.Do("wait 300");
				Assert.Equal(3, HomeScreen.Instance.SubScreens.Count);

				// Back from Catalogue shows Departments again.
				app.Do("back");
				app.Until(() => !app.Screen.Contains("Espresso beans"), 3000);
				Assert.Contains("\"Support\"", app.Screen);
				app.Do("wait 300");

				// Back pressed during a transition waits for its end.
				app.Do("tap Sales");
				// This back arrives while Sales is still sliding in, and the stack settles at two
				// entries with Departments showing.
				app.Do("back");
				app.Until(() => HomeScreen.Instance.SubScreens.Count == 2 && !app.Screen.Contains("Bay Bakery"), 4000);
				Assert.Contains("\"Support\"", app.Screen);

				// Back to the home screen leaves one entry, and back from there sends the app to
				// the background.
				app.Do("back");
				app.Until(() => HomeScreen.Instance.SubScreens.Count == 1, 3000);
				app.Do("back");
				Assert.Contains("(the app is in the background)", app.Screen);
			}
		}

		[Fact]
		public void TitleGlyphSetBeforeOrAfterShowingShowsItsCharacter()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				// LoadSubScreen returns the SubScreen before it shows, so the Cog glyph set now
				// must appear as its character once the screen is up.
				SubScreen screen = HomeScreen.Instance.LoadSubScreen("NavigationScreen", "rest/app/page/inbox", null);
				screen.SetIconGlyph("Cog");
				app.WaitFor("Welcome to quanerel");
				Assert.Contains("TextView \"\u2699\"", app.Do("wait 400"));

				// Set after showing, the Globe glyph's character replaces the Cog at once, and the
				// glyph's name never appears as text.
				screen.SetIconGlyph("Globe");
				Assert.Contains("TextView \"\u2641\"", app.Do("screen"));
				Assert.DoesNotContain("\"Globe\"", app.Screen);
			}
		}
	}
}
