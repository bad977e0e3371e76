using System.Collections.Generic;

using Android.Content;
using Android.Net;

using quanerel.Core.DataSources;
using quanerel.Core.Managers;
using quanerel.norreVan.Screen;

namespace quanerel.Core
{
	/// <summary>
	/// The app's shared state: the managers, the keys of the registered client and the signed-in
	/// session, and the main screen that hosts everything.
	/// </summary>
	public static class MobileApp
	{
		public static DatabaseManager DatabaseManager;
		public static UrlManager UrlManager;
		public static LanguageManager LanguageManager;
		public static StyleManager StyleManager;
		public static AuthenticationManager AuthenticationManager;
		public static RequestManager RequestManager;
		public static LovManager LovManager;

		public static HomeScreen MainScreen;

		public static string ApiKey;
		public static string SessionKey;
		public static Dictionary<string, object> UserDetails;
		public static string DateFormat;
		public static string DeviceAge;
		public static int ViewIDs = 0;
		public static bool Initialized = false;

		/// <summary>
		/// Each manager reads what the ones before it set up: the database first, then the stored
		/// API key, the URLs, the language, the styles and the rest.
		/// </summary>
		public static void Initialize()
		{
			DatabaseManager = new DatabaseManager();
			ApiKey = Properties.GetString("API KEY");
			UrlManager = new UrlManager();
			LanguageManager = new LanguageManager();
			StyleManager = new StyleManager();
			AuthenticationManager = new AuthenticationManager();
			RequestManager = new RequestManager();
			LovManager = new LovManager();

			Initialized = true;
		}

		public static void Dispose()
		{
			Initialized = false;

			if (LovManager != null) LovManager.Dispose();
			if (RequestManager != null) RequestManager.Dispose();
			if (AuthenticationManager != null) AuthenticationManager.Dispose();
			if (StyleManager != null) StyleManager.Dispose();
			if (LanguageManager != null) LanguageManager.Dispose();
			if (UrlManager != null) UrlManager.Dispose();
			if (DatabaseManager != null) DatabaseManager.Dispose();
		}

		public static bool NetworkConnected()
		{
			ConnectivityManager connectivityManager = (ConnectivityManager) MainScreen.GetSystemService(Context.ConnectivityService);
			NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;

			return networkInfo != null && networkInfo.IsConnected;
		}
	}
}
