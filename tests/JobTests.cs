// One short test for each job the app does, run through the app as it joins itself on the device stand-in.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Android.Graphics;
using Android.Graphics.Drawables;
using Newtonsoft.Json.Linq;
using quanerel.Core;
using quanerel.Core.DataSources;
using quanerel.Core.Managers;
using quanerel.Core.Utilities;
using quanerel.norreVan.Screen;
using quanerel.norreVan.Utilities;
using SkiaSharp;
using Xunit;

namespace quanerel.Tests
{
	/// <summary>
	/// The tests drive the app through AppSession's device commands, then check its static state
	/// (MobileApp, HomeScreen.Instance, Properties, DataCache) and the RestServer's request log.
	/// Each test opens its own session in a using block, so Dispose quits the app and frees port
	/// 5252 for the next one. The assembly-wide CollectionBehavior keeps the tests from overlapping
	/// on those statics and that port.
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void StartShowsRegisterThenLoginOnceRegistered()
		{
			// The constructor has already launched the app and waited up to 8 seconds for the
			// Register or Login screen, so app.Screen holds the first screen's dump here.
			using (AppSession app = new AppSession())
			{
				Assert.Contains("== RegisterScreen ==", app.Screen);
				Assert.Contains("hint=\"Access Code\"", app.Screen);
				// Starting alone initializes the app and its style manager: the scale suffix and
				// the Home glyph resolve before registering. Requests counts log lines ending in "
				// rest/auth/registered" and shows that no registration check has been made yet.
				Assert.True(MobileApp.Initialized);
				Assert.Equal(".XHDPI", MobileApp.StyleManager.ScaleSuffix);
				Assert.Equal("\u2302", MobileApp.StyleManager.Glyph("Home"));
				Assert.Equal(0, app.Requests("rest/auth/registered"));

				// Register waits for the Login screen. Relaunch makes a new Device on the same
				// data folder while the server keeps its log, so the counts below span both steps:
				// one registration check and two style requests in all.
				app.Register();
				app.Relaunch();
				Assert.Contains("== LoginScreen ==", app.Screen);
				Assert.Equal(1, app.Requests("rest/auth/registered"));
				Assert.Equal(2, app.Requests("rest/app/styles"));
			}
		}

		[Fact]
		public void RegisterValidatesRejectsAndStoresTheClient()
		{
			using (AppSession app = new AppSession())
			{
				// A fresh install shows the help overlay over the Register screen, and it must be
				// dismissed before the Register button can be tapped.
				Assert.Contains("InstructionOverlay", app.Screen);
				app.Do("tap OK");
				// The app itself refuses an empty code with a notice that needs OK before the next
				// step.
				app.Do("tap Register");
				Assert.Contains("Please enter your access code.", app.Screen);
				app.Do("tap OK");

				app.Do("type Access Code NOPE-0000");
				app.Do("tap Register");
				// The server's rejection arrives asynchronously, so WaitFor polls for it. The
				// escaped quotes are how the dump prints quotes inside the message, and an
				// EditText with no text before its hint shows that the field was emptied.
				app.WaitFor("is not known");
				Assert.Contains("NOPE-0000\\\" is not known. Please check it", app.Screen);
				Assert.Contains("EditText hint=\"Access Code\"", app.Screen);
				app.Do("tap OK");

				app.Do("type Access Code DEMO-1234");
				// "enter" submits from the keyboard instead of the button. The "Done" notice can
				// be gone quickly, so the first wait accepts either it or the Login screen.
				app.Do("enter Access Code");
				app.WaitFor("\"Done\"", "== LoginScreen ==");
				Assert.Contains("\"Done\"", app.Screen);
				app.WaitFor("== LoginScreen ==");
				// Registering stores a 32-character API key that matches MobileApp.ApiKey, the
				// server's base URL, the client id and name, and the path of a downloaded extra
				// style sheet whose HomeToolbar colour the style manager now returns.
				Assert.Equal(32, Properties.GetString("API KEY").Length);
				Assert.Equal(MobileApp.ApiKey, Properties.GetString("API KEY"));
				Assert.Equal("http://localhost:5252/", Properties.GetString("BASE URL"));
				Assert.Equal("1001", Properties.GetString("CLIENT ID"));
				Assert.Equal("Demo Company", Properties.GetString("CLIENT NAME"));
				Assert.Contains("HomeToolbar", File.ReadAllText(Properties.GetString("ADDITIONAL STYLES")));
				Assert.Equal(new Color(235, 242, 250), MobileApp.StyleManager.Get("HomeToolbar", "BackgroundColor"));

				// The help overlay never shows again, even on a Register screen.
				Properties.Set("API KEY", "");
				// With the key blanked, the app starts on Register again, which is what lets the
				// absent overlay be checked.
				app.Relaunch();
				Assert.Contains("== RegisterScreen ==", app.Screen);
				Assert.DoesNotContain("InstructionOverlay", app.Screen);
			}
		}

