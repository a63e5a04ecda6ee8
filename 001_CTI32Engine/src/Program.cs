using System;
using System.IO;
using System.Threading;

namespace CTI32Engine
{
	/// <summary>
	/// The engine program: CTI32Engine &lt;config.xml&gt;. It starts the engine, then reads
	/// commands from standard input: "stop" stops it at once, "controlled" lets the calls finish
	/// first; the end of the input stops it too. It exits with 1 when the start fails. Like a
	/// service, it runs in its own folder: the configuration's relative paths, the library's
	/// EnglishVapMap.xml and the text-to-speech program are found there.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("Usage: CTI32Engine <config.xml>");
				Environment.Exit(2);
			}

			string configFile = Path.GetFullPath(args[0]);
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			Engine engine = new Engine();
			ManualResetEvent failed = new ManualResetEvent(false);
			engine.ShuttingDown += () => failed.Set();
			try
			{
				engine.Start(configFile);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("The engine did not start: " + e.Message.Split('\n')[0]);
				Environment.Exit(1);
			}

			string command = null;
			ManualResetEvent commanded = new ManualResetEvent(false);
			Thread reader = new Thread(() =>
			{
				string line;
				while (command == null && (line = Console.ReadLine()) != null)
				{
					line = line.Trim().ToLower();
					if (line == "stop" || line == "controlled")
						command = line;
					else if (line.Length > 0)
						Console.WriteLine("Commands: stop, controlled");
				}
				commanded.Set();
			});
			reader.IsBackground = true;
			reader.Start();

			WaitHandle.WaitAny(new WaitHandle[] { failed, commanded });
			// Either stop waits out the start.
			while (Engine.CtiEngineState == CtiEngineState.Starting && !failed.WaitOne(200))
			{
			}
			if (failed.WaitOne(0))
			{
				Console.Error.WriteLine("The engine did not start: " + engine.exception);
				Environment.Exit(1);
			}

			if (command == "controlled")
			{
				engine.ControlledStop();
				// The engine stops once every line has finished its call.
				while (Engine.CtiEngineState == CtiEngineState.StoppingControlled && !AllLinesStopped())
					Thread.Sleep(200);
			}
			engine.Stop();
			Environment.Exit(0);
		}

		private static bool AllLinesStopped()
		{
			ConfigData cfg = Engine.gCfg;
			for (int i = 0; i < cfg.numPorts; i++)
			{
				if (cfg.channelData[i].shutdown != 2)
					return false;
			}
			return true;
		}
	}
}
