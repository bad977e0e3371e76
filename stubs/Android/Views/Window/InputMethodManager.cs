// Stand-in for Android.Views.InputMethods: the soft keyboard (there is none on the device stand-in: show/hide only
// record the request) and the IME action constants of text fields.
using System;
using Android.OS;

namespace Android.Views.InputMethods
{
	public sealed partial class InputMethodManager : Java.Lang.Object
	{
		static readonly InputMethodManager instance = new InputMethodManager();

		InputMethodManager()
		{
		}

		internal static InputMethodManager Instance
		{
			get { return instance; }
		}

		/// <summary>Whether the app last asked for the keyboard to be shown.</summary>
		internal bool KeyboardRequested { get; private set; }

		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			bool was = KeyboardRequested;
			KeyboardRequested = false;
			return was;
		}

		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			if (view == null)
				return false;
			KeyboardRequested = true;
			return true;
		}

		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
		{
			KeyboardRequested = !KeyboardRequested;
		}
	}

	[Flags]
	public enum ShowFlags
	{
		Implicit = 1,
		Forced = 2
	}

	[Flags]
	public enum HideSoftInputFlags
	{
		None = 0,
		ImplicitOnly = 1,
		NotAlways = 2
	}

	public enum ImeAction
	{
		Go = 2,
		Next = 5,
		Done = 6
	}
}
