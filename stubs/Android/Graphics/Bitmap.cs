// Stand-in for Mono.Android: Android.Graphics.Bitmap and BitmapFactory, backed by SkiaSharp bitmaps.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public sealed partial class Bitmap : Java.Lang.Object
	{
		internal SKBitmap Sk;

		internal Bitmap(SKBitmap sk)
		{
			Sk = sk;
		}

		public int Width { get { return Sk.Width; } }
		public int Height { get { return Sk.Height; } }

		public sealed partial class Config : Java.Lang.Object
		{
			internal readonly SKColorType ColorType;
			readonly string name;

			Config(string name, SKColorType colorType)
			{
				this.name = name;
				ColorType = colorType;
			}

			public static readonly Config Argb8888 = new Config("ARGB_8888", SKColorType.Rgba8888);
			public static readonly Config Rgb565 = new Config("RGB_565", SKColorType.Rgb565);
			public static readonly Config Alpha8 = new Config("ALPHA_8", SKColorType.Alpha8);

			public override string ToString()
			{
				return name;
			}
		}

		public sealed partial class CompressFormat : Java.Lang.Object
		{
			internal readonly SKEncodedImageFormat Format;
			readonly string name;

			CompressFormat(string name, SKEncodedImageFormat format)
			{
				this.name = name;
				Format = format;
			}

			public static readonly CompressFormat Png = new CompressFormat("PNG", SKEncodedImageFormat.Png);
			public static readonly CompressFormat Jpeg = new CompressFormat("JPEG", SKEncodedImageFormat.Jpeg);
			public static readonly CompressFormat Webp = new CompressFormat("WEBP", SKEncodedImageFormat.Webp);

			public override string ToString()
			{
				return name;
			}
		}

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			if (width <= 0 || height <= 0)
				throw new ArgumentException("width and height must be > 0");
			SKBitmap sk = new SKBitmap(new SKImageInfo(width, height, config.ColorType, SKAlphaType.Premul));
			sk.Erase(SKColors.Transparent);
			return new Bitmap(sk);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			if (dstWidth <= 0 || dstHeight <= 0)
				throw new ArgumentException("width and height must be > 0");
			SKBitmap sk = new SKBitmap(new SKImageInfo(dstWidth, dstHeight, src.Sk.ColorType, src.Sk.AlphaType));
			SKSamplingOptions sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest);
			src.Sk.ScalePixels(sk, sampling);
			return new Bitmap(sk);
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using (SKImage image = SKImage.FromBitmap(Sk))
			using (SKData data = image.Encode(format.Format, quality))
			{
				if (data == null)
					return false;
				data.SaveTo(stream);
				return true;
			}
		}

		public void Recycle()
		{
			IsRecycled = true;
		}

		public bool IsRecycled { get; private set; }
	}

	public static partial class BitmapFactory
	{
		public partial class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			return DecodeByteArray(data, offset, length, null);
		}

		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			if (data == null)
				return null;
			byte[] slice = new byte[length];
			Array.Copy(data, offset, slice, 0, length);
			return Decode(slice, opts);
		}

		public static Bitmap DecodeStream(Stream @is)
		{
			return DecodeStream(@is, null, null);
		}

		public static Bitmap DecodeStream(Stream @is, Rect outPadding, Options opts)
		{
			if (@is == null)
				return null;
			MemoryStream ms = new MemoryStream();
			@is.CopyTo(ms);
			return Decode(ms.ToArray(), opts);
		}

		static Bitmap Decode(byte[] bytes, Options opts)
		{
			using (SKCodec codec = SKCodec.Create(new SKMemoryStream(bytes)))
			{
				if (codec == null)
				{
					if (opts != null)
					{
						opts.OutWidth = -1;
						opts.OutHeight = -1;
					}
					return null;
				}
				int sample = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
				int w = codec.Info.Width;
				int h = codec.Info.Height;
				if (sample > 1)
				{
					w = Math.Max(1, w / sample);
					h = Math.Max(1, h / sample);
				}
				if (opts != null)
				{
					opts.OutWidth = w;
					opts.OutHeight = h;
					if (opts.InJustDecodeBounds)
						return null;
				}
				SKBitmap full = SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Premul));
				if (full == null)
					return null;
				if (sample > 1)
				{
					SKBitmap scaled = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Premul));
					full.ScalePixels(scaled, new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));
					full.Dispose();
					full = scaled;
				}
				return new Bitmap(full);
			}
		}
	}
}
