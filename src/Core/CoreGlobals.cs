using System.Collections.Generic;
using System.Drawing;

namespace quanerel.Core
{
	/// <summary>
	/// Settings shared by the whole app; the platform's Globals derives from this class.
	/// </summary>
	public class CoreGlobals
	{
		/// <summary>
		/// The server used until registration stores the client's own address.
		/// </summary>
		public static readonly string DefaultBaseUrl = "http://localhost:5252/";

		public static readonly CachingMode DefaultCacheMode = CachingMode.None;
		public static readonly bool DefaultKeepAlive = true;

		/// <summary>
		/// Shows each screen's help overlay on its first run.
		/// </summary>
		public static readonly bool ShowHelp = true;

		/// <summary>
		/// Bundled style sheets, read from the assets.
		/// </summary>
		public static readonly string Styles = "Styles/Default.css";
		public static readonly string OSStyles = "Styles/Android.css";

		public static readonly Dictionary<string, string> ScreenIcons = new Dictionary<string, string>
		{
			{"NavigationScreen", "List"},
			{"SettingsScreen", "Cog"},
			{"ManagementScreen", "Briefcase"},
			{"HTMLScreen", "Globe"}
		};

		/// <summary>
		/// The screens of the home toolbar. The content is read on each use, so a base address
		/// stored at registration is followed.
		/// </summary>
		public static Dictionary<string, CoreSubScreenReference> CoreScreens
		{
			get
			{
				return new Dictionary<string, CoreSubScreenReference>
				{
					{"Home", new CoreSubScreenReference { Screen = "NavigationScreen", Content = MobileApp.UrlManager.Get("home") }},
					{"Settings", new CoreSubScreenReference { Screen = "SettingsScreen", Content = null }},
					{"Help", new CoreSubScreenReference { Screen = "HTMLScreen", Content = MobileApp.UrlManager.Get("help") }}
				};
			}
		}

		/// <summary>
		/// Milliseconds between session checks and between navigation count refreshes.
		/// </summary>
		public static readonly int SessionIntervalTime = 60000;
		public static readonly int CountsIntervalTime = 30000;

		/// <summary>
		/// Fetched into the cache after login.
		/// </summary>
		public static readonly List<string> PreCacheUrls = new List<string> { "rest/app/settings" };

		/// <summary>
		/// Animation lengths in seconds.
		/// </summary>
		public static readonly float ScreenTransitionDuration = 0.3f;
		public static readonly float OverlayToggleDuration = 0.2f;
		public static readonly float FlyOutMenuToggleDuration = 0.25f;

		public static readonly Size GridItemSize = new Size(100, 100);
		public static readonly int GridItemSpacing = 10;
	}
}
