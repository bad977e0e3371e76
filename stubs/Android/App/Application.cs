// Stand-in for Android.App.Application: the app's process-wide object, created by the device before the first activity.
using System;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
	public partial class Application : ContextWrapper
	{
		public Application()
		{
		}

		public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public virtual void OnCreate()
		{
		}

		public virtual void OnTerminate()
		{
		}

		public virtual void OnLowMemory()
		{
		}
	}
}
