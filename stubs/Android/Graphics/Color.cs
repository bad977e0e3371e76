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

		public Color(int r, int g, int b, int a)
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

		public static Color Argb(int alpha, int red, int green, int blue)
		{
			return new Color(red, green, blue, alpha);
		}

		public static Color Rgb(int red, int green, int blue)
		{
			return new Color(red, green, blue);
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
				uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				if (hex.Length == 6)
					return new Color((int)(v | 0xff000000));
				if (hex.Length == 8)
					return new Color((int)v);
				throw new ArgumentException("Unknown color: " + colorString);
			}
			switch (s.ToLowerInvariant())
			{
				case "black": return Black;
				case "darkgray": return DarkGray;
				case "gray": return Gray;
				case "lightgray": return LightGray;
				case "white": return White;
				case "red": return Red;
				case "green": return Green;
				case "blue": return Blue;
				case "yellow": return Yellow;
				case "cyan": return Cyan;
				case "magenta": return Magenta;
				case "transparent": return Transparent;
			}
			throw new ArgumentException("Unknown color: " + colorString);
		}

		public static Color Black { get { return new Color(unchecked((int)0xff000000)); } }
		public static Color DarkGray { get { return new Color(unchecked((int)0xff444444)); } }
		public static Color Gray { get { return new Color(unchecked((int)0xff888888)); } }
		public static Color LightGray { get { return new Color(unchecked((int)0xffcccccc)); } }
		public static Color White { get { return new Color(unchecked((int)0xffffffff)); } }
		public static Color Red { get { return new Color(unchecked((int)0xffff0000)); } }
		public static Color Green { get { return new Color(unchecked((int)0xff00ff00)); } }
		public static Color Blue { get { return new Color(unchecked((int)0xff0000ff)); } }
		public static Color Yellow { get { return new Color(unchecked((int)0xffffff00)); } }
		public static Color Cyan { get { return new Color(unchecked((int)0xff00ffff)); } }
		public static Color Magenta { get { return new Color(unchecked((int)0xffff00ff)); } }
		public static Color Transparent { get { return new Color(0); } }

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
