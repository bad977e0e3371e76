// Stand-in for Mono.Android: Android.Views.View (the view tree node, its properties, focus, touch/key/click events and animations; no layout or drawing).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views.Animations;

namespace Android.Views
{
	public partial class View : Java.Lang.Object
	{
		ViewStates visibility = ViewStates.Visible;
		Drawable background;
		ViewGroup.LayoutParams layoutParameters;
		bool clickable;
		bool focusable;
		bool focusableInTouchMode;
		bool focused;

		// The click in progress: set on ACTION_DOWN, lost when the finger moves beyond the touch slop.
		bool pressed;
		float downX;
		float downY;
		/// <summary>
		/// This is a fixed 8 pixels, whereas Android reads its touch slop from ViewConfiguration,
		/// scaled by the screen density.
		/// </summary>
		const float TouchSlop = 8f;

		Animation animation;
		Action animationEnd;

		EventHandler click;
		EventHandler<TouchEventArgs> touch;
		EventHandler<KeyEventArgs> keyPress;

		public View(Context context)
		{
			Context = context;
			Alpha = 1f;
		}

		public View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			Alpha = 1f;
		}

		public Context Context { get; private set; }

		public IViewParent Parent { get { return ParentGroup; } }

		internal ViewGroup ParentGroup { get; set; }

		public virtual int Id { get; set; }

		public virtual Java.Lang.Object Tag { get; set; }

		public virtual ViewStates Visibility
		{
			get { return visibility; }
			set { visibility = value; }
		}

		public virtual ViewGroup.LayoutParams LayoutParameters
		{
			get { return layoutParameters; }
			set { layoutParameters = value; }
		}

		public virtual float Alpha { get; set; }
		public virtual float TranslationX { get; set; }

		public OverScrollMode OverScrollMode { get; set; }
		public bool VerticalScrollBarEnabled { get; set; }

		#region Size (no layout runs, so measured and laid-out sizes stay 0)
		public int MeasuredWidth { get; private set; }
		public int MeasuredHeight { get; private set; }
		public int Width { get { return Right - Left; } }
		public int Height { get { return Bottom - Top; } }
		internal int Left { get; private set; }
		internal int Top { get; private set; }
		internal int Right { get; private set; }
		public int Bottom { get; private set; }
		internal int MinimumWidth { get; private set; }
		internal int MinimumHeight { get; private set; }

		public void SetMinimumWidth(int minWidth)
		{
			MinimumWidth = minWidth;
		}

