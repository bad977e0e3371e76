/*
 * Picks a supported language code from the Android device locale and looks up localized text in
 * the app's string resources, falling back to the key itself when no text is found.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace quanerel.Core.Managers
{
	public class LanguageManager
	{
		public string LanguageCode { get; set; }

		private readonly string[] ValidLanguageCodes = new string[] { "EN-CA", "EN-US", "ES-US", "FR-CA" };

		public LanguageManager()
		{
			Initialize();
		}

		public void Initialize()
		{
			// default to Canadian English
			LanguageCode = "EN";
			string LanguageSubCode = "CA";

			// Android
			LanguageCode = MobileApp.MainScreen.Resources.Configuration.Locale.Language.ToUpper();
			LanguageSubCode = MobileApp.MainScreen.Resources.Configuration.Locale.Country.ToUpper();

			// An exact match such as EN-US is kept. Otherwise the first listed code starting with
			// the language wins, so a French locale in France becomes FR-CA, while an unlisted
			// language like DE stays bare.
			if (Array.IndexOf(ValidLanguageCodes, LanguageCode + "-" + LanguageSubCode) != -1)
			{
				LanguageCode += "-" + LanguageSubCode;
			}
			else
			{
				foreach (string s in ValidLanguageCodes)
				{
					if(s.StartsWith(LanguageCode))
					{
						LanguageCode = s;
						return;
					}
				}
			}
		}

		public void Dispose()
		{
			
		}

		public string Get(string key)
		{
			string value = "";

			// Spaces become underscores in the resource name, so the key "Log In" is looked up as
			// Log_In.
			int resourceId = MobileApp.MainScreen.Resources.GetIdentifier(key.Replace(' ', '_'), "string", MobileApp.MainScreen.PackageName);

			if (resourceId != 0)
			{
				value = MobileApp.MainScreen.GetString(resourceId);
			}

			if (value == null || value == "")
			{
				value = key;
			}

			return value;
		}
	}
}
