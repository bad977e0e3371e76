// Stand-in for Android.OS.Looper: the main message loop. The UI thread is the thread that pumps it (the Device's thread).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
	public partial class Looper : Java.Lang.Object
	{
		static Looper mainLooper = new Looper();

		readonly object gate = new object();
		readonly List<Item> queue = new List<Item>();
		long sequence;
		Thread thread;

		struct Item
		{
			public long Due;
			public long Sequence;
			public Action Action;
		}

		Looper()
		{
		}

		public static Looper MainLooper
		{
			get { return mainLooper; }
		}

		public static Looper MyLooper()
		{
			return mainLooper.IsCurrentThread ? mainLooper : null;
		}

		/// <summary>The thread that pumps the looper (set by the Device).</summary>
		internal Thread Thread
		{
			get { return thread; }
			set { thread = value; }
		}

		internal bool IsCurrentThread
		{
			get { return thread == null || thread == Thread.CurrentThread; }
		}

		static long Now
		{
			get { return Environment.TickCount64; }
		}

		internal void Post(Action a)
		{
			PostDelayed(a, 0);
		}

		internal void PostDelayed(Action a, long delayMillis)
		{
			if (a == null)
				return;
			lock (gate)
			{
				Item item = new Item { Due = Now + Math.Max(0, delayMillis), Sequence = sequence++, Action = a };
				int i = queue.Count;
				while (i > 0 && (queue[i - 1].Due > item.Due))
					i--;
				queue.Insert(i, item);
				Monitor.PulseAll(gate);
			}
		}

		internal void RemoveCallbacks(Action a)
		{
			lock (gate)
				queue.RemoveAll(item => item.Action == a);
		}

		internal void Clear()
		{
			lock (gate)
				queue.Clear();
		}

		/// <summary>Runs the first due item, if any; false when nothing is due.</summary>
		internal bool RunOne()
		{
			Action action = null;
			lock (gate)
			{
				if (queue.Count > 0 && queue[0].Due <= Now)
				{
					action = queue[0].Action;
					queue.RemoveAt(0);
				}
			}
			if (action == null)
				return false;
			action();
			return true;
		}

		/// <summary>Waits (at most maxMillis) until something is posted or the next item falls due.</summary>
		internal void WaitForWork(int maxMillis)
		{
			lock (gate)
			{
				long wait = maxMillis;
				if (queue.Count > 0)
					wait = Math.Min(wait, queue[0].Due - Now);
				if (wait > 0)
					Monitor.Wait(gate, (int)wait);
			}
		}
	}
}
