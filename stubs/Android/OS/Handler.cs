// Stand-in for Android.OS.Handler: posts work to the main looper.
using System;

namespace Android.OS
{
	public partial class Handler : Java.Lang.Object
	{
		readonly Looper looper;

		public Handler()
		{
			looper = Looper.MainLooper;
		}

		public Handler(Looper looper)
		{
			this.looper = looper ?? Looper.MainLooper;
		}

		public bool Post(Action action)
		{
			looper.Post(action);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			looper.PostDelayed(action, delayMillis);
			return true;
		}
	}
}
