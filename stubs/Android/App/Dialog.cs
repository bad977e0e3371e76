// Stand-in for Android.App.Dialog: a window above its activity holding a content view. The device prints the
// content of the showing dialogs of the top activity after the activity's own views, and Back cancels a
// cancelable one.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.App
{
	public partial class Dialog : Java.Lang.Object
	{
		/// <summary>The dialogs with a window, in the order their windows were made (the last is on top).</summary>
		static readonly List<Dialog> windows = new List<Dialog>();
		static readonly object windowsGate = new object();

		Window window;
		bool created;
		bool hidden;

		public Dialog(Context context)
		{
			Context = context;
			OwnerActivity = context as Activity;
			Cancelable = true;
		}

		internal Context Context { get; private set; }

		public Activity OwnerActivity { get; set; }

		public Window Window
		{
			get
			{
				if (window == null)
					window = new Window(Context, null);
				return window;
			}
		}

		internal bool Cancelable { get; private set; }

		internal bool CanceledOnTouchOutside { get; private set; }

		/// <summary>Raised when the dialog is dismissed (also after a cancel).</summary>
		internal event Action Dismissed;

		public bool IsShowing
		{
			get { return created && !hidden; }
		}

		public void SetContentView(View view)
		{
			Window.SetContentView(view);
		}

		public bool RequestWindowFeature(int featureId)
		{
			return Window.RequestFeature((WindowFeatures)featureId);
		}

		public void SetCancelable(bool flag)
		{
			Cancelable = flag;
		}

		public void SetCanceledOnTouchOutside(bool cancel)
		{
			if (cancel)
				Cancelable = true;
			CanceledOnTouchOutside = cancel;
		}

		public void Show()
		{
			if (created)
			{
				hidden = false;
				return;
			}
			created = true;
			hidden = false;
			lock (windowsGate)
				windows.Add(this);
		}

		public void Hide()
		{
			if (created)
				hidden = true;
		}

		public void Dismiss()
		{
			if (!created)
				return;
			DismissWindow();
			Action handler = Dismissed;
			if (handler != null)
				handler();
		}

		public void Cancel()
		{
			Dismiss();
		}

		/// <summary>Removes the dialog's window without telling anyone (the owner is going away).</summary>
		internal void DismissWindow()
		{
			created = false;
			hidden = false;
			lock (windowsGate)
				windows.Remove(this);
		}

		/// <summary>The showing dialogs of an activity, bottom first.</summary>
		internal static List<Dialog> Showing(Activity activity)
		{
			List<Dialog> showing = new List<Dialog>();
			lock (windowsGate)
			{
				foreach (Dialog dialog in windows)
				{
					if (dialog.IsShowing && dialog.OwnerActivity == activity)
						showing.Add(dialog);
				}
			}
			return showing;
		}

		internal static void Reset()
		{
			lock (windowsGate)
				windows.Clear();
		}
	}
}
