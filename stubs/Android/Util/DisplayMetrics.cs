// Stand-in for Android.Util.DisplayMetrics and DisplayMetricsDensity: the device's screen size and density.
using System;

namespace Android.Util
{
	public partial class DisplayMetrics : Java.Lang.Object
	{
		public DisplayMetrics()
		{
			WidthPixels = 720;
			HeightPixels = 1280;
			Density = 2.0f;
			DensityDpi = DisplayMetricsDensity.Xhigh;
			ScaledDensity = 2.0f;
			Xdpi = 320f;
			Ydpi = 320f;
		}

		public int WidthPixels { get; set; }

		public int HeightPixels { get; set; }

		public float Density { get; set; }

		public DisplayMetricsDensity DensityDpi { get; set; }

		/// <summary>Density for text (sp); the device's font scale is 1.</summary>
		public float ScaledDensity { get; set; }

		public float Xdpi { get; set; }

		public float Ydpi { get; set; }
	}

	public enum DisplayMetricsDensity
	{
		Low = 120,
		Medium = 160,
		Tv = 213,
		High = 240,
		Xhigh = 320
	}
}
