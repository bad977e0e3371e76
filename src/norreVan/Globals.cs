/*
 * Holds static settings for the norreVan layer on top of the inherited core globals: namespace
 * prefixes for screen and card types, and the splash logo size.
 */
using quanerel.Core;

namespace quanerel.norreVan
{
	/**
	 * @class quanerel.norreVan.Globals
	 */
	public class Globals : CoreGlobals
	{
		#region Class constants

		/// <summary>
		/// Each prefix ends with a dot, so a short type name can be appended directly.
		/// </summary>
		public static readonly string ScreenNSPrefix = "quanerel.norreVan." + "Screen" + ".";
		public static readonly string CardNSPrefix = "quanerel.norreVan." + "Card" + ".";

		/**
	 * SplashLogoWidth
	 * @property {float}
	 */
		public static readonly float SplashLogoWidth = 180;

		/**
		 * SplashLogoHeight
		 * @property {float}
		 */
		public static readonly float SplashLogoHeight = 100;

		#endregion
	}
}
