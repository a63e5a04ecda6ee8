using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CTI32Tests
{
    /// <summary>
    /// One run of the CTI32Engine program, as its README starts it, from a configuration written
    /// to a new folder: one SIP board (PRI) with port 1 (IN) and port 2 (INOUT), the example
    /// handler for inbound calls. Values in the constructor's defaults replace or add &lt;Default&gt;
    /// keys (null removes one).
    /// </summary>
    public sealed class EngineRun : IDisposable
    {
        public readonly string Dir, ConfigFile, LogFile;
        public readonly int MonitorPort = HmpFixture.FreePort(), ControlPort = HmpFixture.FreePort();
        public Process Process;
        public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();

        public static readonly string Bin = AppContext.BaseDirectory;
        /// <summary>The folder the program is started in; it is given the configuration's path from there.</summary>
        public string WorkingDirectory = Bin;

        public EngineRun(Dictionary<string, string> defaults = null, string more = "")
        {
            Dir = HmpFixture.NewDirectory();
            ConfigFile = Path.Combine(Dir, "engine.xml");
            LogFile = Path.Combine(Dir, "engine.log");
            File.Copy(Path.Combine(Bin, "welcome.wav"), Path.Combine(Dir, "welcome.wav"));
            var values = new Dictionary<string, string>
            {
                ["LogFile"] = LogFile, ["LogLevel"] = "0", ["LogMaxSize"] = "1000000", ["LogDisable"] = "false",
                ["ServerName"] = "CTI32", ["ServerLogin"] = "admin", ["ServerPassword"] = "secret",
                ["ServerIpPort"] = MonitorPort.ToString(), ["ServerUserDefinedFields"] = "0", ["ServerNumPorts"] = "2",
                ["DatabaseConnectString"] = "", ["NumBoards"] = "1", ["CTILogName"] = "cti32.log", ["CTILogOption"] = "0",
                ["PauseBeforeExecution"] = "0", ["LookForAnalogCallerID"] = "false", ["VoiceFormat"] = "Wave8Mulaw",
                ["PerfectCall"] = "0", ["VapFileName"] = Path.Combine(Bin, "prompts.vap"),
                ["DefaultDLL"] = Path.Combine(Bin, "ExampleHandler.dll"), ["DefaultMethod"] = "Inbound",
                ["DefaultType"] = "ExampleHandler.Handler", ["DnisMethod"] = "", ["SendStatsReport"] = "false",
                ["DispatchDLL"] = "", ["DispatchMethod"] = "", ["DispatchStopMethod"] = "", ["DispatchType"] = "",
                ["DelayAfterAnswer"] = "0", ["EmailServer"] = "", ["EmailTo"] = "", ["EmailFrom"] = "",
                ["PauseBetweenCallsMilliseconds"] = "0", ["TimeBetweenTouchTones"] = "0", ["LengthOfTouchTone"] = "0",
                ["UseGlobalCall"] = "true", ["GlobalCallProtocol"] = "SIP", ["UseHmpElements"] = "true",
            };
            foreach (var kv in defaults ?? new Dictionary<string, string>())
            {
                values[kv.Key] = kv.Value;
            }
            string keys = string.Concat(values.Where(kv => kv.Value != null).Select(kv => $"    <{kv.Key}>{kv.Value}</{kv.Key}>\n"));
            File.WriteAllText(ConfigFile, $@"<?xml version=""1.0"" encoding=""utf-8""?>
<CTI32Engine>
  <Default>
{keys}  </Default>
  <Boards>
    <ID>1</ID><Name>iptB1</Name><LineType>PRI</LineType><NumPorts>2</NumPorts>
    <Ports><ID>1</ID><TwoWay>IN</TwoWay><DefaultDID>8001</DefaultDID><Name>dxxxB1C1</Name><T1Name>iptB1T1</T1Name><Mask></Mask><UseDialMask>local</UseDialMask></Ports>
    <Ports><ID>2</ID><TwoWay>INOUT</TwoWay><DefaultDID>8002</DefaultDID><Name>dxxxB1C2</Name><T1Name>iptB1T2</T1Name><Mask></Mask></Ports>
  </Boards>
{more}</CTI32Engine>
");
        }

        /// <summary>Starts the program and waits until the engine is running.</summary>
        public EngineRun Start(string waitFor = "Starting thread for port 2")
        {
            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(Bin, "CTI32Engine"), Path.GetRelativePath(WorkingDirectory, ConfigFile))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                WorkingDirectory = WorkingDirectory,
            };
            psi.Environment["HMP_STANDIN_CONTROL_PORT"] = ControlPort.ToString();
            foreach (var kv in Environment)
            {
                psi.Environment[kv.Key] = kv.Value;
            }
            Process = Process.Start(psi);
            if (waitFor != null)
            {
                WaitLog(waitFor);
            }
            return this;
        }

        public string Log
        {
            get
            {
                using (FileStream f = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader r = new StreamReader(f))
                {
                    return r.ReadToEnd();
                }
            }
        }

        /// <summary>Waits for the log to hold text, and returns the log.</summary>
        public string WaitLog(string text, int ms = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                string log = File.Exists(LogFile) ? Log : "";
                if (log.Contains(text))
                {
                    return log;
                }
                if (watch.ElapsedMilliseconds > ms)
                {
                    throw new TimeoutException("The engine log has no \"" + text + "\":\n" + log);
                }
                Thread.Sleep(10);
            }
        }

        public string Far(string command)
        {
            return HmpFixture.Far(ControlPort, command);
        }

        public void Command(string line)
        {
            Process.StandardInput.WriteLine(line);
            Process.StandardInput.Flush();
        }

        /// <summary>Waits for the program to end and returns its exit code.</summary>
        public int Exit(int ms = 30000)
        {
            if (!Process.WaitForExit(ms))
            {
                throw new TimeoutException("The engine did not exit:\n" + Log);
            }
            return Process.ExitCode;
        }

        public const string Login = "<Login>admin</Login><Password>secret</Password>";

        /// <summary>
        /// Sends one document to the engine's monitor port, after a status login for the services
        /// that need one, and returns the first document of the reply.
        /// </summary>
        public string Monitor(string service, string tags = "", string until = "</XML>")
        {
            using (TcpClient client = new TcpClient("127.0.0.1", MonitorPort))
            {
                if (service != "S" && service != "M")
                {
                    MonitorSession(client, "S", Login, "</SystemStats>");
                }
                return MonitorSession(client, service, tags, until);
            }
        }

        /// <summary>
        /// Sends a document on an open monitor connection and reads until the reply holds until
        /// and ends a document, or the connection closes.
        /// </summary>
        public static string MonitorSession(TcpClient client, string service, string tags, string until, bool document = true, int ms = 10000)
        {
            NetworkStream ns = client.GetStream();
            byte[] request = Encoding.ASCII.GetBytes($"<?xml version=\"1.0\"?><XML><Service>{service}</Service>{tags}</XML>");
            ns.Write(request, 0, request.Length);
            StringBuilder reply = new StringBuilder();
            if (until == null)
            {
                return "";
            }
            byte[] buffer = new byte[65536];
            client.ReceiveTimeout = ms;
            while (!reply.ToString().Contains(until) || (document && !reply.ToString().EndsWith("</XML>")))
            {
                int n = ns.Read(buffer, 0, buffer.Length);
                if (n == 0)
                {
                    break;
                }
                reply.Append(Encoding.ASCII.GetString(buffer, 0, n));
            }
            return reply.ToString();
        }

        public void Dispose()
        {
            // The engine, and the text-to-speech listener it may have started.
            if (Process != null && !Process.HasExited)
            {
                Process.Kill(true);
            }
        }
    }
}
