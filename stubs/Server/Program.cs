// Stand-in for the app's REST server: the console entry that runs RestServer until Enter or Ctrl+C.
// Usage: quanerel.Server [--port N] [--data FILE] [--session-timeout SECONDS]
using System;
using System.Threading;

namespace quanerel.Server
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 5252;
			string dataFile = null;
			int sessionTimeout = -1;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length)
					port = int.Parse(args[++i]);
				else if (args[i] == "--data" && i + 1 < args.Length)
					dataFile = args[++i];
				else if (args[i] == "--session-timeout" && i + 1 < args.Length)
					sessionTimeout = int.Parse(args[++i]);
				else
				{
					Console.Error.WriteLine("Usage: quanerel.Server [--port N] [--data FILE] [--session-timeout SECONDS]");
					return 2;
				}
			}

			using (RestServer server = new RestServer(port, dataFile))
			{
				if (sessionTimeout >= 0)
					server.SessionTimeout = TimeSpan.FromSeconds(sessionTimeout);
				server.Start();
				Console.WriteLine("Server stand-in listening on http://localhost:" + port + "/ (sessions end after " + server.SessionTimeout + " unused, uploads go to " + server.UploadFolder + ")");
				Console.WriteLine("Press Enter or Ctrl+C to stop.");

				ManualResetEventSlim stop = new ManualResetEventSlim(false);
				Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
				// Enter stops the server; with no console input (end of input) only Ctrl+C does.
				new Thread(() => { if (Console.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();

				int printed = 0;
				while (!stop.Wait(200))
				{
					var log = server.RequestLog;
					for (; printed < log.Count; printed++)
						Console.WriteLine(log[printed]);
				}
			}
			Console.WriteLine("Server stand-in stopped.");
			return 0;
		}
	}
}
