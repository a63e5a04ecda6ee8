using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using CTI32NetLib;
using Xunit;

namespace CTI32Tests
{
    /// <summary>
    /// Starts cti once in HmpElements mode, with the stand-in server's control port on a free
    /// loopback port, and plays the far end of calls through that port.
    /// </summary>
    public sealed class HmpFixture
    {
        static readonly object once = new object();
        static int controlPort, nextLine;
        public static readonly List<string> Log = new List<string>();

        public HmpFixture()
        {
            lock (once)
            {
                if (controlPort != 0)
                {
                    return;
                }
                controlPort = FreePort();
                Environment.SetEnvironmentVariable("HMP_STANDIN_CONTROL_PORT", controlPort.ToString());
                cti.Library = Library.HmpElements;
                cti.LogMessageEvent += s => { lock (Log) Log.Add(s); };
                Assert.Equal(0, cti.Start("", 0, "", 0));
                Assert.Equal("OK", Far("ANSWERMODE * ANSWER"));
            }
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Sends one command to the stand-in's control port and returns its answer.</summary>
        public static string Far(string command)
        {
            return Far(controlPort, command);
        }

        public static string Far(int port, string command)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true })
            {
                writer.WriteLine(command);
                return reader.ReadLine();
            }
        }

        /// <summary>A voice device and a SIP channel of new names, routed together.</summary>
        public static void OpenLine(out int voice, out int sip, out string sipName)
        {
            int n = Interlocked.Increment(ref nextLine);
            sipName = "iptB1T" + n;
            voice = cti.OpenVoicePort("dxxxB1C" + n, 0, 0);
            sip = cti.OpenGCPort(sipName, 0, "SIP");
            Assert.Equal(0, cti.Route(cti.RouteEnum.DOROUTE, voice, cti.DevType.SC_VOX, sip, cti.DevType.SC_SIP_NATIVE));
        }

        /// <summary>Places a call from ani to dnis on a new line, waits for the offer and answers it.</summary>
        public static void AnsweredCall(out int voice, out int sip, out string sipName, string ani = "5551000", string dnis = "8001")
        {
            OpenLine(out voice, out sip, out sipName);
            ManualResetEvent offered = new ManualResetEvent(false);
            cti.SetCallBack(sip, () => offered.Set());
            Assert.Equal("OK", Far("CALL " + sipName + " " + ani + " " + dnis + " Pat Caller"));
            Assert.True(offered.WaitOne(5000), "no offer");
            Assert.Equal(0, cti.SetHook(sip, cti.HookState.OFFHOOK));
        }

        public static string NewDirectory()
        {
            return Directory.CreateTempSubdirectory("cti").FullName;
        }
    }

    static class TestSettings
    {
        /// <summary>
        /// The library's settings come from this assembly's config file (app.config), which points
        /// the default SIP hosts at this machine; the test host would otherwise read its own.
        /// </summary>
        [ModuleInitializer]
        internal static void UseThisAssemblysConfig()
        {
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", typeof(TestSettings).Assembly.Location + ".config");
        }
    }

    [CollectionDefinition("Hmp")]
    public class HmpCollection : ICollectionFixture<HmpFixture> { }
}
