// Stand-in for Android.App.Fragment: a part of an activity with its own lifecycle, driven by the activity's
// FragmentManager (App/FragmentManager.cs).
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public partial class Fragment : Java.Lang.Object
	{
		internal enum State
		{
			Initial,
			Created,
			Started,
			Resumed
		}

		public Fragment()
		{
		}

		internal State LifecycleState { get; set; }

		/// <summary>The id of the container view given to Add, or 0.</summary>
		internal int ContainerId { get; set; }

		/// <summary>The container the manager placed the fragment's view in, or null.</summary>
		internal ViewGroup Container { get; set; }

		public Activity Activity { get; internal set; }

		public FragmentManager FragmentManager { get; internal set; }

		public string Tag { get; internal set; }

		public View View { get; internal set; }

		/// <summary>Kept across configuration changes on Android; the device never recreates activities, so this is only kept.</summary>
		public bool RetainInstance { get; set; }

		/// <summary>Runs before OnCreateView (a DialogFragment makes its dialog here, as Android does when it gets the inflater).</summary>
		internal virtual void PerformBeforeCreateView()
		{
		}

		/// <summary>Runs after OnActivityCreated (a DialogFragment gives its dialog the view here).</summary>
		internal virtual void PerformAfterActivityCreated()
		{
		}

		/// <summary>Runs after OnDestroy (a DialogFragment drops its dialog here).</summary>
		internal virtual void PerformAfterDestroy()
		{
		}

		public void StartActivity(Intent intent)
		{
			if (Activity == null)
				throw new InvalidOperationException("Fragment " + GetType().Name + " not attached to Activity");
			Activity.StartActivity(intent);
		}

		public virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			return null;
		}

		public virtual void OnActivityCreated(Bundle savedInstanceState)
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual void OnResume()
		{
		}

		public virtual void OnPause()
		{
		}

		public virtual void OnStop()
		{
		}

		public virtual void OnDestroyView()
		{
		}

		public virtual void OnDestroy()
		{
		}

		public virtual void OnLowMemory()
		{
		}
	}
}
