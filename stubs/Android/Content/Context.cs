// Stand-in for Android.Content.Context: resources, assets, system services and activity starts, served by the device stand-in.
using System;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Content
{
	public abstract partial class Context : Java.Lang.Object
	{
		public const string InputMethodService = "input_method";
		public const string ConnectivityService = "connectivity";

		protected Context()
		{
		}

		protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public virtual Resources Resources
		{
			get { return Resources.Current; }
		}

		public virtual AssetManager Assets
		{
			get { return Resources.Current.Assets; }
		}

		public virtual string PackageName
		{
			get { return Resources.Current.PackageName; }
		}

		public virtual Context ApplicationContext
		{
			get
			{
				Android.Hosting.Device device = Android.Hosting.Device.Current;
				if (device != null && device.Application != null)
					return device.Application;
				return this;
			}
		}

		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case InputMethodService:
					return Android.Views.InputMethods.InputMethodManager.Instance;
				case ConnectivityService:
					return Android.Net.ConnectivityManager.Instance;
				// Any name but the two above gives null here, though Android also serves many
				// other system services.
				default:
					return null;
			}
		}

		public string GetString(int resId)
		{
			return Resources.GetString(resId);
		}

		public virtual void StartActivity(Intent intent)
		{
			Android.App.ActivityStack.StartActivity(this, intent);
		}
	}

	public partial class ContextWrapper : Context
	{
		public ContextWrapper()
		{
		}

		public ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}

	public partial class ActivityNotFoundException : Exception
	{
		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}
}