		[Fact]
		public void LogInValidatesRejectsRemembersAndOpensHome()
		{
			using (AppSession app = new AppSession())
			{
				app.Register();
				// With both fields empty, the tap is refused locally with a single notice.
				app.Do("tap Log In");
				Assert.Contains("Please enter your username and password.", app.Screen);
				app.Do("tap OK");

				// Login only types and taps, so WaitFor polls for the server's rejection.
				// Afterwards the username stays filled while the password field is emptied.
				app.Login("demo", "wrong");
				app.WaitFor("is not correct");
				Assert.Contains("The username or password is not correct.", app.Screen);
				Assert.Contains("EditText \"demo\" hint=\"Username\"", app.Screen);
				Assert.Contains("EditText hint=\"Password\"", app.Screen);
				app.Do("tap OK");

				// The username is still filled, so only the password is retyped before Remember me
				// is ticked.
				app.Do("type Password demo123");
				app.Do("tap Remember me");
				app.Do("tap Log In");
				app.WaitFor("== HomeScreen ==");
				// A successful login leaves one session on the server. It also fills the session
				// key, the user details, the date format and, because of the tick, the stored
				// username.
				Assert.Equal(1, app.Server.ActiveSessions);
				Assert.False(string.IsNullOrEmpty(MobileApp.SessionKey));
				Assert.Equal("Dana", MobileApp.UserDetails["firstName"].ToString());
				Assert.Equal("yyyy-MM-dd", MobileApp.DateFormat);
				Assert.Equal("demo", Properties.GetString("USERNAME"));
				// The common lists are requested after the home screen appears, so Until waits up
				// to 3 seconds before the test checks that exactly one such request was sent.
				app.Until(() => app.Requests("rest/lov/common") > 0, 3000);
				Assert.Equal(1, app.Requests("rest/lov/common"));

				// Remembered: the next start fills the name and ticks the box; unticked, the name is dropped.
				app.Relaunch();
				// The check mark character is how the dump shows the ticked box.
				Assert.Contains("EditText \"demo\" hint=\"Username\"", app.Screen);
				Assert.Contains("\u2713", app.Screen);
				// This tap unticks the box, so the next successful login stores an empty username
				// instead of removing the property.
				app.Do("tap Remember me");
				app.Login("demo", "demo123");
				app.WaitFor("== HomeScreen ==");
				Assert.Equal("", Properties.GetString("USERNAME"));
			}
		}

		[Fact]
		public void HomeShowsTitleToolbarMenuAndRefreshedCounts()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				// The title, the home, settings and help glyphs and four menu entries must all
				// appear in the dump.
				foreach (string text in new string[] { "\"norreVan\"", "\"\u2302\"", "\"\u2699\"", "\"?\"", "\"Inbox\"", "\"Catalogue\"", "\"Departments\"", "\"Archive\"" })
					Assert.Contains(text, app.Screen);
				// Count reads the TextView number that follows the item's RelativeLayout in the
				// dump. Inbox shows a fixed 3.
				Assert.Equal(3, app.Count("Inbox"));
				// The server answers approvals as two plus the number of counts requests it has
				// logged, so the entry shows 3 after one refresh and 4 after two. Comparing with
				// Requests keeps the check true however many refreshes have run.
				Assert.Equal(2 + app.Requests("rest/nav/counts"), app.Count("Approvals"));
				// The session checks made so far are recorded, so the test can prove that
				// foregrounding adds one.
				int checks = app.Requests("rest/auth/authenticated");