		public void SetMinimumHeight(int minHeight)
		{
			MinimumHeight = minHeight;
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		/// <summary>
		/// This takes the larger of the minimum and the spec size in every mode. Android instead
		/// takes the spec size for AT_MOST and EXACTLY, even below the minimum, and takes the
		/// minimum for UNSPECIFIED.
		/// </summary>
		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			SetMeasuredDimension(Math.Max(MinimumWidth, MeasureSpec.GetSize(widthMeasureSpec)), Math.Max(MinimumHeight, MeasureSpec.GetSize(heightMeasureSpec)));
		}

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
		}

		/// <summary>
		/// This does nothing here, because the stub has no drawing; on Android it schedules a
		/// redraw.
		/// </summary>
		public void Invalidate()
		{
		}

		#endregion

		#region Padding
		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }

		public virtual void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
		}
		#endregion

		#region Background
		public virtual Drawable Background
		{
			get { return background; }
			set { background = value; }
		}

		public void SetBackgroundDrawable(Drawable d)
		{
			Background = d;
		}

		public virtual void SetBackgroundColor(Color color)
		{
			ColorDrawable cd = background as ColorDrawable;
			if (cd != null)
				cd.Color = color;
			else
				Background = new ColorDrawable(color);
		}
		#endregion

		#region Focus
		public bool Focusable
		{
			get { return focusable; }
			set
			{
				focusable = value;
				if (!value)
				{
					focusableInTouchMode = false;
					if (focused)
						ClearFocus();
				}
			}
		}

		public bool FocusableInTouchMode
		{
			get { return focusableInTouchMode; }
			set
			{
				focusableInTouchMode = value;
				if (value)
					focusable = true;
			}
		}

		internal bool IsFocused { get { return focused; } }

		// The device is always in touch mode, so a view takes focus only when focusable in touch mode.
		public bool RequestFocus()
		{
			if (!focusableInTouchMode || visibility != ViewStates.Visible)
				return false;
			if (focused)
				return true;
			View root = this;
			while (root.ParentGroup != null)
				root = root.ParentGroup;
			View old = root.FindFocus();
			if (old != null)
				old.focused = false;
			focused = true;
			return true;
		}

		public void ClearFocus()
		{
			focused = false;
		}

		// The focused view in this subtree (used by the activity's CurrentFocus).
		internal virtual View FindFocus()
		{
			return focused ? this : null;
		}
		#endregion

		#region Click, touch and keys
		public virtual bool Clickable
		{
			get { return clickable; }
			set { clickable = value; }
		}

		// Subscribing to Click makes the view clickable, as setOnClickListener does.
		public event EventHandler Click
		{
			add
			{
				click += value;
				Clickable = true;
			}
			remove { click -= value; }
		}

		public event EventHandler<TouchEventArgs> Touch
		{
			add { touch += value; }
			remove { touch -= value; }
		}

		public event EventHandler<KeyEventArgs> KeyPress
		{
			add { keyPress += value; }
			remove { keyPress -= value; }
		}

		internal bool HasClickHandlers { get { return click != null; } }
		internal bool HasTouchHandlers { get { return touch != null; } }
		internal bool HasKeyHandlers { get { return keyPress != null; } }

		public virtual bool PerformClick()
		{
			EventHandler h = click;
			if (h == null)
				return false;
			h(this, EventArgs.Empty);
			return true;
		}

		// Offers the event to the Touch handlers (consumed unless a handler sets Handled to false), then to OnTouchEvent.
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			EventHandler<TouchEventArgs> h = touch;
			if (h != null && visibility == ViewStates.Visible)
			{
				TouchEventArgs args = new TouchEventArgs(true, e);
				h(this, args);
				if (args.Handled)
					return true;
			}
			return OnTouchEvent(e);
		}

		// A clickable view consumes the gesture and clicks on ACTION_UP unless the finger moved away.
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			if (!Clickable)
				return false;
			switch (e.Action)
			{
				case MotionEventActions.Down:
					pressed = true;
					downX = e.GetX();
					downY = e.GetY();
					if (focusableInTouchMode)
						RequestFocus();
					break;
				case MotionEventActions.Move:
					if (Math.Abs(e.GetX() - downX) > TouchSlop || Math.Abs(e.GetY() - downY) > TouchSlop)
						pressed = false;
					break;
				case MotionEventActions.Up:
					if (pressed)
					{
						pressed = false;
						PerformClick();
					}
					break;
				case MotionEventActions.Cancel:
					pressed = false;
					break;
			}
			return true;
		}

		// Offers a key to the KeyPress handlers (consumed unless a handler sets Handled to false); no default key handling follows.
		internal bool DispatchKeyEvent(KeyEvent e)
		{
			EventHandler<KeyEventArgs> h = keyPress;
			if (h != null)
			{
				KeyEventArgs args = new KeyEventArgs(true, e.KeyCode, e);
				h(this, args);
				if (args.Handled)
					return true;
			}
			return false;
		}
		#endregion

		#region Looper
		public bool Post(Action action)
		{
			Looper.MainLooper.Post(action);
			return true;
		}
		#endregion

		#region Tree
		public void BringToFront()
		{
			if (ParentGroup != null)
				ParentGroup.BringChildToFront(this);
		}

		// One token a view tree (its window).
		sealed class WindowTokenBinder : Java.Lang.Object, IBinder
		{
		}

		WindowTokenBinder windowToken;

		/// <summary>
		/// Every view tree gets a token on first access, whether or not it is attached to a window.
		/// Android returns null for a view that is not attached.
		/// </summary>
		public IBinder WindowToken
		{
			get
			{
				View root = RootView;
				if (root.windowToken == null)
					root.windowToken = new WindowTokenBinder();
				return root.windowToken;
			}
		}

		internal View RootView
		{
			get
			{
				View v = this;
				while (v.ParentGroup != null)
					v = v.ParentGroup;
				return v;
			}
		}
		#endregion

		#region Animation
		internal Animation Animation { get { return animation; } }

		// The end state a FillAfter animation leaves drawn over the view's own properties (cleared with the animation).
		internal float? AnimationAlpha { get; set; }
		internal float? AnimationTranslationX { get; set; }
		internal float? AnimationTranslationY { get; set; }

		// Starts at once on the looper: AnimationStart now, the end state and AnimationEnd after the animation's duration.
		public void StartAnimation(Animation anim)
		{
			CancelAnimation();
			animation = anim;
			if (anim == null)
				return;
			Action end = null;
			end = () =>
			{
				if (animationEnd != end)
					return;
				animationEnd = null;
				anim.Finish(this);
			};
			animationEnd = end;
			anim.Start(this);
			Looper.MainLooper.PostDelayed(end, anim.TotalDuration);
		}

		/// <summary>
		/// On Android, clearAnimation ends a running animation and raises its AnimationEnd. Here
		/// the pending end is dropped silently, so AnimationEnd never fires, and StartAnimation
		/// replacing an animation does the same.
		/// </summary>
		public void ClearAnimation()
		{
			CancelAnimation();
			animation = null;
		}

		void CancelAnimation()
		{
			animationEnd = null;
			AnimationAlpha = null;
			AnimationTranslationX = null;
			AnimationTranslationY = null;
		}
		#endregion

		#region Event args
		public partial class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }
			public MotionEvent Event { get; private set; }
		}

		public partial class KeyEventArgs : EventArgs
		{
			public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
			{
				Handled = handled;
				KeyCode = keyCode;
				Event = e;
			}

			public bool Handled { get; set; }
			public Keycode KeyCode { get; private set; }
			public KeyEvent Event { get; private set; }
		}

		public static partial class MeasureSpec
		{
			const int ModeShift = 30;
			const int ModeMask = 0x3 << ModeShift;

			public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
			{
				return (size & ~ModeMask) | ((int)mode & ModeMask);
			}

			public static int GetSize(int measureSpec)
			{
				return measureSpec & ~ModeMask;
			}

			public static MeasureSpecMode GetMode(int measureSpec)
			{
				return (MeasureSpecMode)(measureSpec & ModeMask);
			}
		}
		#endregion
	}
}
