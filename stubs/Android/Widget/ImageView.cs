// Stand-in for Mono.Android: Android.Widget.ImageView (+ScaleType) and ProgressBar.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
	public partial class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}

		public Drawable Drawable { get; private set; }

		public virtual void SetImageDrawable(Drawable drawable)
		{
			Drawable = drawable;
		}

		ScaleType scaleType = ScaleType.FitCenter;

		public void SetScaleType(ScaleType scaleType)
		{
			if (scaleType == null)
				throw new ArgumentNullException(nameof(scaleType));
			this.scaleType = scaleType;
		}

		public int MaxWidth { get; private set; } = int.MaxValue;
		public int MaxHeight { get; private set; } = int.MaxValue;

		public void SetMaxWidth(int maxWidth)
		{
			MaxWidth = maxWidth;
		}

		public void SetMaxHeight(int maxHeight)
		{
			MaxHeight = maxHeight;
		}

		public sealed partial class ScaleType : Java.Lang.Object
		{
			readonly string name;

			ScaleType(string name)
			{
				this.name = name;
			}

			public static readonly ScaleType Matrix = new ScaleType("MATRIX");
			public static readonly ScaleType FitXy = new ScaleType("FIT_XY");
			public static readonly ScaleType FitStart = new ScaleType("FIT_START");
			public static readonly ScaleType FitCenter = new ScaleType("FIT_CENTER");
			public static readonly ScaleType FitEnd = new ScaleType("FIT_END");
			public static readonly ScaleType Center = new ScaleType("CENTER");
			public static readonly ScaleType CenterCrop = new ScaleType("CENTER_CROP");
			public static readonly ScaleType CenterInside = new ScaleType("CENTER_INSIDE");

			public override string ToString()
			{
				return name;
			}
		}
	}

	public partial class ProgressBar : View
	{
		int progress;

		public ProgressBar(Context context) : base(context)
		{
			// A progress bar built in code is the indeterminate spinner.
			Indeterminate = true;
			Max = 100;
		}

		public bool Indeterminate { get; set; }

		public int Max { get; set; }

		public int Progress
		{
			get { return Indeterminate ? 0 : progress; }
			// The clamped value is stored even while indeterminate, unlike Android, where setting
			// Progress does nothing in that mode.
			set { progress = Math.Max(0, Math.Min(Max, value)); }
		}
	}
}