				// Coming back to the app checks the session and refreshes the counts.
				app.Do("background");
				app.Do("foreground");
				// Until waits for a second counts request and for the entry to show the matching
				// value. The assert repeats the condition because Until returns silently when its
				// time runs out.
				app.Until(() => app.Count("Approvals") == 2 + app.Requests("rest/nav/counts") && app.Requests("rest/nav/counts") > 1, 3000);
				Assert.Equal(2 + app.Requests("rest/nav/counts"), app.Count("Approvals"));
				Assert.True(app.Requests("rest/auth/authenticated") > checks);
				Assert.Contains("== HomeScreen ==", app.Screen);
			}
		}

		[Fact]
		public void NavigateOpensScreensGoesBackFliesOutAndRetries()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				// Open taps, waits for the text, then waits 400 ms more so the slide-in has ended
				// before the dump is read.
				app.Open("Inbox", "Welcome to quanerel");
				Assert.Contains("TextView \"Inbox\"", app.Screen);
				// A pushed screen shows the back-arrow button.
				Assert.Contains("Button \"\u27F5\"", app.Screen);
				app.Do("tap \u27F5");
				// The old content stays in the dump while it slides away, so Until polls until it
				// is gone.
				app.Until(() => !app.Screen.Contains("Welcome to quanerel"), 3000);
				Assert.Contains("\"Catalogue\"", app.Screen);

				// The device's own back command must unwind the screen the same way the arrow
				// does.
				app.Do("tap Inbox");
				app.WaitFor("Welcome to quanerel");
				app.Do("back");
				app.Until(() => !app.Screen.Contains("Welcome to quanerel"), 3000);
				Assert.DoesNotContain("Welcome to quanerel", app.Screen);

				// Reports cannot be opened, and the notice is already in the dump when the tap's
				// settle ends, with no extra wait.
				app.Do("tap Reports");
				Assert.Contains("This screen could not be opened.", app.Screen);
				app.Do("tap OK");

				// Archive's first load fails here. Retry reloads it in place until the page's own
				// text replaces the error.
				app.Do("tap Archive");
				app.WaitFor("This content could not be loaded.");
				app.Do("tap Retry");
				app.WaitFor("Orders of 2023");
				Assert.DoesNotContain("This content could not be loaded.", app.Screen);

				// The home glyph returns to the menu before Departments is opened, so the flyout
				// menu is used from a second screen.
				app.Do("tap \u2302");
				app.Open("Departments", "\"Support\"");
				// The bars glyph opens the flyout menu. Number looks only past the "FlyOutMenu"
				// text, so the tap reaches the flyout's Support entry and not the one on the
				// Departments page.
				app.Do("tap \u2630");
				Assert.True(HomeScreen.Instance.CurrentNavigationMenu.Showing);
				app.Do("tap " + app.Number("Support", "FlyOutMenu"));
				app.WaitFor("weekdays from 8:00");
				Assert.Contains("TextView \"Support\"", app.Screen);
			}
		}

		[Fact]
		public void SettingsLogsOut()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				app.Do("tap \u2699");
				app.WaitFor("Log out");
				Assert.Contains("TextView \"Settings\"", app.Screen);
				app.Do("tap Log out");
				app.WaitFor("== LoginScreen ==");
				// Together, the logout POST, the server's session count, the cleared key and the
				// emptied screen stack show that the session ended on both sides.
				Assert.Contains("POST rest/auth/logout", app.Server.RequestLog);
				Assert.Equal(0, app.Server.ActiveSessions);
				Assert.Null(MobileApp.SessionKey);
				Assert.Empty(HomeScreen.Instance.SubScreens);
			}
		}

		[Fact]
		public void HelpPageLoadsLinksInPlaceAndOpensBrowser()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				app.Do("tap ?");
				// The web view's dump lists each link as "link: target label", so seeing "link: "
				// means the page has loaded.
				app.WaitFor("link: ");
				Assert.Contains("every kind of link", app.Screen);

				// An outside address is not loaded in the web view; the device reports a VIEW
				// intent for it instead.
				app.Link("quanerel on the web");
				Assert.Contains("intent: VIEW https://example.org/quanerel", app.Device.Reports);

				// This link raises an app alert, which must be dismissed before the next link can
				// be followed.
				app.Link("Say hello");
				Assert.Contains("Hello from the help page.", app.Screen);
				app.Do("tap OK");

				// A relative page loads in the same web view, and its back link returns to help.
				// The About page is fetched from the server, as the GET in the log shows.
				app.Link("Frequently asked questions");
				app.WaitFor("How do I log out?");
				app.Link("Back to help");
				app.WaitFor("every kind of link");
				app.Link("About this server");
				app.WaitFor("It serves Demo Company.");
				Assert.Contains("GET rest/app/help/about", app.Server.RequestLog);
			}
		}

		[Fact]
		public void DialogsReportTheUsersAnswers()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				app.Do("tap ?");
				app.WaitFor("link: ");

				// Each link opens a native dialog. Its answer goes back to the page as a
				// javascript: call that the device records in Reports, and the final assert checks
				// all six calls and their order.
				app.Link("Show a notice");
				app.Do("tap OK");
				app.Link("Clear the basket");
				Assert.Contains("Remove every item from the basket?", app.Screen);
				app.Do("tap OK");
				app.Link("Name your list");
				Assert.Contains("EditText \"Groceries\"", app.Screen);
				app.Do("type Groceries Weekly shop");
				app.Do("tap OK");
				app.Link("Choose a country");
				// The text from "New Zealand" onward must contain a checked radio button, which
				// shows the page's preselection reached the dialog.
				Assert.Contains("RadioButton checked", app.Screen.Substring(app.Screen.IndexOf("New Zealand")));
				app.Do("tap OK");
				app.Link("Share this page");
				app.Do("tap Message");
				app.Link("Pick a delivery date");
				// The page's date range appears as the picker's bounds.
				Assert.Contains("min=2025-06-02 max=2025-12-19", app.Screen);
				// type replaces the shown 2025-06-16 with 2025-07-01, which lies inside the bounds
				// and comes back in onDate.
				app.Do("type 2025-06-16 2025-07-01");
				app.Do("tap OK");
				Assert.Equal(new string[] {
					"javascript: onAlert();",
					"javascript: onConfirm(true);",
					"javascript: onPrompt(true,'Weekly shop');",
					"javascript: onSelect(true,'NZ','New Zealand');",
					"javascript: onAction(true,'SMS','Message');",
					"javascript: onDate(true,'2025-07-01');"
				}, app.Device.Reports.Where(r => r.StartsWith("javascript:")).ToArray());

				// Overlays show and hide.
				HomeScreen.Instance.ShowLoadingOverlay("Working on it");
				// The overlay is shown by a direct call and not by a command, so "screen" rereads
				// the dump.
				Assert.Contains("Working on it", app.Do("screen"));
				Assert.True(HomeScreen.Instance.OverlayShowing());
				HomeScreen.Instance.HideLoadingOverlay();
				// A 400 ms wait lets the hide finish before the dump is checked.
				Assert.DoesNotContain("Working on it", app.Do("wait 400"));
				Assert.False(HomeScreen.Instance.OverlayShowing());
			}
		}

		[Fact]
		public void ExpiredSessionLogsOutToLoginWithNotice()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				// A cached answer keeps the session alive on the server apart.
				MobileApp.RequestManager.GetString("rest/app/home", (s, t, m) => { }, CachingMode.Normal);
				// The keepAlive is sent in the background, so Until polls for up to 3 seconds.
				// Exactly one follows the single cached request.
				app.Until(() => app.Requests("rest/auth/keepAlive") > 0, 3000);
				Assert.Equal(1, app.Requests("rest/auth/keepAlive"));

				// With every server session ended, returning to the foreground runs the session
				// check. The check fails and logs the app out with a notice.
				app.Server.EndAllSessions();
				app.Do("background");
				app.Do("foreground");
				app.WaitFor("== LoginScreen ==");
				app.WaitFor("Your session has expired.");
				Assert.Contains("Your session has expired. Please log in again.", app.Screen);
				Assert.Null(MobileApp.SessionKey);

				// Logging in again after expiry on the home screen brings home back.
				app.Do("tap OK");
				// Login waits for Home and then for Inbox, so the menu is back after logging in
				// again.
				app.Login();
				Assert.Contains("Inbox", app.Screen);
			}
		}

		[Fact]
		public void OfflineCountsStoredKeysAndRefusesNetworkCalls()
		{
			using (AppSession app = new AppSession())
			{
				// The device is put offline before registering, so the attempt is refused with a
				// notice.
				app.Do("offline");
				app.Do("type Access Code DEMO-1234");
				app.Do("tap Register");
				Assert.Contains("No network connection.", app.Screen);
				app.Do("tap OK");
				app.Do("online");
				app.Register();

				// Relaunch(false) builds the new Device with NetworkConnected false, and the
				// stored key alone is enough to reach the Login screen.
				app.Relaunch(false);
				Assert.Contains("== LoginScreen ==", app.Screen);
				app.Login("demo", "demo123");
				// The refusal is immediate, and Requests shows that the login endpoint was never
				// called.
				Assert.Contains("No network connection.", app.Screen);
				Assert.Equal(0, app.Requests("rest/auth/login"));

				app.Do("tap OK");
				app.Do("online");
				app.Login();
				app.Do("offline");
				// Even a direct HttpRequest throws a WebException while the device is offline.
				Assert.Throws<WebException>(() => HttpRequest.GetString(MobileApp.UrlManager.Get("home"), CachingMode.None));
				// While offline, Authenticated stays true even after the server ends every
				// session. Only once the device is online does it turn false.
				Assert.True(MobileApp.AuthenticationManager.Authenticated());
				app.Server.EndAllSessions();
				Assert.True(MobileApp.AuthenticationManager.Authenticated());
				app.Do("online");
				Assert.False(MobileApp.AuthenticationManager.Authenticated());
			}
		}

		[Fact]
		public void ContentIsPreCachedAndLogoutKeepsOnlyPersistent()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				string settings = MobileApp.UrlManager.Get("settings");
				// Settings and home are cached in the background after login, so Until waits up to
				// 3 seconds for the settings entry. Cache keys are the method, a space and the
				// full URL.
				app.Until(() => DataCache.Get("GET " + settings) != null, 3000);
				Assert.NotNull(DataCache.Get("GET " + settings));
				Assert.NotNull(DataCache.Get("GET " + MobileApp.UrlManager.Get("home")));
				// A persistent copy of the help page is made here, so the test can later check
				// that logout keeps it.
				HttpRequest.GetString(MobileApp.UrlManager.Get("help"), CachingMode.Persist);

				// Going to Inbox and back home must reuse the cached home page, so its request
				// count stays the same.
				int homeLoads = app.Requests("rest/app/home");
				app.Do("tap Inbox");
				app.WaitFor("Welcome to quanerel");
				app.Do("tap \u2302");
				app.Until(() => app.Screen.Contains("\"Catalogue\""), 3000);
				Assert.Equal(homeLoads, app.Requests("rest/app/home"));

				app.Do("tap \u2699");
				app.WaitFor("Log out");
				app.Do("tap Log out");
				app.WaitFor("== LoginScreen ==");
				// Logout clears the cache in the background: the normal settings entry goes, while
				// the persistent help page stays.
				app.Until(() => DataCache.Get("GET " + settings) == null, 3000);
				Assert.Null(DataCache.Get("GET " + settings));
				Assert.NotNull(DataCache.Get("GET " + MobileApp.UrlManager.Get("help")));
			}
		}

		[Fact]
		public void ListsOfValuesLoadCommonAndOnDemand()
		{
			using (AppSession app = new AppSession())
			{
				// The image source list is available before registering, with a Value and a Name
				// for each item.
				Assert.Equal(new string[] { "GALLERY", "CAMERA" }, MobileApp.LovManager.Get("IMAGE_SOURCE_OPTIONS").Select(i => i.Value));
				Assert.Equal("Choose Photo", MobileApp.LovManager.Get("IMAGE_SOURCE_OPTIONS")[0].Name);
				app.Home();
				// After login the common lists load in the background: DEPARTMENTS and PRIORITIES
				// arrive with them, but COUNTRIES does not.
				app.Until(() => MobileApp.LovManager.Exists("DEPARTMENTS"), 3000);
				Assert.True(MobileApp.LovManager.Exists("PRIORITIES"));
				Assert.False(MobileApp.LovManager.Exists("COUNTRIES"));

				// Get loads a missing list on demand with exactly one request and returns its
				// items; NZ is the third.
				Assert.Equal("NZ", MobileApp.LovManager.Get("COUNTRIES")[2].Value);
				Assert.Equal(1, app.Requests("rest/lov/load/COUNTRIES"));
				// GetJArray with false returns the list as JSON with its selected flags and
				// removes the list from the store, as Exists then shows.
				JArray priorities = MobileApp.LovManager.GetJArray("PRIORITIES", false);
				Assert.True((bool)priorities[1]["selected"]);
				Assert.False(MobileApp.LovManager.Exists("PRIORITIES"));
				// ToJArray writes each item's glyph icon as glyphIcon. A list name with no list
				// gives null.
				Assert.Equal("Globe", (string)LovManager.ToJArray(MobileApp.LovManager.Get("DEPARTMENTS"))[1]["glyphIcon"]);
				Assert.Null(MobileApp.LovManager.Get("NOTHING"));

				System.Collections.Generic.List<LovItem> loaded = null;
				// LoadAsync fetches the list again and calls back with its items. Until waits for
				// the callback, after which the list is stored again.
				MobileApp.LovManager.LoadAsync("PRIORITIES", items => loaded = items);
				app.Until(() => loaded != null, 3000);
				Assert.Equal("High", loaded[2].Name);
				Assert.True(MobileApp.LovManager.Exists("PRIORITIES"));
			}
		}

		[Fact]
		public void RequestsAndUploadsForScreens()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				JObject counts = null;
				// Four requests run at once and each callback only stores its result, so Until
				// waits up to 5 seconds for all four.
				MobileApp.RequestManager.GetJSON(MobileApp.UrlManager.Get("navigationCounts"), (s, json, m) => counts = json);
				byte[] logo = null;
				MobileApp.RequestManager.GetByte("rest/files/logo.png", (s, bytes, m) => logo = bytes);
				string missing = null;
				MobileApp.RequestManager.GetJSON("rest/lov/load/NOTHING", (s, json, m) => missing = s + " " + m);
				JObject upload = null;
				MobileApp.RequestManager.UploadGetJSON("POST", "rest/files/upload", new byte[] { 1, 2, 3, 4 }, "note.bin", new System.Collections.Generic.Dictionary<string, string> { { "kind", "note" } }, (s, json, m) => upload = json);
				app.Until(() => counts != null && logo != null && missing != null && upload != null, 5000);

				Assert.Equal(3, (int)counts["inbox"]);
				// The first four bytes of the logo file arrive unchanged.
				Assert.Equal(new byte[] { 137, 80, 78, 71 }, logo.Take(4));
				// A JSON failure passes False as the success flag and the server's own message to
				// the callback.
				Assert.Equal("False There is no list of values named NOTHING.", missing);
				Assert.Equal(4, (int)upload["size"]);
				// The upload's four bytes land in the server's upload folder under the given file
				// name, and the server reports their size.
				Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(System.IO.Path.Combine(app.Server.UploadFolder, "note.bin")));
			}
		}

		[Fact]
		public void ManagementScreenOpensWithTitleGlyphAndItems()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				// Approvals opens a ManagementScreen and not a NavigationScreen. The "\n" after
				// each TextView makes the title glyph and the title the whole text of their views.
				app.Open("Approvals", "Kim Keller");
				Assert.IsType<ManagementScreen>(HomeScreen.Instance.CurrentScreen);
				Assert.Contains("TextView \"\u25A4\"\n", app.Screen);
				Assert.Contains("TextView \"Approvals\"\n", app.Screen);
				Assert.Contains("\"Dana Demo\"", app.Screen);
				app.Do("tap \u27F5");
				// The back arrow returns to the NavigationScreen once the approvals list has slid
				// away.
				app.Until(() => !app.Screen.Contains("Kim Keller"), 3000);
				Assert.IsType<NavigationScreen>(HomeScreen.Instance.CurrentScreen);
			}
		}

		[Fact]
		public void StylesApplyServerSheetCacheImagesAndFollowRotation()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				// The logo named in the server's sheet is downloaded once into the persistent
				// cache, and the style value becomes that path relative to FileUtilities.Library.
				string logo = (string)MobileApp.StyleManager.Get("Logo", "Image");
				Assert.Equal("Caches/Persistent/Server/rest/files/logo.png", logo);
				Assert.True(File.Exists(System.IO.Path.Combine(FileUtilities.Library, logo)));
				Assert.Equal(1, app.Requests("rest/files/logo.png"));

				// Children 4 and 0 of the home layout are read as the toolbar and the title bar,
				// and each carries its sheet's background colour.
				Android.Views.View toolbar = HomeScreen.Instance.Layout.GetChildAt(4);
				Assert.Equal(new Color(235, 242, 250), ((ColorDrawable)toolbar.Background).Color);
				Android.Views.View titleBar = HomeScreen.Instance.Layout.GetChildAt(0);
				Assert.Equal(new Color(0, 102, 204), ((ColorDrawable)titleBar.Background).Color);

				// A ScreenLandscape rule is added so that rotating shows the logo as the window
				// background; rotating back restores a white ColorDrawable.
				MobileApp.StyleManager.Parse("ScreenLandscape { BackgroundColor: 1,2,3; BackgroundImage: " + logo + "; }");
				Assert.Contains("(landscape)", app.Do("rotate"));
				Assert.IsType<BitmapDrawable>(WindowBackground());
				app.Do("rotate");
				Assert.Equal(new Color(255, 255, 255), ((ColorDrawable)WindowBackground()).Color);
			}
		}

		/// <summary>
		/// Reads Window's non-public BackgroundDrawable property by reflection to see what the
		/// rotation set on the home screen's window.
		/// </summary>
		static Drawable WindowBackground()
		{
			return (Drawable)typeof(Android.Views.Window).GetProperty("BackgroundDrawable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(HomeScreen.Instance.Window);
		}

		[Fact]
		public void LanguageFollowsLocaleWithKeyFallback()
		{
			using (AppSession app = new AppSession())
			{
				// LanguageCode follows the device locale, mapped onto the app's codes: English
				// gives EN-CA, French FR-CA, US Spanish ES-US and German just DE. Initialize must
				// be called again after each locale change.
				Assert.Equal("EN-CA", MobileApp.LanguageManager.LanguageCode);
				HomeScreen.Instance.Resources.Configuration.Locale = new Java.Util.Locale("fr", "FR");
				MobileApp.LanguageManager.Initialize();
				Assert.Equal("FR-CA", MobileApp.LanguageManager.LanguageCode);
				HomeScreen.Instance.Resources.Configuration.Locale = new Java.Util.Locale("es", "US");
				MobileApp.LanguageManager.Initialize();
				Assert.Equal("ES-US", MobileApp.LanguageManager.LanguageCode);
				HomeScreen.Instance.Resources.Configuration.Locale = new Java.Util.Locale("de", "DE");
				MobileApp.LanguageManager.Initialize();
				Assert.Equal("DE", MobileApp.LanguageManager.LanguageCode);
				// Under DE, a key still gives its English text. "Please Select" and an unknown key
				// both come back exactly as given.
				Assert.Equal("Access Code", MobileApp.LanguageManager.Get("register.accessCode"));
				Assert.Equal("Please Select", MobileApp.LanguageManager.Get("Please Select"));
				Assert.Equal("no.such key", MobileApp.LanguageManager.Get("no.such key"));
				// The screen already shown keeps its Register button text.
				Assert.Contains("Button \"Register\"", app.Screen);
			}
		}

		[Fact]
		public void UtilitiesServeTheirCallers()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				// Dates round-trip through the app's yyyy-MM-dd format and through epoch
				// milliseconds. EpochToDate returns UTC, hence ToLocalTime before the comparison.
				DateTime day = DateUtilities.ToDate("2025-06-16");
				Assert.Equal("2025-06-16", DateUtilities.ToString(day));
				Assert.Equal(day, DateUtilities.EpochToDate(day.DateToEpoch()).ToLocalTime());

				// The style sheet read through FileUtilities starts with a comment, and
				// registration wrote the additional sheet into the persistent cache.
				Assert.StartsWith("/*", FileUtilities.ReadText(CoreGlobals.Styles));
				Assert.True(FileUtilities.Exists("Caches/Persistent/App.Additional.style"));

				// Info with width 48 and height -1 scales the 96x32 logo to 48x16 and keeps its
				// aspect, yet the image's bytes still decode 96 pixels wide. A missing file gives
				// a null Image.
				ImageReference logo = ImageUtilities.Info((string)MobileApp.StyleManager.Get("Logo", "Image"), 48, -1);
				Assert.Equal(new int[] { 48, 16 }, new int[] { logo.Width, logo.Height });
				Assert.Null(ImageUtilities.Info("Images/missing.png").Image);
				Assert.Equal(96, BitmapFactory.DecodeByteArray(ImageUtilities.GetBytes(logo.Image), 0, ImageUtilities.GetBytes(logo.Image).Length).Width);
				// A white 4x4 PNG is masked with a colour, and its centre pixel must come out in
				// exactly that colour.
				SKBitmap white = new SKBitmap(4, 4);
				white.Erase(SKColors.White);
				byte[] png = white.Encode(SKEncodedImageFormat.Png, 100).ToArray();
				Bitmap masked = ImageUtilities.ApplyMaskColor(BitmapFactory.DecodeByteArray(png, 0, png.Length), new Color(0, 128, 255));
				Assert.Equal(new SKColor(0, 128, 255), SKBitmap.Decode(ImageUtilities.GetBytes(masked)).GetPixel(2, 2));

				// Keys map onto the base URL, and the lov key ends in a slash so a list name can
				// be appended to it.
				Assert.Equal("http://localhost:5252/rest/app/home", MobileApp.UrlManager.Get("home"));
				Assert.Equal("http://localhost:5252/rest/lov/load/", MobileApp.UrlManager.Get("lov"));
			}
		}

		[Fact]
		public void LowMemoryDisposesHiddenScreensAndBackRebuildsThem()
		{
			using (AppSession app = new AppSession())
			{
				app.Home();
				// Opening Departments and then Sales gives three stack entries: home, Departments
				// and Sales.
				app.Open("Departments", "\"Support\"");
				app.Open("Sales", "Bay Bakery");
				Assert.Equal(3, HomeScreen.Instance.SubScreens.Count);

				// Low memory drops the fragments of the two hidden screens and keeps the visible
				// one's.
				app.Do("lowmemory");
				Assert.Null(HomeScreen.Instance.SubScreens[0].Fragment);
				Assert.Null(HomeScreen.Instance.SubScreens[1].Fragment);
				Assert.NotNull(HomeScreen.Instance.SubScreens[2].Fragment);
				int id = HomeScreen.Instance.SubScreens[1].Id;

				// Back has to rebuild Departments from its content address, so the entry gets a
				// new Id but keeps the same Content.
				app.Do("back");
				app.Until(() => app.Screen.Contains("\"Support\"") && !app.Screen.Contains("Bay Bakery"), 4000);
				Assert.DoesNotContain("Bay Bakery", app.Screen);
				Assert.Equal(2, HomeScreen.Instance.SubScreens.Count);
				Assert.NotEqual(id, HomeScreen.Instance.SubScreens[1].Id);
				Assert.Equal("rest/app/page/departments", HomeScreen.Instance.SubScreens[1].Content);

				// Quitting shuts the app down: Initialized turns false, and the database
				// connection taken earlier is left with a null Handle.
				SQLite.SQLiteConnection database = MobileApp.DatabaseManager.GetConnection();
				app.Do("quit");
				Assert.False(MobileApp.Initialized);
				Assert.Null(database.Handle);
			}
		}
	}
}
