// Stand-in for Mono.Android: Android.Views.ViewTree, the device's helpers to print, find, tap, type into and swipe over the view tree (not an Android API).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Android.Webkit;
using Android.Widget;

namespace Android.Views
{
	internal static partial class ViewTree
	{
		// While the device taps a view: the views from the root down to it (the touch's hit path).
		[ThreadStatic]
		internal static HashSet<View> TouchPath;

		#region Print
		internal static void Print(View root, TextWriter w, List<View> numbered, int indent)
		{
			if (root == null || root.Visibility != ViewStates.Visible)
				return;
			numbered.Add(root);
			StringBuilder line = new StringBuilder();
			line.Append(' ', indent * 2);
			line.Append('[').Append(numbered.Count).Append("] ").Append(root.GetType().Name);
			string text = DisplayText(root);
			if (!string.IsNullOrEmpty(text))
				line.Append(' ').Append(Quote(text));
			TextView tv = root as TextView;
			if (tv != null && !string.IsNullOrEmpty(tv.Hint))
				line.Append(" hint=").Append(Quote(tv.Hint));
			CompoundButton cb = root as CompoundButton;
			if (cb != null && cb.Checked)
				line.Append(" checked");
			Android.Widget.DatePicker dp = root as Android.Widget.DatePicker;
			if (dp != null)
				line.Append(" min=").Append(FormatDay(dp.MinDate)).Append(" max=").Append(FormatDay(dp.MaxDate));
			ProgressBar pb = root as ProgressBar;
			if (pb != null && !pb.Indeterminate)
				line.Append(" progress=").Append(pb.Progress).Append('/').Append(pb.Max);
			if (root.IsFocused)
				line.Append(" focused");
			w.WriteLine(line.ToString());
			WebView web = root as WebView;
			if (web != null)
			{
				foreach ((string Url, string Label) link in web.Links)
					w.WriteLine(new string(' ', (indent + 1) * 2) + "link: " + link.Url + " " + Quote(link.Label));
			}
			ViewGroup group = root as ViewGroup;
			if (group != null)
			{
				foreach (View child in new List<View>(group.Children))
					Print(child, w, numbered, indent + 1);
			}
		}

		static string FormatDay(long millis)
		{
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(Math.Max(-62135596800000.0 + 2 * 86400000.0, Math.Min(253402300799000.0 - 2 * 86400000.0, millis))).ToLocalTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}

		// The text a view shows (a password field shows dots).
		static string DisplayText(View v)
		{
			TextView tv = v as TextView;
			if (tv != null)
				return tv.DisplayedText;
			return Text(v);
		}

		// The text a view holds, as FindByText matches it.
		static string Text(View v)
		{
			TextView tv = v as TextView;
			if (tv != null)
				return tv.Text;
			Android.Widget.DatePicker dp = v as Android.Widget.DatePicker;
			if (dp != null)
				return dp.DateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			WebView web = v as WebView;
			if (web != null)
				return web.PageText;
			return null;
		}

		static string Quote(string s)
		{
			return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t") + "\"";
		}
		#endregion

		#region Find
		internal static View FindByText(List<View> numbered, string text)
		{
			if (text == null)
				return null;
			foreach (View v in numbered)
				if (Text(v) == text || Hint(v) == text)
					return v;
			foreach (View v in numbered)
				if (string.Equals(Text(v), text, StringComparison.OrdinalIgnoreCase) || string.Equals(Hint(v), text, StringComparison.OrdinalIgnoreCase))
					return v;
			foreach (View v in numbered)
				if (Contains(Text(v), text) || Contains(Hint(v), text))
					return v;
			return null;
		}

		static string Hint(View v)
		{
			TextView tv = v as TextView;
			return tv != null ? tv.Hint : null;
		}

		static bool Contains(string s, string part)
		{
			return s != null && s.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
		}
		#endregion

