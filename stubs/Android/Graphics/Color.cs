// Stand-in for Mono.Android: Android.Graphics.Color (an ARGB colour value with settable channels).
using System;
using System.Globalization;

namespace Android.Graphics
{
	public partial struct Color
	{
		public byte A { get; set; }
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }

		public Color(int argb)
		{
			A = (byte)((argb >> 24) & 0xff);
			R = (byte)((argb >> 16) & 0xff);
			G = (byte)((argb >> 8) & 0xff);
			B = (byte)(argb & 0xff);
		}

		public Color(int r, int g, int b) : this(r, g, b, 255)
		{
		}

		internal Color(int r, int g, int b, int a)
		{
			A = (byte)a;
			R = (byte)r;
			G = (byte)g;
			B = (byte)b;
		}

		public int ToArgb()
		{
			return (A << 24) | (R << 16) | (G << 8) | B;
		}

		// "#RRGGBB", "#AARRGGBB" or a colour name, as android.graphics.Color.parseColor.
		public static Color Parse(string colorString)
		{
			if (colorString == null)
				throw new ArgumentNullException(nameof(colorString));
			string s = colorString.Trim();
			if (s.StartsWith("#"))
			{
				string hex = s.Substring(1);
				// Bad hex text throws uint.Parse's FormatException or OverflowException here
				// rather than an IllegalArgumentException as on Android.
				uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				if (hex.Length == 6)
					return new Color((int)(v | 0xff000000));
				if (hex.Length == 8)
					return new Color((int)v);
				throw new ArgumentException("Unknown color: " + colorString);
			}
			Color named;
			// Only the twelve names below are known; Android also takes the grey spellings and
			// names such as aqua, navy and silver.
			if (Named.TryGetValue(s, out named))
				return named;
			throw new ArgumentException("Unknown color: " + colorString);
		}

		static readonly System.Collections.Generic.Dictionary<string, Color> Named = new System.Collections.Generic.Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
		{
			{ "black", new Color(unchecked((int)0xff000000)) },
			{ "darkgray", new Color(unchecked((int)0xff444444)) },
			{ "gray", new Color(unchecked((int)0xff888888)) },
			{ "lightgray", new Color(unchecked((int)0xffcccccc)) },
			{ "white", new Color(unchecked((int)0xffffffff)) },
			{ "red", new Color(unchecked((int)0xffff0000)) },
			{ "green", new Color(unchecked((int)0xff00ff00)) },
			{ "blue", new Color(unchecked((int)0xff0000ff)) },
			{ "yellow", new Color(unchecked((int)0xffffff00)) },
			{ "cyan", new Color(unchecked((int)0xff00ffff)) },
			{ "magenta", new Color(unchecked((int)0xffff00ff)) },
			{ "transparent", new Color(0) },
		};

		public static Color Black { get { return Named["black"]; } }
		public static Color Gray { get { return Named["gray"]; } }
		public static Color Transparent { get { return Named["transparent"]; } }

		public static implicit operator int(Color c)
		{
			return c.ToArgb();
		}

		public override string ToString()
		{
			return string.Format("Color [A={0}, R={1}, G={2}, B={3}]", A, R, G, B);
		}

		public override bool Equals(object obj)
		{
			return obj is Color && ((Color)obj).ToArgb() == ToArgb();
		}

		public override int GetHashCode()
		{
			return ToArgb();
		}

		public static bool operator ==(Color a, Color b)
		{
			return a.ToArgb() == b.ToArgb();
		}

		public static bool operator !=(Color a, Color b)
		{
			return a.ToArgb() != b.ToArgb();
		}
	}
}
