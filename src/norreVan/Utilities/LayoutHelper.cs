/*
 * Converts dp values to pixels using the static Density, and measures the bounds of a TextView's
 * text with its own paint.
 */
using System;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace quanerel.norreVan.Utilities
{
	public static class LayoutHelper
	{
		public static float Density = 1;
		public static int GetDP(this float value) {
			// At density 1.5, a value of 2.5 gives 3.75, which rounds up to 4.
			return (int)Math.Ceiling(value * Density);
		}
		public static System.Drawing.Size GetTextSize(TextView text) {
			Rect bounds = new Rect();
			text.Paint.GetTextBounds(text.Text, 0, text.Text.Length, bounds);
			return new System.Drawing.Size(bounds.Left + bounds.Width(),bounds.Bottom + bounds.Height());
		}
	}
}
