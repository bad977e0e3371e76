/*
 * Wraps System.Timers.Timer and plain threads for one Activity. SetTimeout fires once and
 * SetInterval repeats; each can post its callback to the UI thread and returns the started timer
 * so the caller can stop it. Managed thread id 1 counts as the UI thread.
 */
using System;
using System.Threading;
using System.Timers;

using Android.App;

namespace quanerel.norreVan.Screen {
	public class quanerelScreenUtilities {
		private Activity Activity;
		
		public quanerelScreenUtilities(Activity activity) {
			Activity = activity;
		}
		
		public System.Timers.Timer SetTimeout(int timeout, bool mainThread, Action callback) {
			System.Timers.Timer timer = new System.Timers.Timer(timeout);
			timer.AutoReset = false;
			timer.Elapsed += delegate(object sender, ElapsedEventArgs e) {
				if(mainThread) {
					RunOnMainThread(delegate() {
						callback();
					});
				} else {
					callback();
				}
			};
			timer.Start();
		
			return timer;
		}
		
		public System.Timers.Timer SetInterval(int timeout, bool mainThread, Action callback) {
			System.Timers.Timer timer = new System.Timers.Timer(timeout);
			timer.AutoReset = true;
			timer.Elapsed += delegate(object sender, ElapsedEventArgs e) {
				if(mainThread) {
					RunOnMainThread(delegate() {
						callback();
					});
				} else {
					callback();
				}
			};
			timer.Start();
		
			return timer;
		}
		
		public void RunOnMainThread(Action action) {
			// On thread 1 the action runs at once; from any other thread it is queued with
			// RunOnUiThread.
			if(Thread.CurrentThread.ManagedThreadId == 1) {
				action();
			} else {
				Activity.RunOnUiThread(action);
			}
		}
		
		public void RunOnBackgroundThread(Action action) {
			// Any thread other than 1 runs the action inline, so a call that is already in the
			// background does not start another thread.
			if(Thread.CurrentThread.ManagedThreadId != 1) {
				action();
			} else {
				(new Thread(new ThreadStart(action))).Start();
			}
		}
	}
}
