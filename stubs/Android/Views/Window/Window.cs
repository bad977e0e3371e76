// Stand-in for Android.Views.Window: the window of an activity or dialog; it holds the decor view around the
// content view and remembers the background and size the app gives it (nothing is drawn).
using System;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Views
{
	public partial class Window : Java.Lang.Object
	{
		readonly DecorView decor;

		internal Window(Context context, Android.App.Activity activity)
		{
			Context = context;
			decor = new DecorView(context, activity);
		}

		public Context Context { get; private set; }

		/// <summary>The view the window holds (the decor view, parent of the content view).</summary>
		internal ViewGroup Decor
		{
			get { return decor; }
		}

		/// <summary>The content view given by SetContentView, or null.</summary>
		internal View Content
		{
			get { return decor.ChildCount > 0 ? decor.GetChildAt(0) : null; }
		}

		internal void SetContentView(View view)
		{
			decor.RemoveAllViews();
			if (view != null)
			{
				if (view.Parent is ViewGroup)
					((ViewGroup)view.Parent).RemoveView(view);
				decor.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
			}
		}

		internal Drawable BackgroundDrawable { get; private set; }

		internal int LayoutWidth { get; private set; } = ViewGroup.LayoutParams.MatchParent;

		internal int LayoutHeight { get; private set; } = ViewGroup.LayoutParams.MatchParent;

		internal WindowFeatures Features { get; private set; }

		public void SetBackgroundDrawable(Drawable drawable)
		{
			BackgroundDrawable = drawable;
		}

		public void SetLayout(int width, int height)
		{
			LayoutWidth = width;
			LayoutHeight = height;
		}

		public bool RequestFeature(WindowFeatures featureId)
		{
			Features |= featureId;
			return true;
		}

		/// <summary>The root of the window's views: touches nobody consumes go to the activity's OnTouchEvent, as on Android.</summary>
		sealed class DecorView : ViewGroup
		{
			readonly Android.App.Activity activity;

			public DecorView(Context context, Android.App.Activity activity) : base(context)
			{
				this.activity = activity;
			}

			public override bool DispatchTouchEvent(MotionEvent e)
			{
				if (base.DispatchTouchEvent(e))
					return true;
				return activity != null && activity.OnTouchEvent(e);
			}
		}
	}

	public enum WindowFeatures
	{
		NoTitle = 1
	}
}
