// Stand-in for Mono.Android: Android.Views.ViewGroup (children, touch dispatch without geometry, LayoutParams families).
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
	public partial class ViewGroup : View, IViewParent
	{
		internal readonly List<View> Children = new List<View>();

		// The child that took the current gesture's ACTION_DOWN.
		View touchTarget;

		public ViewGroup(Context context) : base(context)
		{
		}

		public ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		IViewParent IViewParent.Parent { get { return Parent; } }

		public int ChildCount { get { return Children.Count; } }

		public View GetChildAt(int index)
		{
			if (index < 0 || index >= Children.Count)
				return null;
			return Children[index];
		}

		public int IndexOfChild(View child)
		{
			return Children.IndexOf(child);
		}

		public virtual void AddView(View child)
		{
			AddView(child, -1);
		}

		public virtual void AddView(View child, int index)
		{
			if (child == null)
				throw new ArgumentException("Cannot add a null child view to a ViewGroup");
			ViewGroup.LayoutParams p = child.LayoutParameters;
			if (p == null)
				p = GenerateDefaultLayoutParams();
			AddView(child, index, p);
		}

		public virtual void AddView(View child, LayoutParams @params)
		{
			AddView(child, -1, @params);
		}

		public virtual void AddView(View child, int index, LayoutParams @params)
		{
			if (child == null)
				throw new ArgumentException("Cannot add a null child view to a ViewGroup");
			if (child.ParentGroup != null)
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			if (!CheckLayoutParams(@params))
				@params = GenerateLayoutParams(@params);
			child.LayoutParameters = @params;
			if (index < 0)
				Children.Add(child);
			else if (index > Children.Count)
				throw new IndexOutOfRangeException("index=" + index + " count=" + Children.Count);
			else
				Children.Insert(index, child);
			child.ParentGroup = this;
		}

		protected virtual LayoutParams GenerateDefaultLayoutParams()
		{
			return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
		}

		// Params of another layout family are converted on AddView, as Android does.
		protected virtual bool CheckLayoutParams(LayoutParams p)
		{
			return p != null;
		}

		protected virtual LayoutParams GenerateLayoutParams(LayoutParams p)
		{
			if (p == null)
				throw new ArgumentException("Cannot add a view with null layout params");
			return p;
		}

		public virtual void RemoveView(View view)
		{
			if (view == null)
				return;
			int index = Children.IndexOf(view);
			if (index >= 0)
				RemoveViewAt(index);
		}

		void RemoveViewAt(int index)
		{
			View v = Children[index];
			Children.RemoveAt(index);
			Detach(v);
		}

		public virtual void RemoveAllViews()
		{
			List<View> old = new List<View>(Children);
			Children.Clear();
			foreach (View v in old)
				Detach(v);
		}

		void Detach(View v)
		{
			v.ParentGroup = null;
			if (touchTarget == v)
				touchTarget = null;
			View f = v.FindFocus();
			if (f != null)
				f.ClearFocus();
		}

		internal void BringChildToFront(View child)
		{
			if (Children.Remove(child))
				Children.Add(child);
		}

		internal override View FindFocus()
		{
			View self = base.FindFocus();
			if (self != null)
				return self;
			foreach (View c in Children)
			{
				View f = c.FindFocus();
				if (f != null)
					return f;
			}
			return null;
		}

		public virtual bool OnInterceptTouchEvent(MotionEvent ev)
		{
			return false;
		}

		// No layout runs, so there is no geometry to hit-test: a touch point is taken to lie on every
		// visible container and on every visible view that fills its parent (MatchParent both ways)
		// (a tap by the device names its view: then only the views on the path to it count); a view of
		// set width placed from the left edge counts only across its width.
		// Children are offered the ACTION_DOWN topmost first; the one that consumes it receives the
		// rest of the gesture, unless OnInterceptTouchEvent takes it over (the child then gets
		// ACTION_CANCEL).
		public override bool DispatchTouchEvent(MotionEvent e)
		{
			if (Visibility != ViewStates.Visible)
				return false;
			if (e.Action == MotionEventActions.Down)
				touchTarget = null;
			bool intercepted = OnInterceptTouchEvent(e);
			bool handled;
			if (e.Action == MotionEventActions.Down)
			{
				HitChild = null;
				for (int i = Children.Count - 1; i >= 0; i--)
				{
					View child = Children[i];
					if (child.Visibility != ViewStates.Visible || !UnderPoint(child, e.GetX()))
						continue;
					if (HitChild == null)
						HitChild = child;
					if (intercepted)
						break;
					if (child.DispatchTouchEvent(e))
					{
						touchTarget = child;
						break;
					}
				}
			}
			if (touchTarget == null)
				handled = base.DispatchTouchEvent(e);
			else if (intercepted)
			{
				View t = touchTarget;
				touchTarget = null;
				MotionEvent cancel = MotionEvent.Obtain(e.DownTime, e.EventTime, MotionEventActions.Cancel, e.GetX(), e.GetY(), 0);
				t.DispatchTouchEvent(cancel);
				handled = true;
			}
			else
				handled = touchTarget.DispatchTouchEvent(e);
			if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
				touchTarget = null;
			return handled;
		}

		// The topmost child under the current gesture's ACTION_DOWN, whether or not it took the gesture.
		internal View HitChild { get; private set; }

		static bool UnderPoint(View child, float x)
		{
			// A tap from the device goes to one view: only the views on its path are under the point.
			HashSet<View> path = ViewTree.TouchPath;
			if (path != null)
				return path.Contains(child);
			LayoutParams p = child.LayoutParameters;
			// The one piece of geometry known without layout: a view of a set pixel width placed from
			// its parent's left edge (as a slid-out panel is) spans its left margin plus translation.
			int[] rules = p is Android.Widget.RelativeLayout.LayoutParams ? ((Android.Widget.RelativeLayout.LayoutParams)p).GetRules() : null;
			bool fromLeft = p is Android.Widget.FrameLayout.LayoutParams || (rules != null
				&& rules[(int)Android.Widget.LayoutRules.AlignParentRight] == 0 && rules[(int)Android.Widget.LayoutRules.CenterHorizontal] == 0
				&& rules[(int)Android.Widget.LayoutRules.CenterInParent] == 0 && rules[(int)Android.Widget.LayoutRules.RightOf] == 0
				&& rules[(int)Android.Widget.LayoutRules.LeftOf] == 0 && rules[(int)Android.Widget.LayoutRules.AlignRight] == 0);
			if (fromLeft && p.Width >= 0)
			{
				float left = ((MarginLayoutParams)p).LeftMargin + child.TranslationX;
				return x >= left && x < left + p.Width;
			}
			if (child is ViewGroup)
				return true;
			return p != null && p.Width == LayoutParams.MatchParent && p.Height == LayoutParams.MatchParent;
		}

		public partial class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int FillParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public LayoutParams(LayoutParams source)
			{
				Width = source.Width;
				Height = source.Height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public partial class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams(int width, int height) : base(width, height)
			{
			}

			public MarginLayoutParams(LayoutParams source) : base(source)
			{
			}

			public MarginLayoutParams(MarginLayoutParams source) : base(source)
			{
				LeftMargin = source.LeftMargin;
				TopMargin = source.TopMargin;
				RightMargin = source.RightMargin;
				BottomMargin = source.BottomMargin;
			}

			public int LeftMargin { get; set; }
			public int TopMargin { get; set; }
			public int RightMargin { get; set; }
			public int BottomMargin { get; set; }

			public void SetMargins(int left, int top, int right, int bottom)
			{
				LeftMargin = left;
				TopMargin = top;
				RightMargin = right;
				BottomMargin = bottom;
			}
		}
	}
}
