using System;
using System.Threading;

namespace CTI32Engine
{
	/// <summary>
	/// The engine program: CTI32Engine &lt;config.xml&gt;. It starts the engine, then reads
	/// commands from standard input: "stop" stops it at once, "controlled" lets the calls finish
	/// first; the end of the input stops it too. It exits with 1 when the start fails.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("Usage: CTI32Engine <config.xml>");
				return 2;
			}

			Engine engine = new Engine();
			ManualResetEvent failed = new ManualResetEvent(false);
			engine.ShuttingDown += () => failed.Set();
			try
			{
				engine.Start(args[0]);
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

			if (WaitHandle.WaitAny(new WaitHandle[] { failed, commanded }) == 0)
			{
				Console.Error.WriteLine("The engine did not start: " + engine.exception);
				Environment.Exit(1);
			}

			if (command == "controlled")
			{
				while (Engine.CtiEngineState == CtiEngineState.Starting && !failed.WaitOne(200))
				{
				}
				engine.ControlledStop();
				// The engine stops once every line has finished its call.
				while (Engine.CtiEngineState == CtiEngineState.StoppingControlled && !AllLinesStopped())
					Thread.Sleep(200);
			}
			engine.Stop();
			Environment.Exit(0);
			return 0;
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
