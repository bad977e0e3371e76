// The start: the host's part only. It runs the server stand-in in this process, launches the app on the device
// stand-in (pumping its looper on this, the main, thread) and passes device commands from standard input, one a line.
using System;
using System.IO;
using Android.Hosting;

namespace quanerel.Example
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string dataFolder = Path.Combine(Path.GetTempPath(), "quanerel-data");
			bool fresh = false;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data" && i + 1 < args.Length)
					dataFolder = args[++i];
				else if (args[i] == "--fresh")
					fresh = true;
				else
				{
					Console.Error.WriteLine("usage: example [--data DIR] [--fresh]");
					return 2;
				}
			}
			if (fresh && Directory.Exists(dataFolder))
				Directory.Delete(dataFolder, true);

			var server = new quanerel.Server.RestServer(5252, null);
			server.Start();
			try
			{
				Device device = new Device(typeof(quanerel.norreVan.quanerelApplication).Assembly, dataFolder, Console.Out);
				device.Launch();
				device.Execute("screen");
				string line;
				while ((line = Console.ReadLine()) != null)
				{
					if (line.Trim() == "")
						continue;
					Console.WriteLine("> " + line.Trim());
					device.Execute(line);
					if (line.Trim().ToLowerInvariant() == "quit")
						return 0;
				}
				device.Execute("quit");
			}
			finally
			{
				server.Stop();
			}
			return 0;
		}
	}
}
