// The tests' one shared helper: a fresh start of the app on the device stand-in against a new server stand-in.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Hosting;
using quanerel.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace quanerel.Tests
{
	/// <summary>
	/// Starts the server on 5252 and launches the app with its data cleared; Dispose quits the app and stops the
	/// server. The app's FileUtilities.Library is fixed at the first launch, so every test uses one data folder
	/// and only its contents are cleared.
	/// </summary>
	public class AppSession : IDisposable
	{
		public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "quanerel-tests-" + Environment.ProcessId);

		public RestServer Server;
		public Device Device;
		public readonly StringWriter Log = new StringWriter();
		public string Screen = "";

		public AppSession() : this(true)
		{
		}

		public AppSession(bool launch)
		{
			Clear();
			// The port may still be held for a moment by a server that just stopped.
			for (int i = 0; ; i++)
			{
				try
				{
					Server = new RestServer(5252, null) { UploadFolder = DataFolder + "-uploads" };
					Server.Start();
					break;
				}
				catch (System.Net.HttpListenerException) when (i < 300)
				{
					System.Threading.Thread.Sleep(200);
				}
			}
			Device = new Device(typeof(quanerel.norreVan.quanerelApplication).Assembly, DataFolder, Log) { SettleMilliseconds = 250 };
			if (launch)
				Launch();
		}

		static void Clear()
		{
			if (!Directory.Exists(DataFolder))
				return;
			foreach (string dir in Directory.GetDirectories(DataFolder))
				Directory.Delete(dir, true);
			foreach (string file in Directory.GetFiles(DataFolder))
				File.Delete(file);
		}

		public void Launch()
		{
			Device.Launch();
			WaitFor("== RegisterScreen ==", "== LoginScreen ==");
		}

		/// <summary>Runs a device command and returns the screen it printed.</summary>
		public string Do(string command)
		{
			Screen = Device.Execute(command);
			return Screen;
		}

		/// <summary>Lets the app run until the screen shows one of the texts (or the time is up); returns the screen.</summary>
		public string WaitFor(params string[] texts)
		{
			return Until(() => texts.Any(t => Screen.Contains(t)), 8000);
		}

		public string Until(Func<bool> condition, int ms)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (true)
			{
				Device.Settle(50);
				Screen = Device.Screen();
				if (condition() || clock.ElapsedMilliseconds > ms)
					return Screen;
			}
		}

		/// <summary>Quits the app and starts it again on the same data (the server keeps its state).</summary>
		public void Relaunch(bool online = true)
		{
			Device.Execute("quit");
			Device = new Device(typeof(quanerel.norreVan.quanerelApplication).Assembly, DataFolder, Log) { SettleMilliseconds = 250, NetworkConnected = online };
			Launch();
		}

		/// <summary>Taps, waits for the text, then lets the screen transition end.</summary>
		public string Open(string tap, string expect)
		{
			Do("tap " + tap);
			WaitFor(expect);
			return Do("wait 400");
		}

		/// <summary>The number of the first view line showing "text" that follows a line holding after.</summary>
		public string Number(string text, string after = "")
		{
			int from = Screen.IndexOf(after);
			Match m = new Regex("\\[(\\d+)\\] \\w+ \"" + Regex.Escape(text) + "\"").Match(Screen, Math.Max(0, from));
			Assert.True(m.Success, "no \"" + text + "\" after \"" + after + "\" on\n" + Screen);
			return m.Groups[1].Value;
		}

		/// <summary>Follows the visible web view's link with that label.</summary>
		public string Link(string label)
		{
			Match m = new Regex("link: (\\S+) \"" + Regex.Escape(label) + "\"").Match(Screen);
			Assert.True(m.Success, "no link \"" + label + "\" on\n" + Screen);
			return Do("link " + m.Groups[1].Value);
		}

		/// <summary>The count shown on a menu item.</summary>
		public int Count(string item)
		{
			Match m = new Regex("\"" + Regex.Escape(item) + "\"\\s*\\[\\d+\\] RelativeLayout\\s*\\[\\d+\\] TextView \"(\\d+)\"").Match(Screen);
			Assert.True(m.Success, "no count on \"" + item + "\" in\n" + Screen);
			return int.Parse(m.Groups[1].Value);
		}

		public void Register()
		{
			Do("type Access code DEMO-1234");
			Do("tap Register");
			WaitFor("== LoginScreen ==");
		}

		public void Login()
		{
			Login("demo", "demo123");
			WaitFor("== HomeScreen ==");
			WaitFor("Inbox");
		}

		public void Login(string username, string password)
		{
			Do("type Username " + username);
			Do("type Password " + password);
			Do("tap Log in");
		}

		/// <summary>Registered, logged in and on the home menu.</summary>
		public void Home()
		{
			Register();
			Login();
		}

		public int Requests(string path)
		{
			return Server.RequestLog.Count(r => r.EndsWith(" " + path));
		}

		public void Dispose()
		{
			try
			{
				Device.Execute("quit");
			}
			finally
			{
				Server.Stop();
				Device.Settle(0);
			}
		}
	}
}
