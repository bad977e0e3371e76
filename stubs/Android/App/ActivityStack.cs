// Stand-in for the part of Android's activity manager the app meets: the task's activity stack. Starting, finishing
// and moving the task to the back run on the main looper, in the order Android calls the lifecycle methods.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.OS;

namespace Android.App
{
	internal static class ActivityStack
	{
		static readonly List<Activity> activities = new List<Activity>();

		/// <summary>The live activities, bottom first.</summary>
		internal static List<Activity> Activities
		{
			get { return activities; }
		}

		internal static Activity Top
		{
			get { return activities.Count > 0 ? activities[activities.Count - 1] : null; }
		}

		/// <summary>True while the task is in the background (MoveTaskToBack or the device's background command).</summary>
		internal static bool InBackground { get; private set; }

		internal static void Reset()
		{
			activities.Clear();
			InBackground = false;
		}

		internal static void StartActivity(Context from, Intent intent)
		{
			if (intent == null)
				throw new ArgumentNullException("intent");
			Type type = intent.ComponentType;
			if (type == null)
			{
				// An implicit intent: another app (a browser for a view intent) would take it.
				if (intent.Action == null)
					throw new ActivityNotFoundException("No Activity found to handle " + intent);
				string action = intent.Action;
				int dot = action.LastIndexOf('.');
				Android.Hosting.Device.Report("intent: " + (dot >= 0 ? action.Substring(dot + 1) : action) + (intent.Data != null ? " " + intent.Data : ""));
				return;
			}
			if (!typeof(Activity).IsAssignableFrom(type) || type.IsAbstract)
				throw new ActivityNotFoundException("Unable to find explicit activity class " + type.FullName);
			Looper.MainLooper.Post(() => Launch(type, intent));
		}

		static void Launch(Type type, Intent intent)
		{
			Activity below = Top;
			if (below != null && below.LifecycleState == Activity.State.Resumed)
				below.PerformPause();

			Activity activity;
			try
			{
				activity = (Activity)Activator.CreateInstance(type);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
			activity.Intent = intent;
			activities.Add(activity);
			activity.PerformCreate(null);
			if (activity.IsFinishing)
				return;
			activity.PerformStart();
			activity.PerformPostCreate(null);
			if (!InBackground)
				activity.PerformResume();
			else
				activity.PerformStop();

			if (below != null && below.LifecycleState == Activity.State.Paused)
				below.PerformStop();
		}

		/// <summary>Destroys a finished activity; when it was on top, the one below it comes back.</summary>
		internal static void FinishActivity(Activity activity)
		{
			int index = activities.IndexOf(activity);
			if (index < 0)
				return;
			bool top = index == activities.Count - 1;
			if (activity.LifecycleState == Activity.State.Resumed)
				activity.PerformPause();
			activities.RemoveAt(index);
			if (top && !InBackground)
			{
				Activity below = Top;
				if (below != null)
					Bring(below);
			}
			if (activity.LifecycleState == Activity.State.Started || activity.LifecycleState == Activity.State.Paused)
				activity.PerformStop();
			if (activity.LifecycleState != Activity.State.Destroyed)
				activity.PerformDestroy();
		}

		/// <summary>Takes an activity from wherever it is in its lifecycle to resumed.</summary>
		static void Bring(Activity activity)
		{
			if (activity.LifecycleState == Activity.State.Stopped)
				activity.PerformRestart();
			else if (activity.LifecycleState == Activity.State.Created)
				activity.PerformStart();
			if (activity.LifecycleState == Activity.State.Started || activity.LifecycleState == Activity.State.Paused)
				activity.PerformResume();
		}

		/// <summary>The user leaves the app (Home, or the app's MoveTaskToBack): the top activity pauses and stops.</summary>
		internal static void MoveTaskToBack()
		{
			if (InBackground)
				return;
			InBackground = true;
			Looper.MainLooper.Post(() =>
			{
				Activity top = Top;
				if (top == null)
					return;
				if (top.LifecycleState == Activity.State.Resumed)
					top.PerformPause();
				if (top.LifecycleState == Activity.State.Paused || top.LifecycleState == Activity.State.Started)
					top.PerformStop();
			});
		}

		/// <summary>The user comes back to the app: the top activity restarts and resumes.</summary>
		internal static void MoveTaskToFront()
		{
			if (!InBackground)
				return;
			InBackground = false;
			Looper.MainLooper.Post(() =>
			{
				Activity top = Top;
				if (top != null)
					Bring(top);
			});
		}

		/// <summary>Finishes an activity at once (the app is quitting).</summary>
		internal static void FinishNow(Activity activity)
		{
			activity.MarkFinishing();
			activities.Remove(activity);
			if (activity.LifecycleState == Activity.State.Resumed)
				activity.PerformPause();
			if (activity.LifecycleState == Activity.State.Started || activity.LifecycleState == Activity.State.Paused)
				activity.PerformStop();
			if (activity.LifecycleState != Activity.State.Destroyed)
				activity.PerformDestroy();
		}
	}
}
