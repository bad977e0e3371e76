/*
 * Builds a settings screen whose content is a fixed JSON item list holding one localized log-out
 * entry with the settings icon. The menu and back controls are switched off.
 */
using System.Collections.Generic;

using static quanerel.Core.MobileApp;
using quanerel.Core;

using Newtonsoft.Json.Linq;

namespace quanerel.norreVan.Screen
{
	public class SettingsScreen : NavigationScreen
	{
        public SettingsScreen() : this(null, null) {}
        public SettingsScreen(string content) : this(content, null) {}
        public SettingsScreen(string content, Dictionary<string, object> options) : base(null, options)
		{
            Text["title"] = LanguageManager.Get("settings.title");

			// Each item carries a display name, an icon and an action key. Here the one action is
			// "logout".
			ContentResponse = new JObject(
				new JProperty("items",
					new JArray(
						new JObject(
							new JProperty("name", LanguageManager.Get("settings.logOut")),
							new JProperty("glyphIcon", CoreGlobals.ScreenIcons["SettingsScreen"]),
							new JProperty("action", "logout")
						)
					)
				)
			);

			IncludeMenu = false;
			IncludeBack = false;
		}
	}
}
