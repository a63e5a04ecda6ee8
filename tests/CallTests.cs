using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace CTI32Tests
{
    /// <summary>Calls on the lines of a running engine, with the stand-in playing the far end.</summary>
    [Collection("Hmp")]
    public class CallTests
    {
        /// <summary>
        /// This configuration loads TestHandlers.Dispatch, started and stopped through the named
        /// methods, and asks for two fax ports; FaxResourcesAreGotAndFreed expects that count as
        /// RC:2.
        /// </summary>
        static readonly Dictionary<string, string> Dispatch = new Dictionary<string, string>
        {
            ["DispatchDLL"] = EngineRun.Bin + "TestHandlers.dll", ["DispatchType"] = "TestHandlers.Dispatch",
            ["DispatchMethod"] = "Start", ["DispatchStopMethod"] = "Stop", ["NumFaxPorts"] = "2",
        };

        /// <summary>
        /// This builds the tags of a "U" monitor document: Parm1 names the action for the dispatch
        /// handler, and the other parameters are its arguments. For example, Queue("port", "2",
        /// handler, "5550002") names port 2, the library and the number.
        /// </summary>
        static string Queue(string parm1, string parm2 = "", string parm3 = "", string parm4 = "")
        {
            return $"<Parm1>{parm1}</Parm1><Parm2>{parm2}</Parm2><Parm3>{parm3}</Parm3><Parm4>{parm4}</Parm4>";
        }

        [Fact]
        public void InboundCallRunsTheExampleHandler()
        {
            using (EngineRun run = new EngineRun().Start())
            {
                Assert.Equal("OK", run.Far("CALL iptB1T1 5551000 8001 Pat Caller"));
                run.WaitLog("(1): Inbound call 1 - DNIS: 8001 ANI: 5551000 Name: Pat Caller");
                // Waiting for GetDigits means the digits are sent only once the handler is
                // collecting them.
                run.WaitLog("GetDigits");
                Assert.Equal("OK", run.Far("DIGITS iptB1T1 4321#"));
                string log = run.WaitLog("(1): Call 1 ended");
                Assert.Contains("(1): Account: 4321", log);
                // The handler's recording for call 1 is written to the messages folder under the
                // run's directory.
                Assert.True(File.Exists(Path.Combine(run.Dir, "messages", "message.1.wav")));
                // The line is free again and takes the next call.
                Assert.Equal("OK", run.Far("CALL iptB1T1 5551001 8001 Lee"));
                run.WaitLog("(1): Inbound call 2 - DNIS: 8001 ANI: 5551001");
            }
        }

        [Fact]
        public void CallerHangingUpEndsTheHandlerAndFreesTheLine()
        {
            using (EngineRun run = new EngineRun().Start())
            {
                Assert.Equal("OK", run.Far("CALL iptB1T1 5551000 8001 Pat"));
                // The hangup is sent while a prompt is playing, so the handler is stopped before
                // it reads any digits.
                run.WaitLog("VoiceResource::Play");
                Assert.Equal("OK", run.Far("HANGUP iptB1T1"));
                string log = run.WaitLog("(1): Call 1 ended");
                Assert.Contains("ended with HangupException", log);
                Assert.DoesNotContain("(1): Account", log);
                Assert.Equal("OK", run.Far("CALL iptB1T1 5551000 8001 Pat"));
                run.WaitLog("(1): Inbound call 2");
            }
        }

        [Fact]
        public void HandlerLibraryReplacedOnDiskServesTheNextCall()
        {
            // The library is copied to its own folder, so the test can rewrite and delete it
            // without touching the build output.
            string dir = HmpFixture.NewDirectory(), dll = Path.Combine(dir, "Handler.dll");
            File.Copy(EngineRun.Bin + "ExampleHandler.dll", dll);
            var cache = new Dictionary<string, string> { ["UseDllCache"] = "true", ["DefaultDLL"] = dll };
            using (EngineRun run = new EngineRun(cache).Start())
            {
                Assert.Equal("OK", run.Far("CALL iptB1T1 5551000 8001 Pat"));
                run.WaitLog("InvokeCTIMethod (Normal)");
                run.Far("HANGUP iptB1T1");
                run.WaitLog("(1): Call 1 ended");
                // With the DLL cache on, the first load runs from a copy whose name ends in
                // HandlerV0.dll; after the rewrite below, the next call expects HandlerV1.dll.
                Assert.Matches("InvokeCTIMethod \\(Normal\\): ExampleHandler.Handler, Inbound, .*HandlerV0.dll", run.Log);

                // Rewritten on disk: after its ten seconds to settle, the new copy takes the calls.
                File.WriteAllBytes(dll, File.ReadAllBytes(EngineRun.Bin + "ExampleHandler.dll"));
                run.WaitLog("Changed " + dll);
                // This is half a second more than the ten seconds the changed file is given to
                // settle before it is reloaded.
                Thread.Sleep(10500);
                Assert.Equal("OK", run.Far("CALL iptB1T1 5551000 8001 Pat"));
                run.WaitLog("(1): Calling Module");
                run.Far("HANGUP iptB1T1");
                run.WaitLog("(1): Call 2 ended");
                Assert.Matches("InvokeCTIMethod \\(Normal\\): ExampleHandler.Handler, Inbound, .*HandlerV1.dll", run.Log);

                // Gone when its reload runs: the reload fails and the engine goes on.
                File.WriteAllBytes(dll, File.ReadAllBytes(EngineRun.Bin + "ExampleHandler.dll"));
                // The delete follows the write at once, so the change is seen but the file is gone
                // when the delayed reload runs.
                File.Delete(dll);
                run.WaitLog("Reload of " + dll + " failed");
                Assert.False(run.Process.HasExited);
            }
        }

        [Fact]
        public void OutboundCallsFromCodeRunTheOutboundMethod()
        {
            using (EngineRun run = new EngineRun(Dispatch).Start("Dispatch started"))
            {
                string handler = EngineRun.Bin + "ExampleHandler.dll";
                // With until null, Monitor logs in with "S", sends the document and returns
                // without reading a reply; the log lines show the result.
                run.Monitor("U", Queue("launch", handler, "5550001"), null);
                run.WaitLog("Dispatch: launch 5550001 - 0");
                run.WaitLog("(2): Connected to 5550001");
                run.WaitLog("(2): Call 1 ended");

                run.Monitor("U", Queue("port", "2", handler, "5550002"), null);
                run.WaitLog("Dispatch: handle 1 for port 2");
                run.WaitLog("(2): Connected to 5550002");
                run.WaitLog("(2): Call 2 ended");

                // Port 2 is the only one that dials out: reserved once, then none is left until it is cancelled.
                run.Monitor("U", Queue("cancel"), null);
                run.WaitLog("Dispatch: handle 1 then -1");
                run.WaitLog("Dispatch: cancelled, port 2 busy False");
            }
        }

        [Fact]
        public void DialWorkerOutcomesReachTheHooksAndDialerStats()
        {
            using (EngineRun run = new EngineRun(Dispatch).Start("Dispatch started"))
            {
                // The far end now answers 5550009 as busy, so the second launch gives the
                // not-connected outcome while the first connects.
                Assert.Equal("OK", run.Far("ANSWERMODE 5550009 BUSY"));
                run.Monitor("U", Queue("launch", EngineRun.Bin + "ExampleHandler.dll", "5550008"), null);
                run.WaitLog("(2): Call 1 ended");
                run.Monitor("U", Queue("launch", EngineRun.Bin + "ExampleHandler.dll", "5550009"), null);
                string log = run.WaitLog("(2): Call 2 ended");
                Assert.Contains("(2): Connected to 5550008", log);
                Assert.Contains("(2): Not connected to 5550009: CR_BUSY", log);

                // The early LastRefresh date is sent with "R" so the reply covers both dialed
                // calls.
                string stats = run.Monitor("R", "<LastRefresh>2000-01-01</LastRefresh>");
                Assert.Contains("<NumbersDialed>2</NumbersDialed>", stats);
                Assert.Contains("<Connected>1</Connected>", stats);
                Assert.Contains("<Busy>1</Busy>", stats);
            }
        }

        [Fact]
        public void FaxResourcesAreGotAndFreed()
        {
            using (EngineRun run = new EngineRun(Dispatch).Start("Dispatch started"))
            {
                Assert.Contains("Fax Resources started - RC:2", run.Log);
                run.Monitor("U", Queue("fax"), null);
                run.WaitLog("Dispatch: fax resource 1, then 2");
                run.WaitLog("Dispatch: fax resource freed 0");
            }
        }

        [Fact]
        public void BusiedOutLineTakesNoCall()
        {
            using (EngineRun run = new EngineRun().Start())
            {
                // "B" busies out port 1 and "A" below cancels it, each answering with a
                // confirmation text.
                Assert.Contains("BusyOut Command Sent.", run.Monitor("B", "<Port>1</Port>"));
                run.WaitLog("(1): BusyOutStatus: Busied Out");
                Assert.Equal("OK", run.Far("CALL iptB1T1 5551000 8001 Pat"));
                run.WaitLog("(1): Line is busy: the offered call is not answered");

                Assert.Contains("Cancel BusyOut Command Sent.", run.Monitor("A", "<Port>1</Port>"));
                run.WaitLog("(1): BusyOutStatus: Normal Operation");
                // The call offered while the line was busied out must never have reached the
                // handler.
                Assert.DoesNotContain("Inbound call", run.Log);
                Assert.Equal("OK", run.Far("CALL iptB1T1 5551000 8001 Pat"));
                run.WaitLog("(1): Inbound call 1");
            }
        }
    }
}
