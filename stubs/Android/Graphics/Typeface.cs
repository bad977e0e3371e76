// Stand-in for Mono.Android: Android.Graphics.Typeface (family/asset fonts loaded through SkiaSharp) and TypefaceStyle.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}

	public partial class Typeface : Java.Lang.Object
	{
		internal SKTypeface Sk;

		Typeface(string familyName, TypefaceStyle style, SKTypeface sk)
		{
			FamilyName = familyName;
			Style = style;
			Sk = sk;
		}

		internal string FamilyName { get; private set; }

		internal TypefaceStyle Style { get; private set; }

		public static readonly Typeface Default = new Typeface("sans-serif", TypefaceStyle.Normal, SKTypeface.Default);

		static SKFontStyle ToSk(TypefaceStyle style)
		{
			switch (style)
			{
				case TypefaceStyle.Bold: return SKFontStyle.Bold;
				case TypefaceStyle.Italic: return SKFontStyle.Italic;
				case TypefaceStyle.BoldItalic: return SKFontStyle.BoldItalic;
			}
			return SKFontStyle.Normal;
		}

		public static Typeface Create(string familyName, TypefaceStyle style)
		{
			SKTypeface sk = SKTypeface.FromFamilyName(familyName, ToSk(style)) ?? SKTypeface.Default;
			return new Typeface(familyName, style, sk);
		}

		public static Typeface Create(Typeface family, TypefaceStyle style)
		{
			if (family == null)
				family = Default;
			// An asset font keeps its own glyphs; the style is recorded as Android does for a synthetic style.
			if (family.FamilyName != null && family.FamilyName.StartsWith("asset:"))
				return new Typeface(family.FamilyName, style, family.Sk);
			return Create(family.FamilyName, style);
		}

		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
		{
			Stream s;
			try
			{
				s = mgr.Open(path);
			}
			catch (Exception)
			{
				// Android throws a RuntimeException here; this stub throws FileNotFoundException,
				// and InvalidOperationException below when SkiaSharp cannot load the font.
				throw new FileNotFoundException("Font asset not found " + path);
			}
			using (s)
			{
				MemoryStream ms = new MemoryStream();
				s.CopyTo(ms);
				ms.Position = 0;
				SKTypeface sk = SKTypeface.FromStream(ms);
				if (sk == null)
					throw new InvalidOperationException("native typeface cannot be made");
				return new Typeface("asset:" + path, TypefaceStyle.Normal, sk);
			}
		}
	}
}
