// Stand-in for Mono.Android: Android.Graphics.Drawables (Drawable with bounds and colour filter, BitmapDrawable, ColorDrawable, GradientDrawable); drawing goes to SkiaSharp.
using System;
using System.IO;
using Android.Graphics;
using SkiaSharp;

namespace Android.Graphics.Drawables
{
	public abstract partial class Drawable : Java.Lang.Object
	{
		Rect bounds = new Rect();

		public static Drawable CreateFromStream(Stream @is, string srcName)
		{
			if (@is == null)
				return null;
			Bitmap bitmap = BitmapFactory.DecodeStream(@is);
			if (bitmap == null)
				return null;
			return new BitmapDrawable(bitmap);
		}

		public virtual int IntrinsicWidth { get { return -1; } }
		public virtual int IntrinsicHeight { get { return -1; } }

		internal Rect Bounds
		{
			get { return bounds; }
		}

		public void SetBounds(int left, int top, int right, int bottom)
		{
			bounds = new Rect(left, top, right, bottom);
		}

		internal ColorFilter ColorFilter { get; private set; }

		// The filter applies when the drawable is drawn.
		public void SetColorFilter(Color color, PorterDuff.Mode mode)
		{
			ColorFilter = new PorterDuffColorFilter(color, mode);
		}

		public abstract void Draw(Canvas canvas);

		internal SKPaint MakePaint()
		{
			SKPaint p = new SKPaint();
			p.IsAntialias = true;
			if (ColorFilter != null)
				p.ColorFilter = ColorFilter.ToSk();
			return p;
		}
	}

	public partial class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		/// <summary>
		/// The resources are ignored here, so the intrinsic size is always the bitmap's pixel size;
		/// Android scales it by their display density.
		/// </summary>
		public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) : this(bitmap)
		{
		}

		public Bitmap Bitmap { get; private set; }

		public override int IntrinsicWidth { get { return Bitmap != null ? Bitmap.Width : -1; } }
		public override int IntrinsicHeight { get { return Bitmap != null ? Bitmap.Height : -1; } }

		public override void Draw(Canvas canvas)
		{
			if (Bitmap == null)
				return;
			using (SKPaint p = MakePaint())
			using (SKImage image = SKImage.FromBitmap(Bitmap.Sk))
				canvas.Sk.DrawImage(image, new SKRect(0, 0, Bitmap.Width, Bitmap.Height), Bounds.ToSk(), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None), p);
			canvas.Sk.Flush();
		}
	}

	public partial class ColorDrawable : Drawable
	{
		public ColorDrawable()
		{
		}

		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }

		public override void Draw(Canvas canvas)
		{
			using (SKPaint p = MakePaint())
			{
				p.Color = Color.ToSk();
				canvas.Sk.DrawRect(Bounds.ToSk(), p);
			}
			canvas.Sk.Flush();
		}
	}

	public enum ShapeType
	{
		Rectangle = 0,
		Oval = 1,
		Line = 2,
		Ring = 3,
	}

	public partial class GradientDrawable : Drawable
	{
		public GradientDrawable()
		{
		}

		internal ShapeType Shape { get; private set; }
		internal Color Color { get; private set; }
		internal float CornerRadius { get; private set; }
		internal float[] CornerRadii { get; private set; }
		internal int StrokeWidth { get; private set; }
		internal Color StrokeColor { get; private set; }

		public void SetShape(ShapeType shape)
		{
			Shape = shape;
		}

		public void SetColor(int argb)
		{
			Color = new Color(argb);
		}

		public void SetCornerRadius(float radius)
		{
			CornerRadius = radius;
			CornerRadii = null;
		}

		public void SetCornerRadii(float[] radii)
		{
			if (radii != null && radii.Length < 8)
				throw new ArgumentException("radii[] needs 8 values");
			CornerRadii = radii;
		}

		public void SetStroke(int width, Color color)
		{
			StrokeWidth = width;
			StrokeColor = color;
		}

		public override void Draw(Canvas canvas)
		{
			SKRect r = Bounds.ToSk();
			using (SKPath path = new SKPath())
			{
				// Only Oval gets its own outline here; Line and Ring fall through to the rounded
				// rectangle, whereas Android draws a horizontal line and a ring for them.
				if (Shape == ShapeType.Oval)
					path.AddOval(r);
				else if (CornerRadii != null)
				{
					SKRoundRect rr = new SKRoundRect();
					rr.SetRectRadii(r, new SKPoint[] { new SKPoint(CornerRadii[0], CornerRadii[1]), new SKPoint(CornerRadii[2], CornerRadii[3]), new SKPoint(CornerRadii[4], CornerRadii[5]), new SKPoint(CornerRadii[6], CornerRadii[7]) });
					path.AddRoundRect(rr);
				}
				else
					path.AddRoundRect(r, CornerRadius, CornerRadius);
				using (SKPaint p = MakePaint())
				{
					p.Style = SKPaintStyle.Fill;
					p.Color = Color.ToSk();
					canvas.Sk.DrawPath(path, p);
					if (StrokeWidth > 0)
					{
						p.Style = SKPaintStyle.Stroke;
						p.StrokeWidth = StrokeWidth;
						p.Color = StrokeColor.ToSk();
						canvas.Sk.DrawPath(path, p);
					}
				}
			}
			canvas.Sk.Flush();
		}
	}
}
