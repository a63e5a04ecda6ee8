/*
 * Drives the engine's monitor server over TCP. Each test starts an engine through EngineRun, sends
 * one-letter service codes with XML bodies through run.Monitor or EngineRun.MonitorSession, and
 * checks the replies and the engine log. A connection must log in with the Login body before any
 * other service is served. The long-lived sessions here log in on their own TcpClient and then
 * reuse it. Several tests first place a far-end call so that port 1 is busy when a service acts on
 * it.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace CTI32Tests
{
    /// <summary>The monitor server's service codes, over TCP to a running engine.</summary>
    [Collection("Hmp")]
    public class MonitorTests
    {
        /// <summary>
        /// The login body with the valid credentials, shared with EngineRun.
        /// </summary>
        const string Login = EngineRun.Login;

        static EngineRun StartWithCall()
        {
            // The tap and record tests below act through port 2 while the call on port 1 waits in
            // its module.
            EngineRun run = new EngineRun(new Dictionary<string, string> { ["NumFaxPorts"] = "2" }).Start();
            Assert.Equal("OK", run.Far("CALL iptB1T1 5551000 8001 Pat"));
            run.WaitLog("(1): Calling Module");
            return run;
        }

        [Fact]
        public void StatusNeedsTheLoginAndDumpsEveryValue()
        {
            using (EngineRun run = new EngineRun().Start())
            {
                // A wrong password gets an empty reply instead of the status.
                Assert.Equal("", run.Monitor("S", "<Login>admin</Login><Password>wrong</Password>"));
                // Any other service is refused until the connection has logged in.
                using (TcpClient stranger = new TcpClient("127.0.0.1", run.MonitorPort))
                {
                    // A new connection that never logged in gets nothing for service B, and the
                    // engine logs the refusal.
                    Assert.Equal("", EngineRun.MonitorSession(stranger, "B", "<Port>1</Port>", "\n", false));
                }
                run.WaitLog("Service B refused: not logged in");
                // The reply is read up to the closing SystemStats tag, because the status arrives
                // as one document listing every port.
                string status = run.Monitor("S", Login, "</SystemStats>");
                Assert.Contains("<Login><udfCount>0</udfCount><NumberPorts>2</NumberPorts></Login>", status);
                Assert.Contains("<SystemStart>", status);
                Assert.Contains("<Port><ID>2</ID><PortStatus>Idle</PortStatus>", status);
            }
        }

        [Fact]
        public void MonitorStreamsTheLogAfterTheLogin()
        {
            using (EngineRun run = new EngineRun().Start())
            using (TcpClient wrong = new TcpClient("127.0.0.1", run.MonitorPort))
            using (TcpClient client = new TcpClient("127.0.0.1", run.MonitorPort))
            {
                // A wrong login on the same service gets an empty answer and no log stream.
                Assert.Equal("", EngineRun.MonitorSession(wrong, "M", "<Login>admin</Login><Password>wrong</Password><LogLevel>0</LogLevel>", "\n", false));
                // The right login is answered with "Monitor Login Accepted!", and the same
                // connection then goes on receiving engine log lines without a further request.
                Assert.Contains("Monitor Login Accepted!", EngineRun.MonitorSession(client, "M", Login + "<LogLevel>0</LogLevel>", "Accepted!", false));
                Assert.Equal("OK", run.Far("CALL iptB1T1 5551000 8001 Pat"));
                // The call placed after the login shows up on this connection as its Inbound call
                // 1 log line.
                Assert.Contains("Inbound call 1 - DNIS: 8001", EngineRun.MonitorSession(client, "", "", "Inbound call 1", false));
            }
        }

        [Fact]
        public void RefreshSendsWhatChangedSinceTheLastOne()
        {
            using (EngineRun run = new EngineRun().Start())
            {
                // LastRefresh counts in whole seconds.
                System.Threading.Thread.Sleep(1100);
                // A LastRefresh far in the past asks for everything, including idle port 1. The
                // reply carries the new LastRefresh stamp, which is taken out on the next line.
                string all = run.Monitor("R", "<LastRefresh>2000-01-01</LastRefresh>");
                Assert.Contains("<Port><ID>1</ID><PortStatus>Idle</PortStatus>", all);
                string last = Regex.Match(all, "<LastRefresh>(.*?)</LastRefresh>").Groups[1].Value;
                // The second pause puts the call's change in a later whole second than that stamp.
                System.Threading.Thread.Sleep(1100);
                Assert.Equal("OK", run.Far("CALL iptB1T1 5551000 8001 Pat"));
                run.WaitLog("(1): Inbound call 1");
                // With that stamp, only what changed since comes back: port 1's new state and
                // DNIS, but neither the untouched port 2 nor the system start time.
                string changes = run.Monitor("R", "<LastRefresh>" + last + "</LastRefresh>");
                Assert.Contains("<PortStatus>Inbound Call</PortStatus>", changes);
                Assert.Contains("<DNIS>8001</DNIS>", changes);
                Assert.DoesNotContain("<ID>2</ID>", changes);
                Assert.DoesNotContain("<SystemStart>", changes);
            }
        }

        [Fact]
        public void TestDialIsDialledOnTheAskedPort()
        {
            using (EngineRun run = new EngineRun(new Dictionary<string, string> { ["NumFaxPorts"] = "2" }).Start())
            {
                // Service T dials 5550100 from port 2 with caller ID 5551111 and call progress on.
                // The first request sends no fax, so the call just connects and ends.
                string dial = "<Port>2</Port><PhoneNumber>5550100</PhoneNumber><OutboundCallerId>5551111</OutboundCallerId><CallProgress>1</CallProgress>";
                Assert.Contains("Test Dial Issued for port 2!", run.Monitor("T", dial + "<SendFax>false</SendFax><SendFaxFile></SendFaxFile>"));
                run.WaitLog("(2): Dialed 5550100: CR_CNCT");
                run.WaitLog("(2): Call 1 ended");

                string fax = Path.Combine(run.Dir, "fax.txt");
                File.WriteAllText(fax, "A one-page fax.");
                // The second request sends the text file as a fax on the same port, and the log
                // reports return code 0 and 1 page.
                Assert.Contains("Test Dial Issued for port 2!", run.Monitor("T", dial + "<SendFax>true</SendFax><SendFaxFile>" + fax + "</SendFaxFile>"));
                run.WaitLog("(2): Test fax " + fax + ": RC 0, 1 pages to 5550100");
                // Asking for port 9, outside this run's lines, answers Test Dial Failed.
                Assert.Contains("Test Dial Failed", run.Monitor("T", dial.Replace("<Port>2", "<Port>9") + "<SendFax>false</SendFax><SendFaxFile></SendFaxFile>"));
            }
        }

        [Fact]
        public void LineTapListensUntilTheTapperHangsUp()
        {
            using (EngineRun run = StartWithCall())
            {
                // Service L, given port 1 and the number 5550200, starts a tap that runs on port
                // 2.
                run.Monitor("L", "<Port>1</Port><PhoneNumber>5550200</PhoneNumber>", null);
                run.WaitLog("(2): Tapping port 1");
                // Hanging up the far end of iptB1T2, port 2's channel, ends the tap.
                Assert.Equal("OK", run.Far("HANGUP iptB1T2"));
                run.WaitLog("(2): Tap of port 1 ended");
            }
        }

        [Fact]
        public void LineRecordIsStreamedUntilItIsStopped()
        {
            using (EngineRun run = StartWithCall())
            using (TcpClient stream = new TcpClient("127.0.0.1", run.MonitorPort))
            {
                // The stream connection logs in first, because the recorded data and the done
                // notice for port 1 arrive on it and not on the one-shot requests.
                EngineRun.MonitorSession(stream, "S", Login, "</SystemStats>");
                Assert.Contains("Line Record Launched!", run.Monitor("E", "<Port>1</Port>"));
                run.WaitLog("(2): Recording port 1 into");
                // A second record request for a port that is already recording is refused with its
                // own message.
                Assert.Contains("Port 1 is already being recorded!", run.Monitor("E", "<Port>1</Port>"));
                // The half-second pause lets some recorded data build up before service Z asks for
                // it.
                System.Threading.Thread.Sleep(500);
                string data = EngineRun.MonitorSession(stream, "Z", "<Port>1</Port>", "</PortStreamData>");
                Assert.Contains("<PortStreamData><Port>1</Port>", data);
                Assert.Contains("<Data>52494646", data);

                // Service F stops the recording: it ends with TM_USRSTOP, the stream connection
                // gets PortStreamingDone, and a second F finds nothing to stop.
                Assert.Contains("Line Record Is Being Stopped for port 1", run.Monitor("F", "<Port>1</Port>"));
                run.WaitLog("(2): Recording of port 1 ended (TM_USRSTOP)");
                Assert.Contains("<PortStreamingDone><Port>1</Port></PortStreamingDone>", EngineRun.MonitorSession(stream, "", "", "PortStreamingDone"));
                Assert.Contains("Port 1 was not being recorded!", run.Monitor("F", "<Port>1</Port>"));

                // Service N ends streaming on this connection, which the engine logs as a stop
                // stream request.
                EngineRun.MonitorSession(stream, "N", "", "", false);
                run.WaitLog("Received Stop Stream Request.");

                // Port 2, the one outbound line, cannot record itself (or is still busy): the request
                // is queued, and cancelling it frees the port for the next request.
                Assert.Contains("Queue", run.Monitor("E", "<Port>2</Port>"));
                Assert.Contains("Port 2 record request cancelled.", run.Monitor("F", "<Port>2</Port>"));
                // After the cancel, a new request for port 2 is taken into the queue again.
                Assert.Contains("Queue", run.Monitor("E", "<Port>2</Port>"));
            }
        }

        [Fact]
        public void ClearStopsEveryLineThread()
        {
            using (EngineRun run = new EngineRun().Start())
            {
                // Service C stops both line threads, and the log shows this line by line.
                run.Monitor("C", "", null);
                run.WaitLog("(1): Line thread stopped");
                run.WaitLog("(2): Line thread stopped");
            }
        }

        [Fact]
        public void SetHookHangsUpThePort()
        {
            using (EngineRun run = StartWithCall())
            {
                // Service H puts port 1 on hook, and the handler's call then ends with a
                // HangupException.
                Assert.Contains("SetHook Command Sent.", run.Monitor("H", "<Port>1</Port>"));
                Assert.Contains("ended with HangupException", run.WaitLog("(1): Call 1 ended"));
            }
        }
    }
}
