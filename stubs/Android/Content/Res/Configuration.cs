// Stand-in for Android.Content.Res.Configuration: the device settings the app reads (orientation, locale).
using System;

namespace Android.Content.Res
{
	public partial class Configuration : Java.Lang.Object
	{
		public Configuration()
		{
			// Android's new Configuration leaves orientation undefined; this stub starts portrait,
			// in en-CA.
			Orientation = Orientation.Portrait;
			Locale = new Java.Util.Locale("en", "CA");
		}

		public Configuration(Configuration o)
		{
			Orientation = o.Orientation;
			Locale = o.Locale;
		}

		public Orientation Orientation { get; set; }

		public Java.Util.Locale Locale { get; set; }
	}

	public enum Orientation
	{
		Undefined = 0,
		Portrait = 1,
		Landscape = 2
	}
}
