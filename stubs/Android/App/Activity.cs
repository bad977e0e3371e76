// Stand-in for Android.App.Activity: one screen of the app, driven through its lifecycle by the activity stack
// (App/ActivityStack.cs) on the main looper.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public partial class Activity : ContextWrapper
	{
		internal enum State
		{
			Initial,
			Created,
			Started,
			Resumed,
			Paused,
			Stopped,
			Destroyed
		}

		Window window;
		FragmentManager fragmentManager;

		public Activity()
		{
		}

		internal State LifecycleState { get; set; }

		public Intent Intent { get; set; }

		public Window Window
		{
			get
			{
				if (window == null)
					window = new Window(this, this);
				return window;
			}
		}

		public FragmentManager FragmentManager
		{
			get
			{
				if (fragmentManager == null)
					fragmentManager = new FragmentManager(this);
				return fragmentManager;
			}
		}

		internal bool HasFragments
		{
			get { return fragmentManager != null; }
		}

		public bool IsFinishing { get; private set; }

		/// <summary>The view in this activity's window that has the focus, or null.</summary>
		public View CurrentFocus
		{
			get { return Window.Decor.FindFocus(); }
		}

		public virtual void SetContentView(View view)
		{
			Window.SetContentView(view);
		}

		public void RunOnUiThread(Action action)
		{
			if (action == null)
				return;
			if (Looper.MainLooper.IsCurrentThread)
				action();
			else
				Looper.MainLooper.Post(action);
		}

		public override void StartActivity(Intent intent)
		{
			ActivityStack.StartActivity(this, intent);
		}

		/// <summary>Finishes the activity: it is paused, stopped and destroyed on the looper, and the one below it resumes.</summary>
		public virtual void Finish()
		{
			if (IsFinishing)
				return;
			IsFinishing = true;
			Looper.MainLooper.Post(() => ActivityStack.FinishActivity(this));
		}

		/// <summary>
		/// In this stub, nonRoot is ignored and true is always returned. Android moves the task
		/// only when nonRoot is true or this activity is the task's root, and it returns false when
		/// nothing moved.
		/// </summary>
		public bool MoveTaskToBack(bool nonRoot)
		{
			ActivityStack.MoveTaskToBack();
			return true;
		}

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnRestart()
		{
		}

		protected virtual void OnPostCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnPause()
		{
		}

		protected virtual void OnStop()
		{
		}

		protected virtual void OnDestroy()
		{
		}

		/// <summary>
		/// This stub finishes at once. Android's Activity first pops the fragment back stack and
		/// finishes only when that stack was empty.
		/// </summary>
		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual void OnConfigurationChanged(Configuration newConfig)
		{
		}

		public virtual void OnLowMemory()
		{
			if (fragmentManager != null)
				fragmentManager.DispatchLowMemory();
		}

		/// <summary>Called with a touch no view of the window consumed.</summary>
		public virtual bool OnTouchEvent(MotionEvent e)
		{
			return false;
		}

		// The lifecycle steps, as the activity stack performs them (fragments follow their activity).

		internal void PerformCreate(Bundle bundle)
		{
			OnCreate(bundle);
			LifecycleState = State.Created;
			if (fragmentManager != null)
				fragmentManager.MoveAllTo(Fragment.State.Created);
		}

		internal void PerformStart()
		{
			OnStart();
			LifecycleState = State.Started;
			if (fragmentManager != null)
				fragmentManager.MoveAllTo(Fragment.State.Started);
		}

		internal void PerformRestart()
		{
			OnRestart();
			PerformStart();
		}

		internal void PerformPostCreate(Bundle bundle)
		{
			OnPostCreate(bundle);
		}

		internal void PerformResume()
		{
			OnResume();
			LifecycleState = State.Resumed;
			if (fragmentManager != null)
				fragmentManager.MoveAllTo(Fragment.State.Resumed);
		}

		internal void PerformPause()
		{
			if (fragmentManager != null)
				fragmentManager.MoveAllTo(Fragment.State.Started);
			LifecycleState = State.Paused;
			OnPause();
		}

		internal void PerformStop()
		{
			if (fragmentManager != null)
				fragmentManager.MoveAllTo(Fragment.State.Created);
			LifecycleState = State.Stopped;
			OnStop();
		}

		internal void PerformDestroy()
		{
			if (fragmentManager != null)
				fragmentManager.MoveAllTo(Fragment.State.Initial);
			foreach (Dialog dialog in Dialog.Showing(this))
				dialog.DismissWindow();
			LifecycleState = State.Destroyed;
			OnDestroy();
		}

		internal void MarkFinishing()
		{
			IsFinishing = true;
		}
	}
}
