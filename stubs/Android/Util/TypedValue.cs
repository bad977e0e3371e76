// Stand-in for Android.Util.TypedValue: converts a dimension in a unit to pixels with the display metrics.
using System;

namespace Android.Util
{
	public partial class TypedValue : Java.Lang.Object
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
		{
			switch (unit)
			{
				case ComplexUnitType.Px:
					return value;
				case ComplexUnitType.Dip:
					return value * metrics.Density;
				case ComplexUnitType.Sp:
					return value * metrics.ScaledDensity;
				case ComplexUnitType.Pt:
					return value * metrics.Xdpi * (1.0f / 72);
				case ComplexUnitType.In:
					return value * metrics.Xdpi;
				case ComplexUnitType.Mm:
					return value * metrics.Xdpi * (1.0f / 25.4f);
				default:
					return 0;
			}
		}
	}
}
