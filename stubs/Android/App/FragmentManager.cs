// Stand-in for Android.App.FragmentManager and FragmentTransaction: a transaction's operations run on the main
// looper, taking each fragment through its lifecycle up to its activity's state (or down, when removed).
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public partial class FragmentManager : Java.Lang.Object
	{
		readonly Activity activity;
		readonly List<Fragment> added = new List<Fragment>();

		internal FragmentManager(Activity activity)
		{
			this.activity = activity;
		}

		internal IList<Fragment> Added
		{
			get { return added; }
		}

		public FragmentTransaction BeginTransaction()
		{
			return new FragmentTransaction(this);
		}

		/// <summary>The fragment state that matches the activity's state.</summary>
		Fragment.State Target
		{
			get
			{
				switch (activity.LifecycleState)
				{
					case Activity.State.Created:
					case Activity.State.Stopped:
						return Fragment.State.Created;
					case Activity.State.Started:
					case Activity.State.Paused:
						return Fragment.State.Started;
					case Activity.State.Resumed:
						return Fragment.State.Resumed;
					default:
						return Fragment.State.Initial;
				}
			}
		}

		internal void AddFragment(Fragment fragment, int containerId, string tag)
		{
			if (fragment == null)
				throw new ArgumentNullException("fragment");
			if (added.Contains(fragment))
				throw new InvalidOperationException("Fragment already added: " + fragment);
			if (activity.LifecycleState == Activity.State.Destroyed)
				return;
			fragment.Activity = activity;
			fragment.FragmentManager = this;
			fragment.Tag = tag;
			fragment.ContainerId = containerId;
			added.Add(fragment);
			MoveTo(fragment, Target == Fragment.State.Initial ? Fragment.State.Created : Target);
		}

		internal void RemoveFragment(Fragment fragment)
		{
			if (fragment == null || !added.Contains(fragment))
				return;
			MoveTo(fragment, Fragment.State.Initial);
			added.Remove(fragment);
			fragment.Activity = null;
			fragment.FragmentManager = null;
		}

		internal void MoveAllTo(Fragment.State state)
		{
			foreach (Fragment fragment in new List<Fragment>(added))
			{
				MoveTo(fragment, state);
				if (state == Fragment.State.Initial)
				{
					added.Remove(fragment);
					fragment.Activity = null;
					fragment.FragmentManager = null;
				}
			}
		}

		internal void DispatchLowMemory()
		{
			foreach (Fragment fragment in new List<Fragment>(added))
				fragment.OnLowMemory();
		}

		void MoveTo(Fragment fragment, Fragment.State state)
		{
			while (fragment.LifecycleState < state)
			{
				switch (fragment.LifecycleState)
				{
					// No OnAttach or OnViewCreated call is made on the way up, nor OnDetach on the
					// way down, unlike Android, and the saved-state bundle passed in is always
					// null.
					case Fragment.State.Initial:
						fragment.LifecycleState = Fragment.State.Created;
						fragment.OnCreate(null);
						fragment.PerformBeforeCreateView();
						CreateView(fragment);
						fragment.OnActivityCreated(null);
						fragment.PerformAfterActivityCreated();
						break;
					case Fragment.State.Created:
						fragment.LifecycleState = Fragment.State.Started;
						fragment.OnStart();
						break;
					case Fragment.State.Started:
						fragment.LifecycleState = Fragment.State.Resumed;
						fragment.OnResume();
						break;
				}
			}
			while (fragment.LifecycleState > state)
			{
				switch (fragment.LifecycleState)
				{
					case Fragment.State.Resumed:
						fragment.LifecycleState = Fragment.State.Started;
						fragment.OnPause();
						break;
					case Fragment.State.Started:
						fragment.LifecycleState = Fragment.State.Created;
						fragment.OnStop();
						break;
					case Fragment.State.Created:
						fragment.LifecycleState = Fragment.State.Initial;
						fragment.OnDestroyView();
						if (fragment.Container != null && fragment.View != null)
							fragment.Container.RemoveView(fragment.View);
						fragment.Container = null;
						fragment.View = null;
						fragment.OnDestroy();
						fragment.PerformAfterDestroy();
						break;
				}
			}
		}

		void CreateView(Fragment fragment)
		{
			ViewGroup container = null;
			if (fragment.ContainerId != 0)
			{
				View content = activity.Window.Content;
				container = content == null ? null : FindViewById(content, fragment.ContainerId) as ViewGroup;
				// A missing container throws InvalidOperationException here, where Android throws
				// IllegalArgumentException with this message.
				if (container == null)
					throw new InvalidOperationException("No view found for id 0x" + fragment.ContainerId.ToString("x") + " for fragment " + fragment.GetType().Name);
			}
			View view = fragment.OnCreateView(new LayoutInflater(activity), container, null);
			fragment.View = view;
			if (view != null && container != null)
			{
				container.AddView(view);
				fragment.Container = container;
			}
		}

		static View FindViewById(View root, int id)
		{
			if (root.Id == id)
				return root;
			ViewGroup group = root as ViewGroup;
			if (group == null)
				return null;
			for (int i = 0; i < group.ChildCount; i++)
			{
				View found = FindViewById(group.GetChildAt(i), id);
				if (found != null)
					return found;
			}
			return null;
		}
	}

	public partial class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager manager;
		readonly List<Action> operations = new List<Action>();
		bool committed;

		internal FragmentTransaction(FragmentManager manager)
		{
			this.manager = manager;
		}

		public FragmentTransaction Add(Fragment fragment, string tag)
		{
			operations.Add(() => manager.AddFragment(fragment, 0, tag));
			return this;
		}

		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
		{
			operations.Add(() => manager.AddFragment(fragment, containerViewId, tag));
			return this;
		}

		public FragmentTransaction Remove(Fragment fragment)
		{
			operations.Add(() => manager.RemoveFragment(fragment));
			return this;
		}

		/// <summary>
		/// Neither commit checks whether the activity's state was saved, so Commit never throws for
		/// that as Android's commit does; both behave as CommitAllowingStateLoss.
		/// </summary>
		public int Commit()
		{
			return Schedule();
		}

		public int CommitAllowingStateLoss()
		{
			return Schedule();
		}

		int Schedule()
		{
			if (committed)
				throw new InvalidOperationException("commit already called");
			committed = true;
			Looper.MainLooper.Post(() =>
			{
				foreach (Action operation in operations)
					operation();
			});
			return -1;
		}
	}
}
