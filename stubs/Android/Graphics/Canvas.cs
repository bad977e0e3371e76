// Stand-in for Mono.Android: Android.Graphics.Canvas, Paint, PorterDuff, colour filters, Rect (drawing goes to SkiaSharp).
using System;
using SkiaSharp;

namespace Android.Graphics
{
	public partial class Canvas : Java.Lang.Object
	{
		internal readonly SKCanvas Sk;
		readonly Bitmap bitmap;

		public Canvas(Bitmap bitmap)
		{
			this.bitmap = bitmap;
			Sk = new SKCanvas(bitmap.Sk);
		}

		public int Width { get { return bitmap.Width; } }
		public int Height { get { return bitmap.Height; } }
	}

	public partial class Paint : Java.Lang.Object
	{
		public Paint()
		{
			TextSize = 12;
		}

		/// <summary>
		/// Typeface and TextSize are internal here, so app code cannot set them as it can on
		/// Android's Paint.
		/// </summary>
		internal Typeface Typeface { get; set; }
		internal float TextSize { get; set; }

		SKFont ToSkFont()
		{
			return new SKFont(Typeface != null && Typeface.Sk != null ? Typeface.Sk : SKTypeface.Default, TextSize);
		}

		// The text's bounds measured with the paint's typeface and size, relative to its origin on the baseline.
		public void GetTextBounds(string text, int start, int end, Rect bounds)
		{
			using (SKFont font = ToSkFont())
			{
				SKRect r;
				font.MeasureText(text.Substring(start, end - start), out r);
				bounds.Set((int)Math.Floor(r.Left), (int)Math.Floor(r.Top), (int)Math.Ceiling(r.Right), (int)Math.Ceiling(r.Bottom));
			}
		}
	}

	public partial class PorterDuff : Java.Lang.Object
	{
		public enum Mode
		{
			Clear,
			Src,
			Dst,
			SrcOver,
			DstOver,
			SrcIn,
			DstIn,
			SrcOut,
			DstOut,
			SrcAtop,
			DstAtop,
			Xor,
			Darken,
			Lighten,
			Multiply,
			Screen,
			Add,
			Overlay,
		}

		internal static SKBlendMode ToSk(Mode mode)
		{
			switch (mode)
			{
				case Mode.Clear: return SKBlendMode.Clear;
				case Mode.Src: return SKBlendMode.Src;
				case Mode.Dst: return SKBlendMode.Dst;
				case Mode.SrcOver: return SKBlendMode.SrcOver;
				case Mode.DstOver: return SKBlendMode.DstOver;
				case Mode.SrcIn: return SKBlendMode.SrcIn;
				case Mode.DstIn: return SKBlendMode.DstIn;
				case Mode.SrcOut: return SKBlendMode.SrcOut;
				case Mode.DstOut: return SKBlendMode.DstOut;
				case Mode.SrcAtop: return SKBlendMode.SrcATop;
				case Mode.DstAtop: return SKBlendMode.DstATop;
				case Mode.Xor: return SKBlendMode.Xor;
				case Mode.Darken: return SKBlendMode.Darken;
				case Mode.Lighten: return SKBlendMode.Lighten;
				// Android's PorterDuff MULTIPLY is Skia's Modulate (Sa*Da, Sc*Dc).
				case Mode.Multiply: return SKBlendMode.Modulate;
				case Mode.Screen: return SKBlendMode.Screen;
				case Mode.Add: return SKBlendMode.Plus;
				case Mode.Overlay: return SKBlendMode.Overlay;
			}
			return SKBlendMode.SrcOver;
		}
	}

	internal partial class ColorFilter : Java.Lang.Object
	{
		internal virtual SKColorFilter ToSk()
		{
			return null;
		}
	}

	internal partial class PorterDuffColorFilter : ColorFilter
	{
		readonly Color color;
		readonly PorterDuff.Mode mode;

		public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
		{
			this.color = color;
			this.mode = mode;
		}

		internal override SKColorFilter ToSk()
		{
			return SKColorFilter.CreateBlendMode(color.ToSk(), PorterDuff.ToSk(mode));
		}
	}

	public partial class Rect : Java.Lang.Object
	{
		public Rect()
		{
		}

		public Rect(int left, int top, int right, int bottom)
		{
			Set(left, top, right, bottom);
		}

		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Width()
		{
			return Right - Left;
		}

		public int Height()
		{
			return Bottom - Top;
		}

		internal SKRect ToSk()
		{
			return new SKRect(Left, Top, Right, Bottom);
		}
	}

	public partial struct Color
	{
		internal SKColor ToSk()
		{
			return new SKColor(R, G, B, A);
		}
	}
}
