// Stand-in for Mono.Android: Android.Widget adapter views (AdapterView, AbsListView, ListView, GridView) and adapters (IListAdapter, BaseAdapter); item views are made from the adapter when it is set and on NotifyDataSetChanged.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
	public partial interface IListAdapter
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
		bool AreAllItemsEnabled();
		bool IsEnabled(int position);
	}

	public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		// The adapter views showing this adapter.
		internal event Action DataSetChanged;

		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public virtual bool AreAllItemsEnabled()
		{
			return true;
		}

		public virtual bool IsEnabled(int position)
		{
			return true;
		}

		public virtual void NotifyDataSetChanged()
		{
			Action h = DataSetChanged;
			if (h != null)
				h();
		}
	}

	public abstract partial class AdapterView : ViewGroup
	{
		protected AdapterView(Context context) : base(context)
		{
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;

		internal bool HasItemClickHandlers { get { return ItemClick != null; } }

		internal bool PerformItemClick(View view, int position, long id)
		{
			EventHandler<ItemClickEventArgs> h = ItemClick;
			if (h == null)
				return false;
			h(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		public partial class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; private set; }
			public View View { get; private set; }
			public int Position { get; private set; }
			public long Id { get; private set; }
		}
	}

	public abstract partial class AbsListView : AdapterView
	{
		IListAdapter adapter;
		readonly List<View> itemViews = new List<View>();

		protected AbsListView(Context context) : base(context)
		{
		}

		public virtual IListAdapter Adapter
		{
			get { return adapter; }
			set
			{
				BaseAdapter old = adapter as BaseAdapter;
				if (old != null)
					old.DataSetChanged -= OnDataSetChanged;
				adapter = value;
				BaseAdapter ba = adapter as BaseAdapter;
				if (ba != null)
					ba.DataSetChanged += OnDataSetChanged;
				Populate(false);
			}
		}

		void OnDataSetChanged()
		{
			Populate(true);
		}

		// Makes the item views from the adapter; on a data change each position is offered its old view to reuse.
		void Populate(bool reuse)
		{
			List<View> old = new List<View>(itemViews);
			itemViews.Clear();
			RemoveAllViews();
			if (adapter == null)
				return;
			int count = adapter.Count;
			// Every position gets its view at once, however long the list is; Android's list makes
			// views only for the rows on screen and recycles them while scrolling.
			for (int i = 0; i < count; i++)
			{
				View convertView = reuse && i < old.Count ? old[i] : null;
				View v = adapter.GetView(i, convertView, this);
				if (v == null)
					throw new InvalidOperationException("Adapter.GetView returned null for position " + i);
				if (v.ParentGroup != null)
					throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
				ViewGroup.LayoutParams p = v.LayoutParameters ?? GenerateDefaultLayoutParams();
				base.AddView(v, -1, p);
				itemViews.Add(v);
			}
		}

		internal int PositionOf(View item)
		{
			return itemViews.IndexOf(item);
		}

		public int Count { get { return adapter != null ? adapter.Count : 0; } }

		public void SmoothScrollToPosition(int position)
		{
			// The position is set at once, clamped to the item range, and nothing moves; Android
			// animates the scroll instead. With no items, Count - 1 is -1 and the result is 0.
			FirstVisiblePosition = Math.Max(0, Math.Min(position, Count - 1));
		}

		internal int FirstVisiblePosition { get; private set; }

		// Item views come only from the adapter.
		public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
		{
			throw new NotSupportedException("addView(View, int, LayoutParams) is not supported in AdapterView");
		}

		public override void RemoveView(View view)
		{
			throw new NotSupportedException("removeView(View) is not supported in AdapterView");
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
			return new LayoutParams(p);
		}

		// A list takes the gesture (it scrolls) and clicks the item under a tap, as Android's does.
		View pressedItem;
		float downX;
		float downY;

		public override bool OnTouchEvent(MotionEvent e)
		{
			switch (e.Action)
			{
				case MotionEventActions.Down:
					pressedItem = HitChild;
					downX = e.GetX();
					downY = e.GetY();
					break;
				case MotionEventActions.Move:
					// A fixed 8-pixel move cancels the tap, where Android uses the device's touch
					// slop from ViewConfiguration, which scales with screen density.
					if (Math.Abs(e.GetX() - downX) > 8 || Math.Abs(e.GetY() - downY) > 8)
						pressedItem = null;
					break;
				case MotionEventActions.Up:
					View item = pressedItem;
					pressedItem = null;
					int position = item != null ? PositionOf(item) : -1;
					if (position >= 0 && adapter != null && adapter.IsEnabled(position))
						PerformItemClick(item, position, adapter.GetItemId(position));
					break;
				case MotionEventActions.Cancel:
					pressedItem = null;
					break;
			}
			return true;
		}

		public new partial class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int w, int h) : base(w, h)
			{
			}

			public LayoutParams(ViewGroup.LayoutParams source) : base(source)
			{
			}
		}
	}

	public partial class ListView : AbsListView
	{
		public ListView(Context context) : base(context)
		{
			DividerHeight = 1;
		}

		public Drawable Divider { get; set; }
		public int DividerHeight { get; set; }
		public bool ItemsCanFocus { get; set; }
	}

	public enum StretchMode
	{
		NoStretch = 0,
		StretchSpacing = 1,
		StretchColumnWidth = 2,
		StretchSpacingUniform = 3,
	}

	public partial class GridView : AbsListView
	{
		public const int AutoFit = -1;

		public GridView(Context context) : base(context)
		{
			NumColumns = 1;
			StretchMode = StretchMode.StretchColumnWidth;
		}

		public int NumColumns { get; set; }
		public StretchMode StretchMode { get; set; }
		public GravityFlags Gravity { get; private set; }
		public int ColumnWidth { get; private set; }
		public int VerticalSpacing { get; private set; }
		public int HorizontalSpacing { get; private set; }

		public void SetGravity(GravityFlags gravity)
		{
			Gravity = gravity;
		}

		public virtual void SetColumnWidth(int columnWidth)
		{
			ColumnWidth = columnWidth;
		}

		public virtual void SetVerticalSpacing(int verticalSpacing)
		{
			VerticalSpacing = verticalSpacing;
		}

		public virtual void SetHorizontalSpacing(int horizontalSpacing)
		{
			HorizontalSpacing = horizontalSpacing;
		}
	}
}