		#region Tap
		static bool IsClickable(View v)
		{
			return v.Visibility == ViewStates.Visible && (v.Clickable || v.HasClickHandlers || v.HasTouchHandlers);
		}

		// From v upwards: the first view that is clickable, or that holds a clickable child (the topmost
		// one is tapped), or that is an item of a list or grid (its ItemClick is raised).
		internal static bool Tap(View v)
		{
			for (View cur = v; cur != null; cur = cur.ParentGroup)
			{
				if (IsClickable(cur) && !(cur is AbsListView))
					return TapView(cur);
				ViewGroup group = cur as ViewGroup;
				if (group != null && !(group is AbsListView))
				{
					for (int i = group.Children.Count - 1; i >= 0; i--)
					{
						View child = group.Children[i];
						if (IsClickable(child) && !(child is AbsListView))
							return TapView(child);
					}
				}
				AbsListView list = cur.ParentGroup as AbsListView;
				if (list != null && list.PositionOf(cur) >= 0)
					return TapView(cur);
			}
			return false;
		}

		// A tap is a touch down and up on the view, dispatched from the root along the path to it, so
		// the parents' dispatch, interception and Touch handlers run as on a device; an unconsumed Up of
		// a clickable view clicks it, and a list clicks its item.
		static bool TapView(View target)
		{
			List<View> chain = new List<View>();
			for (View cur = target; cur != null; cur = cur.ParentGroup)
				chain.Add(cur);
			View root = chain[chain.Count - 1];
			float x, y;
			ScreenMiddle(target, out x, out y);
			HashSet<View> saved = TouchPath;
			TouchPath = new HashSet<View>(chain);
			try
			{
				long now = Environment.TickCount64;
				root.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, x, y, 0));
				root.DispatchTouchEvent(MotionEvent.Obtain(now, now + 50, MotionEventActions.Up, x, y, 0));
			}
			finally
			{
				TouchPath = saved;
			}
			return true;
		}

		static void ScreenMiddle(View v, out float x, out float y)
		{
			x = 0;
			y = 0;
			try
			{
				Android.Util.DisplayMetrics dm = v.Context.Resources.DisplayMetrics;
				x = dm.WidthPixels / 2f;
				y = dm.HeightPixels / 2f;
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region Typing
		// Replaces the text of a field (focusing it first), or sets a date picker's date.
		internal static void SetText(View v, string text)
		{
			Android.Widget.DatePicker dp = v as Android.Widget.DatePicker;
			if (dp != null)
			{
				DateTime d;
				if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
					throw new FormatException("not a date: " + text);
				dp.UpdateDate(d.Year, d.Month - 1, d.Day);
				return;
			}
			EditText field = v as EditText;
			if (field == null)
				throw new InvalidOperationException(v.GetType().Name + " is not a text field");
			field.RequestFocus();
			field.Text = text ?? "";
		}

		// The Enter key pressed and released in the view (focused first): its KeyPress handlers see both.
		internal static void PressEnter(View v)
		{
			v.RequestFocus();
			v.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Enter));
			v.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Enter));
		}
		#endregion

		#region Swipe
		// A horizontal drag across the middle of the screen, dispatched from the root of the window.
		internal static void Swipe(View root, float x1, float x2)
		{
			root = root.RootView;
			float x, y;
			ScreenMiddle(root, out x, out y);
			long t = Environment.TickCount64;
			const int moves = 5;
			root.DispatchTouchEvent(MotionEvent.Obtain(t, t, MotionEventActions.Down, x1, y, 0));
			for (int i = 1; i <= moves; i++)
			{
				float xi = x1 + (x2 - x1) * i / moves;
				root.DispatchTouchEvent(MotionEvent.Obtain(t, t + i * 20, MotionEventActions.Move, xi, y, 0));
			}
			root.DispatchTouchEvent(MotionEvent.Obtain(t, t + (moves + 1) * 20, MotionEventActions.Up, x2, y, 0));
		}
		#endregion
	}
}
