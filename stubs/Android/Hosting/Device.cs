// Stand-in for an Android phone: the plain "device" that hosts the app on the Android stand-in. It launches the app
// assembly (Application, then the main launcher activity), pumps the main looper on the calling thread, prints the
// screen as a numbered view tree and takes the user's commands (the README lists them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Hosting
{
	public partial class Device
	{
		const string Package = "quanerel.norreVan";

		static Device current;

		readonly Assembly appAssembly;
		readonly string dataFolder;
		readonly TextWriter output;
		readonly object outputGate = new object();
		readonly List<string> reports = new List<string>();
		List<View> numbered = new List<View>();
		StringBuilder capture;
		bool launched;
		bool terminated;
		int pumping;

		public Device(Assembly appAssembly, string dataFolder, TextWriter output)
		{
			if (appAssembly == null)
				throw new ArgumentNullException("appAssembly");
			this.appAssembly = appAssembly;
			this.dataFolder = Path.GetFullPath(dataFolder ?? Path.Combine(Path.GetTempPath(), "quanerel-data"));
			this.output = output ?? TextWriter.Null;
			SettleMilliseconds = 1000;
			// A new device starts with its network on.
			ConnectivityManager.Connected = true;
		}

		/// <summary>The device the app runs on (the last one launched).</summary>
		internal static Device Current
		{
			get { return current; }
		}

		/// <summary>How long each command lets the app settle before the screen is printed (real time).</summary>
		public int SettleMilliseconds { get; set; }

		public string DataFolder
		{
			get { return dataFolder; }
		}

		/// <summary>The device locale's language and country (set before Launch; English, Canada by default).</summary>
		public string Language { get; set; } = "en";

		public string Country { get; set; } = "CA";

		public Application Application { get; private set; }

		public Activity TopActivity
		{
			get { return ActivityStack.Top; }
		}

		public IReadOnlyList<Activity> Activities
		{
			get { return ActivityStack.Activities.ToList(); }
		}

		/// <summary>Everything reported through Report (intents to other apps, javascript calls, app exceptions).</summary>
		public List<string> Reports
		{
			get { return reports; }
		}

		public bool NetworkConnected
		{
			get { return ConnectivityManager.Connected; }
			set { ConnectivityManager.Connected = value; }
		}

		/// <summary>Prints a line to the device's output at once (what the app hands to the system: intents, scripts).</summary>
		internal static void Report(string line)
		{
			Device device = current;
			if (device == null)
			{
				Console.WriteLine(line);
				return;
			}
			lock (device.outputGate)
				device.reports.Add(line);
			device.Write(line);
		}

		void Write(string line)
		{
			lock (outputGate)
			{
				output.WriteLine(line);
				output.Flush();
				if (capture != null)
					capture.Append(line).Append('\n');
			}
		}

		/// <summary>Starts the app: its data folder becomes the home folder, the Application is created, the main launcher activity started.</summary>
		public void Launch()
		{
			if (launched)
				throw new InvalidOperationException("The app is already launched on this device.");
			launched = true;
			current = this;
			TakeLooper();
			Looper.MainLooper.Clear();
			ActivityStack.Reset();
			Dialog.Reset();

			// The app keeps its files under Personal, its database under Personal/Library.
			Directory.CreateDirectory(Path.Combine(dataFolder, "Library"));
			Environment.SetEnvironmentVariable("HOME", dataFolder);
			Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", dataFolder);

			Resources.Current = new Resources(appAssembly, Package);
			Resources.Current.Configuration.Locale = new Java.Util.Locale(Language, Country);

			Type[] types;
			try
			{
				types = appAssembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				types = e.Types.Where(t => t != null).ToArray();
			}

			Guard(() =>
			{
				// The [Application] class, else any Application subclass the app holds.
				Type applicationType = types.Where(t => typeof(Application).IsAssignableFrom(t) && !t.IsAbstract)
					.OrderBy(t => t.GetCustomAttribute<ApplicationAttribute>(false) != null ? 0 : 1).FirstOrDefault();
				if (applicationType != null)
				{
					ConstructorInfo ctor = applicationType.GetConstructor(new Type[] { typeof(IntPtr), typeof(JniHandleOwnership) });
					Application = ctor != null
						? (Application)ctor.Invoke(new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer })
						: (Application)Activator.CreateInstance(applicationType);
				}
				else
				{
					Application = new Application();
				}
				Application.OnCreate();
			});

			Type launcher = types.FirstOrDefault(t =>
			{
				ActivityAttribute attribute = t.GetCustomAttribute<ActivityAttribute>(false);
				return attribute != null && attribute.MainLauncher && typeof(Activity).IsAssignableFrom(t);
			});
			if (launcher == null)
			{
				Write("error: the app has no main launcher activity");
				return;
			}
			Guard(() => Application.StartActivity(new Intent(Application, launcher)));
			Settle(SettleMilliseconds);
		}

		/// <summary>The calling thread pumps the looper, so it is the UI thread.</summary>
		void TakeLooper()
		{
			if (pumping == 0)
				Looper.MainLooper.Thread = Thread.CurrentThread;
		}

		/// <summary>Runs the posted work and the delayed work that falls due for ms milliseconds of real time.</summary>
		public void Settle(int ms)
		{
			TakeLooper();
			Interlocked.Increment(ref pumping);
			try
			{
				long deadline = Environment.TickCount64 + Math.Max(0, ms);
				while (true)
				{
					// Work that keeps posting more work still lets the time run out (after a burst, so Settle(0) runs what is due).
					int burst = 0;
					while (RunOne() && (Environment.TickCount64 < deadline || ++burst < 1000))
					{
					}
					long left = deadline - Environment.TickCount64;
					if (left <= 0)
						break;
					Looper.MainLooper.WaitForWork((int)Math.Min(left, 50));
				}
			}
			finally
			{
				Interlocked.Decrement(ref pumping);
			}
		}

		bool RunOne()
		{
			bool ran = false;
			Guard(() => ran = Looper.MainLooper.RunOne());
			return ran;
		}

		/// <summary>Runs a call on the UI thread (this thread, which pumps the looper, or the pumping thread) and waits for it.</summary>
		public void RunOnUiThread(Action action)
		{
			Run<object>(() =>
			{
				action();
				return null;
			});
		}

		public T Run<T>(Func<T> func)
		{
			if (pumping == 0 || Looper.MainLooper.IsCurrentThread)
			{
				TakeLooper();
				return func();
			}
			// Another thread pumps the looper: hand the call over and wait for it.
			T result = default(T);
			Exception failure = null;
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				Looper.MainLooper.Post(() =>
				{
					try
					{
						result = func();
					}
					catch (Exception e)
					{
						failure = e;
					}
					finally
					{
						done.Set();
					}
				});
				done.Wait();
			}
			if (failure != null)
				throw new TargetInvocationException(failure);
			return result;
		}

		/// <summary>Runs app code; an exception is printed (type, message, top of the stack) and the device goes on.</summary>
		void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				while (e is TargetInvocationException && e.InnerException != null)
					e = e.InnerException;
				string frames = string.Join("\n", (e.StackTrace ?? "").Split('\n').Select(l => l.TrimEnd()).Where(l => l != "").Take(4));
				Report("exception: " + e.GetType().FullName + ": " + e.Message + (frames != "" ? "\n" + frames : ""));
			}
		}

		/// <summary>Prints the screen: the top activity's visible views, then its showing dialogs, numbered in one list.</summary>
		public string Screen()
		{
			string text = Render();
			Write(text);
			return text;
		}

		/// <summary>The screen as text; numbers the views it lists (the numbers tap, type and enter use).</summary>
		string Render()
		{
			TakeLooper();
			StringWriter w = new StringWriter();
			List<View> list = new List<View>();
			Activity top = ActivityStack.Top;
			if (terminated)
			{
				w.WriteLine("(the app is not running)");
			}
			else if (top == null)
			{
				w.WriteLine("(no activity)");
			}
			else if (ActivityStack.InBackground)
			{
				w.WriteLine("(the app is in the background)");
			}
			else
			{
				w.WriteLine("== " + top.GetType().Name + (Resources.Current.Configuration.Orientation == Orientation.Landscape ? " (landscape)" : "") + " ==");
				View content = top.Window.Content;
				if (content != null)
					ViewTree.Print(content, w, list, 1);
				foreach (Dialog dialog in Dialog.Showing(top))
				{
					View dialogContent = dialog.Window.Content;
					string name = FragmentName(top, dialog) ?? "Dialog";
					w.WriteLine("-- dialog " + name + " --");
					if (dialogContent != null)
						ViewTree.Print(dialogContent, w, list, 1);
				}
			}
			numbered = list;
			return w.ToString().TrimEnd('\n', '\r');
		}

		/// <summary>The views as last printed; numbered now when nothing was printed yet (a test that starts with a tap).</summary>
		List<View> Numbered
		{
			get
			{
				if (numbered.Count == 0)
					Render();
				return numbered;
			}
		}

		static string FragmentName(Activity activity, Dialog dialog)
		{
			if (!activity.HasFragments)
				return null;
			foreach (Fragment fragment in activity.FragmentManager.Added)
			{
				DialogFragment dialogFragment = fragment as DialogFragment;
				if (dialogFragment != null && dialogFragment.Dialog == dialog)
					return dialogFragment.GetType().Name;
			}
			return null;
		}

		/// <summary>Runs one command line on the UI thread, lets the app settle, prints the screen; returns all it printed.</summary>
		public string Execute(string command)
		{
			TakeLooper();
			StringBuilder printed = new StringBuilder();
			lock (outputGate)
				capture = printed;
			try
			{
				ExecuteCommand((command ?? "").Trim());
			}
			catch (Exception e)
			{
				// Never thrown at the caller: the device reports what went wrong and goes on.
				Write("error: " + e.GetType().Name + ": " + e.Message);
			}
			finally
			{
				lock (outputGate)
					capture = null;
			}
			return printed.ToString().TrimEnd('\n');
		}

		void ExecuteCommand(string command)
		{
			string verb = command;
			string rest = "";
			int space = command.IndexOf(' ');
			if (space >= 0)
			{
				verb = command.Substring(0, space);
				rest = command.Substring(space + 1).Trim();
			}
			verb = verb.ToLowerInvariant();

			if (verb == "")
			{
				Screen();
				return;
			}
			if (terminated || !launched)
			{
				Write("error: the app is not running");
				return;
			}

			int settle = SettleMilliseconds;
			switch (verb)
			{
				case "screen":
					break;
				case "tap":
					{
						View view = Target(rest);
						if (view == null || Covered(view))
							return;
						Guard(() =>
						{
							if (!ViewTree.Tap(view))
								Write("error: nothing to tap at " + rest);
						});
						break;
					}
				case "type":
					{
						string text;
						View view = TypeTarget(rest, out text);
						if (view == null || Covered(view))
							return;
						Guard(() => ViewTree.SetText(view, text));
						break;
					}
				case "enter":
					{
						View view = Target(rest);
						if (view == null || Covered(view))
							return;
						Guard(() => ViewTree.PressEnter(view));
						break;
					}
				case "back":
					Guard(Back);
					break;
				case "link":
					{
						if (rest == "")
						{
							Write("error: link needs a URL");
							return;
						}
						Android.Webkit.WebView webView = VisibleWebView();
						if (webView == null)
						{
							Write("error: no web view on the screen");
							return;
						}
						Guard(() => webView.FollowLink(rest));
						break;
					}
				case "swipe":
					{
						string[] parts = rest.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						float x1, x2;
						if (parts.Length != 2 || !float.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x1) || !float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x2))
						{
							Write("error: usage: swipe X1 X2");
							return;
						}
						Activity top = ActivityStack.Top;
						if (top == null || ActivityStack.InBackground)
						{
							Write("error: no activity on the screen");
							return;
						}
						Guard(() => ViewTree.Swipe(top.Window.Decor, x1, x2));
						break;
					}
				case "rotate":
					Guard(Rotate);
					break;
				case "offline":
					NetworkConnected = false;
					break;
				case "online":
					NetworkConnected = true;
					break;
				case "background":
					ActivityStack.MoveTaskToBack();
					break;
				case "foreground":
					ActivityStack.MoveTaskToFront();
					break;
				case "lowmemory":
					Guard(LowMemory);
					break;
				case "wait":
					{
						int ms;
						if (!int.TryParse(rest, out ms) || ms < 0)
						{
							Write("error: usage: wait MS");
							return;
						}
						settle = ms;
						break;
					}
				case "quit":
					Quit();
					return;
				default:
					Write("error: unknown command: " + verb + " (commands: screen, tap, type, enter, back, link, swipe, rotate, offline, online, background, foreground, lowmemory, wait, quit)");
					return;
			}
			Settle(settle);
			Screen();
		}

		/// <summary>A view by its number on the last printed screen, or by its text or hint.</summary>
		View Target(string what)
		{
			if (what == "")
			{
				Write("error: which view? give its number or its text");
				return null;
			}
			int n;
			if (int.TryParse(what, out n))
			{
				if (n < 1 || n > Numbered.Count)
				{
					Write("error: no view numbered " + n + " on the screen");
					return null;
				}
				return numbered[n - 1];
			}
			string text = Unquote(what);
			View view = FindByText(text);
			if (view == null)
				Write("error: no view showing \"" + text + "\" on the screen");
			return view;
		}

		/// <summary>"N TEXT…", "\"HINT\" TEXT…" or "HINT TEXT…" (the longest leading words that name a view).</summary>
		View TypeTarget(string rest, out string text)
		{
			text = "";
			if (rest == "")
			{
				Write("error: usage: type N|HINT TEXT");
				return null;
			}
			if (rest.StartsWith("\""))
			{
				int close = rest.IndexOf('"', 1);
				if (close > 0)
				{
					text = rest.Substring(close + 1).TrimStart();
					return Target(rest.Substring(0, close + 1));
				}
			}
			string[] words = rest.Split(' ');
			int n;
			if (int.TryParse(words[0], out n))
			{
				text = rest.Substring(words[0].Length).TrimStart();
				return Target(words[0]);
			}
			for (int count = words.Length; count >= 1; count--)
			{
				string name = string.Join(" ", words, 0, count);
				View view = FindByText(name);
				if (view != null)
				{
					text = string.Join(" ", words, count, words.Length - count);
					return view;
				}
			}
			Write("error: no field named by \"" + rest + "\" on the screen");
			return null;
		}

		/// <summary>A view by its text or hint, looked for first in the dialog in front (what the user sees on top).</summary>
		View FindByText(string text)
		{
			List<View> all = Numbered;
			Dialog front = FrontDialog();
			if (front != null)
			{
				View found = ViewTree.FindByText(all.Where(v => Root(v) == front.Window.Decor).ToList(), text);
				if (found != null)
					return found;
			}
			return ViewTree.FindByText(all, text);
		}

		static Dialog FrontDialog()
		{
			Activity top = ActivityStack.Top;
			if (top == null)
				return null;
			List<Dialog> dialogs = Dialog.Showing(top);
			return dialogs.Count > 0 ? dialogs[dialogs.Count - 1] : null;
		}

		static View Root(View view)
		{
			while (view.Parent is View)
				view = (View)view.Parent;
			return view;
		}

		/// <summary>
		/// Whether a showing dialog lies over the view (dialogs are modal: only the topmost window takes touches).
		/// A touch outside a dialog that cancels on outside touches cancels it, as on Android.
		/// </summary>
		bool Covered(View view)
		{
			Dialog front = FrontDialog();
			if (front == null || Root(view) == front.Window.Decor)
				return false;
			if (front.CanceledOnTouchOutside)
			{
				Guard(front.Cancel);
				Settle(SettleMilliseconds);
				Screen();
			}
			else
			{
				Write("(a dialog is in front: only its views take touches)");
			}
			return true;
		}

		static string Unquote(string s)
		{
			if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
				return s.Substring(1, s.Length - 2);
			return s;
		}

		Android.Webkit.WebView VisibleWebView()
		{
			foreach (View view in Numbered)
			{
				Android.Webkit.WebView webView = view as Android.Webkit.WebView;
				if (webView != null)
					return webView;
			}
			return null;
		}

		/// <summary>The Back key: the top showing dialog takes it (cancelled when cancelable), else the top activity.</summary>
		void Back()
		{
			Activity top = ActivityStack.Top;
			if (top == null || ActivityStack.InBackground)
				return;
			List<Dialog> dialogs = Dialog.Showing(top);
			if (dialogs.Count > 0)
			{
				Dialog dialog = dialogs[dialogs.Count - 1];
				if (dialog.Cancelable)
					dialog.Cancel();
				else
					Write("(the dialog cannot be cancelled with Back)");
				return;
			}
			top.OnBackPressed();
		}

		/// <summary>Portrait and landscape swap; the activities (which all handle orientation changes) are told.</summary>
		void Rotate()
		{
			Resources resources = Resources.Current;
			Configuration configuration = new Configuration(resources.Configuration);
			configuration.Orientation = configuration.Orientation == Orientation.Landscape ? Orientation.Portrait : Orientation.Landscape;
			resources.Configuration = configuration;
			int width = resources.DisplayMetrics.WidthPixels;
			resources.DisplayMetrics.WidthPixels = resources.DisplayMetrics.HeightPixels;
			resources.DisplayMetrics.HeightPixels = width;
			foreach (Activity activity in ActivityStack.Activities.ToList())
				Guard(() => activity.OnConfigurationChanged(configuration));
		}

		void LowMemory()
		{
			foreach (Activity activity in ActivityStack.Activities.ToList())
				Guard(activity.OnLowMemory);
			if (Application != null)
				Guard(Application.OnLowMemory);
		}

		/// <summary>The app is closed: the activities are finished, the Application terminated, and the looper stops.</summary>
		void Quit()
		{
			foreach (Activity activity in Enumerable.Reverse(ActivityStack.Activities.ToList()))
				Guard(() => ActivityStack.FinishNow(activity));
			if (Application != null)
				Guard(Application.OnTerminate);
			Looper.MainLooper.Clear();
			terminated = true;
			Write("(the app has quit)");
		}
	}
}
