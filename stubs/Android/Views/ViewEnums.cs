// Stand-in for Mono.Android: the Android.Views enums, MotionEvent, KeyEvent and small interfaces the app uses.
using System;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public enum OverScrollMode
	{
		Always = 0,
		IfContentScrolls = 1,
		Never = 2,
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 1 << 30,
		AtMost = 2 << 30,
	}

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		Left = 3,
		Right = 5,
		Top = 48,
		Bottom = 80,
		CenterVertical = 16,
		CenterHorizontal = 1,
		Center = 17,
		FillVertical = 112,
		FillHorizontal = 7,
		Fill = 119,
		Start = 8388611,
		End = 8388613,
	}

	public partial interface IViewParent
	{
		IViewParent Parent { get; }
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
		Outside = 4,
	}

	public sealed partial class MotionEvent : Java.Lang.Object
	{
		float x;
		float y;

		MotionEvent()
		{
		}

		/// <summary>
		/// This is internal here, whereas Android's MotionEvent.obtain is public.
		/// </summary>
		internal static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
		{
			MotionEvent e = new MotionEvent();
			e.DownTime = downTime;
			e.EventTime = eventTime;
			e.Action = action;
			e.x = x;
			e.y = y;
			e.MetaState = metaState;
			return e;
		}

		public MotionEventActions Action { get; private set; }
		internal long DownTime { get; private set; }
		internal long EventTime { get; private set; }
		internal int MetaState { get; private set; }

		public float GetX()
		{
			return x;
		}

		public float GetY()
		{
			return y;
		}

		public override string ToString()
		{
			return "MotionEvent { action=" + Action + ", x=" + x + ", y=" + y + " }";
		}
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1,
		Multiple = 2,
	}

	/// <summary>
	/// Only three of Android's key codes are defined here, each with Android's value.
	/// </summary>
	public enum Keycode
	{
		Unknown = 0,
		Back = 4,
		Enter = 66,
	}

	public partial class KeyEvent : Java.Lang.Object
	{
		internal KeyEvent(KeyEventActions action, Keycode code)
		{
			Action = action;
			KeyCode = code;
		}

		public KeyEventActions Action { get; private set; }
		public Keycode KeyCode { get; private set; }

		public override string ToString()
		{
			return "KeyEvent { action=" + Action + ", keyCode=" + KeyCode + " }";
		}
	}
}
