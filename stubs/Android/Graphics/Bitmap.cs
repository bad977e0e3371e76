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
			// Quality is not range-checked here, where Android throws IllegalArgumentException for
			// values outside 0..100.
			using (SKImage image = SKImage.FromBitmap(Sk))
			using (SKData data = image.Encode(format.Format, quality))
			{
				if (data == null)
					return false;
				data.SaveTo(stream);
				return true;
			}
		}

	}

	public static partial class BitmapFactory
	{
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			if (data == null)
				return null;
			// A bad offset or length throws Array.Copy's ArgumentException here, where Android
			// throws ArrayIndexOutOfBoundsException.
			byte[] slice = new byte[length];
			Array.Copy(data, offset, slice, 0, length);
			return Decode(slice);
		}

		public static Bitmap DecodeStream(Stream @is)
		{
			if (@is == null)
				return null;
			MemoryStream ms = new MemoryStream();
			@is.CopyTo(ms);
			return Decode(ms.ToArray());
		}

		// Returns null when the bytes are not an image, as Android does.
		static Bitmap Decode(byte[] bytes)
		{
			using (SKCodec codec = SKCodec.Create(new SKMemoryStream(bytes)))
			{
				if (codec == null)
					return null;
				SKBitmap sk = SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Premul));
				return sk == null ? null : new Bitmap(sk);
			}
		}
	}
}
