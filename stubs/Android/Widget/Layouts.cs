// Stand-in for Mono.Android: the Android.Widget layouts (LinearLayout, RelativeLayout, FrameLayout, ScrollView, GridLayout, TableRow) and their LayoutParams; no layout pass runs.
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1,
	}

	public enum LayoutRules
	{
		LeftOf = 0,
		RightOf = 1,
		Above = 2,
		Below = 3,
		AlignBaseline = 4,
		AlignLeft = 5,
		AlignTop = 6,
		AlignRight = 7,
		AlignBottom = 8,
		AlignParentLeft = 9,
		AlignParentTop = 10,
		AlignParentRight = 11,
		AlignParentBottom = 12,
		CenterInParent = 13,
		CenterHorizontal = 14,
		CenterVertical = 15,
	}

	public partial class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public virtual Orientation Orientation { get; set; }

		public GravityFlags Gravity { get; private set; }

		public void SetGravity(GravityFlags gravity)
		{
			Gravity = gravity;
		}

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
		{
			if (Orientation == Orientation.Horizontal)
				return new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			return new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
		}

		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p)
		{
			return p is LayoutParams;
		}

		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p)
		{
			if (p is ViewGroup.MarginLayoutParams)
				return new LayoutParams((ViewGroup.MarginLayoutParams)p);
			return new LayoutParams(p);
		}

		public new partial class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
				Gravity = (GravityFlags)(-1);
			}

			public LayoutParams(int width, int height, float weight) : this(width, height)
			{
				Weight = weight;
			}

			public LayoutParams(ViewGroup.LayoutParams p) : base(p)
			{
				Gravity = (GravityFlags)(-1);
			}

			public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source)
			{
				Gravity = (GravityFlags)(-1);
			}

			public LayoutParams(LayoutParams source) : base((ViewGroup.MarginLayoutParams)source)
			{
				Weight = source.Weight;
				Gravity = source.Gravity;
			}

			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; }
		}
	}

	public partial class RelativeLayout : ViewGroup
	{
		public const int True = -1;

		public RelativeLayout(Context context) : base(context)
		{
		}

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
		{
			return new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
		}

		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p)
		{
			return p is LayoutParams;
		}

		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p)
		{
			if (p is ViewGroup.MarginLayoutParams)
				return new LayoutParams((ViewGroup.MarginLayoutParams)p);
			return new LayoutParams(p);
		}

		public new partial class LayoutParams : ViewGroup.MarginLayoutParams
		{
			readonly int[] rules = new int[16];

			public LayoutParams(int w, int h) : base(w, h)
			{
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
			}

			public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source)
			{
			}

			public LayoutParams(LayoutParams source) : base((ViewGroup.MarginLayoutParams)source)
			{
				Array.Copy(source.rules, rules, rules.Length);
			}

			public void AddRule(LayoutRules verb)
			{
				rules[(int)verb] = True;
			}

			public void AddRule(LayoutRules verb, int anchor)
			{
				rules[(int)verb] = anchor;
			}

			internal int[] GetRules()
			{
				return (int[])rules.Clone();
			}
		}
	}

	public partial class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
		{
			return new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
		}

		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p)
		{
			return p is LayoutParams;
		}

		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p)
		{
			if (p is ViewGroup.MarginLayoutParams)
				return new LayoutParams((ViewGroup.MarginLayoutParams)p);
			return new LayoutParams(p);
		}

		public new partial class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
				Gravity = (GravityFlags)(-1);
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
				Gravity = (GravityFlags)(-1);
			}

			public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source)
			{
				Gravity = (GravityFlags)(-1);
			}

			public GravityFlags Gravity { get; set; }
		}
	}

	// A ScrollView hosts one child; with no layout there is nothing to scroll, so the scroll position is only recorded.
	public partial class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context)
		{
		}

		public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
		{
			if (ChildCount > 0)
				throw new InvalidOperationException("ScrollView can host only one direct child");
			base.AddView(child, index, @params);
		}

		internal int ScrollX { get; private set; }
		internal int ScrollY { get; private set; }

		void ScrollTo(int x, int y)
		{
			ScrollX = Math.Max(0, x);
			ScrollY = Math.Max(0, y);
		}

		public void SmoothScrollTo(int x, int y)
		{
			// The position jumps at once and is clamped only at zero, not to the child's size;
			// Android's SmoothScrollTo animates and stops at the end of the content.
			ScrollTo(x, y);
		}

		// A scroll view takes the gesture when it has content to scroll.
		public override bool OnTouchEvent(MotionEvent e)
		{
			if (ChildCount == 0)
				return false;
			return true;
		}
	}

	public partial class GridLayout : ViewGroup
	{
		public GridLayout(Context context) : base(context)
		{
		}

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
		{
			return new LayoutParams();
		}

		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p)
		{
			return p is LayoutParams;
		}

		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p)
		{
			if (p is ViewGroup.MarginLayoutParams)
				return new LayoutParams((ViewGroup.MarginLayoutParams)p);
			return new LayoutParams(p);
		}

		public new partial class LayoutParams : ViewGroup.MarginLayoutParams
		{
			public LayoutParams() : base(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
			{
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
			}

			public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source)
			{
			}
		}
	}

	public partial class TableRow : LinearLayout
	{
		public TableRow(Context context) : base(context)
		{
			Orientation = Orientation.Horizontal;
		}

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
		{
			return new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
		}

		protected override bool CheckLayoutParams(ViewGroup.LayoutParams p)
		{
			return p is LayoutParams;
		}

		protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p)
		{
			if (p is ViewGroup.MarginLayoutParams)
				return new LayoutParams((ViewGroup.MarginLayoutParams)p);
			return new LayoutParams(p);
		}

		public new partial class LayoutParams : LinearLayout.LayoutParams
		{
			public LayoutParams(int w, int h) : base(w, h)
			{
			}

			public LayoutParams(int w, int h, float initWeight) : base(w, h, initWeight)
			{
			}

			public LayoutParams(ViewGroup.LayoutParams p) : base(p)
			{
			}

			public LayoutParams(ViewGroup.MarginLayoutParams source) : base(source)
			{
			}
		}
	}
}
