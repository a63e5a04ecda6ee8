/*
 * Checks how the engine starts and the ways it can be stopped. Most tests run it through EngineRun
 * with a generated configuration, send console commands or far-end calls, and then read the exit
 * code and the log text it wrote. The rest build parts directly in this process: the statistics
 * thread of a LineThread, a DialWorker subclass, the rotation of a Log file, and an Engine in
 * native mode. The native helper puts cti.Library and the static state event back afterwards. The
 * class sits in the Hmp collection, so it shares HmpFixture and its tests run one at a time with
 * the other classes there.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CTI32Engine;
using CTI32NetLib;
using Xunit;

namespace CTI32Tests
{
    /// <summary>The engine started from a configuration, and its stops.</summary>
    [Collection("Hmp")]
    public class EngineTests
    {
        [Fact]
        public void StartsInHmpElementsModeAndStopsOnCommand()
        {
            using (EngineRun run = new EngineRun().Start())
            {
                string log = run.Log;
                // The default configuration has two lines, and these lines show the voice device
                // of the first and the SIP port of the second being opened.
                Assert.Contains("*** SYSTEM CONFIGURED FOR HMP ELEMENTS ***", log);
                Assert.Contains("CTI Started", log);
                Assert.Contains("dxxxB1C1 started - chdev: 1", log);
                Assert.Contains("HmpInterface::OpenGCPort - Completed For Port iptB1T2", log);
                // "stop" ends both line threads; exit code 0 and the absence of "Threads did not
                // stop" show that each thread finished in time.
                run.Command("stop");
                Assert.Equal(0, run.Exit());
                log = run.Log;
                Assert.Contains("(1): Line thread stopped", log);
                Assert.Contains("(2): Line thread stopped", log);
                Assert.Contains("CTI Stopped", log);
                Assert.DoesNotContain("Threads did not stop", log);
            }
        }

        [Fact]
        public void StartsFromAnotherFolderAndTheEndOfTheInputWhileStartingStopsIt()
        {
            using (EngineRun run = new EngineRun())
            {
                // The process is started in run.Dir instead of the usual working directory, so
                // start-up must not depend on the folder it is started from.
                run.WorkingDirectory = run.Dir;
                // Start(null) is used as in the runs below that never report a normal start.
                // Closing standard input at once ends the engine while it is still starting, and
                // it still stops both line threads and exits with 0.
                run.Start(null).Process.StandardInput.Close();
                Assert.Equal(0, run.Exit());
                Assert.Contains("(2): Line thread stopped", run.Log);
                Assert.Contains("CTI Stopped", run.Log);
            }
        }

        [Fact]
        public void MissingKeyIsReportedAndTheEngineDoesNotRun()
        {
            // Mapping NumBoards to null leaves that key out, and the engine names it as
            // Default/NumBoards, exits with 1 and never logs CTI Started.
            using (EngineRun run = new EngineRun(new Dictionary<string, string> { ["NumBoards"] = null }).Start(null))
            {
                Assert.Equal(1, run.Exit());
                Assert.Contains("Configuration value not found: Default/NumBoards", run.Log);
                Assert.DoesNotContain("CTI Started", run.Log);
            }
        }

        [Fact]
        public void ControlledStopLetsTheCallFinish()
        {
            using (EngineRun run = new EngineRun().Start())
            {
                Assert.Equal("OK", run.Far("CALL iptB1T1 5551000 8001 Pat"));
                run.WaitLog("(1): Calling Module");
                run.Command("controlled");
                Assert.Equal(0, run.Exit(60000));
                string log = run.Log;
                Assert.True(log.IndexOf("Call 1 ended") < log.IndexOf("(1): Line thread stopped"));
                Assert.Contains("(2): Line thread stopped", log);
                Assert.DoesNotContain("Threads did not stop", log);
            }
        }

        [Fact]
        public void ImmediateStopHangsUpTheCall()
        {
            using (EngineRun run = new EngineRun().Start())
            {
                Assert.Equal("OK", run.Far("CALL iptB1T1 5551000 8001 Pat"));
                run.WaitLog("(1): Calling Module");
                run.Command("stop");
                Assert.Equal(0, run.Exit());
                string log = run.Log;
                Assert.Contains("Stop: Hanging up on 1", log);
                Assert.Contains("(1): Line thread stopped", log);
                Assert.DoesNotContain("Threads did not stop", log);
            }
        }

        [Fact]
        public void DispatchLibraryStartsAndStopsWithTheEngine()
        {
            // The dispatch keys name a type in TestHandlers.dll and the start and stop methods
            // called on it.
            var dispatch = new Dictionary<string, string>
            {
                ["DispatchDLL"] = EngineRun.Bin + "TestHandlers.dll", ["DispatchType"] = "TestHandlers.Dispatch",
                ["DispatchMethod"] = "Start", ["DispatchStopMethod"] = "Stop",
            };
            using (EngineRun run = new EngineRun(dispatch).Start("Dispatch started"))
            {
                run.Command("stop");
                Assert.Equal(0, run.Exit());
                string log = run.Log;
                // On "stop" the stop method runs before the dispatch ends, and there is no "did
                // not stop normally" line.
                Assert.True(log.IndexOf("Dispatch stop method") < log.IndexOf("Dispatch ended"));
                Assert.DoesNotContain("did not stop normally", log);
            }
        }

        [Fact]
        public void StatsThreadRollsTheCallCountsAtANewDay()
        {
            Log log = new Log(System.IO.Path.Combine(HmpFixture.NewDirectory(), "stats.log"), 0, "CTI32", "admin", "secret", HmpFixture.FreePort(), 0, 0);
            log.AddToCallCount(1, true);
            log.AddToCallCount(1, false);
            ConfigData cfg = new ConfigData { statsSyncVar = new object() };
            // Setting statsDay to yesterday makes the thread treat its next wake-up as the start
            // of a new day.
            LineThread stats = new LineThread { cfg = cfg, log = log, statsDay = DateTime.Today.AddDays(-1) };
            Thread thread = new Thread(stats.StatsThread);
            thread.Start();
            // The pulse wakes the stats thread waiting on statsSyncVar. A Monitor.Pulse with no
            // waiter is lost, so it is sent again on every poll of SpinUntil instead of only once.
            Func<bool> pulse = () => { lock (cfg.statsSyncVar) Monitor.Pulse(cfg.statsSyncVar); return true; };
            // The two calls counted above, one of each direction, move to CallYester01 as "2 (In:1
            // Out:1)", and CallsToday starts over at zero.
            Assert.True(SpinWait.SpinUntil(() => pulse() && log.GblStatusGetValue("CallYester01") == "2 (In:1 Out:1)", 5000));
            Assert.Equal("0 (In:0 Out:0)", log.GblStatusGetValue("CallsToday"));

            // Setting shutdown to 1 and pulsing asks the thread to end. It answers by setting
            // shutdown to 2, which is checked after Join.
            stats.shutdown = 1;
            pulse();
            Assert.True(thread.Join(5000));
            Assert.Equal(2, stats.shutdown);
        }

        /// <summary>A dial worker whose OnPreDial throws.</summary>
        class FailingPreDial : DialWorker
        {
            /// <summary>
            /// Only OnComplete sets this, so the test can tell that completion ran after the
            /// failure in OnPreDial.
            /// </summary>
            public bool Completed;
            public FailingPreDial(ConfigData cfg, ChannelData line) : base(cfg, line) { }
            protected override void OnPreDial() { throw new InvalidOperationException("no number"); }
            protected override void OnPostDial() { }
            protected override void OnConnect() { }
            protected override void OnHuman() { }
            protected override void OnFax() { }
            protected override void OnMachine() { }
            protected override void OnNonConnect() { }
            protected override void OnComplete() { Completed = true; }
            protected override void OnHangup() { }
        }

        [Fact]
        public void DialWorkerThatFailsBeforeDialingStillCompletes()
        {
            Log log = new Log(System.IO.Path.Combine(HmpFixture.NewDirectory(), "dial.log"), 0, "CTI32", "admin", "secret", HmpFixture.FreePort(), 0, 1);
            FailingPreDial worker = new FailingPreDial(new ConfigData { log = log }, new ChannelData { port = 1 });
            // Go returns 0 and still runs OnComplete, even though OnPreDial threw before any dial.
            Assert.Equal(0, worker.Go());
            Assert.True(worker.Completed);
        }

        [Fact]
        public void LogKeepsItsLevelAndRollsAtItsSize()
        {
            string file = System.IO.Path.Combine(HmpFixture.NewDirectory(), "level.log");
            Log log = new Log(file, 2, "CTI32", "admin", "secret", HmpFixture.FreePort(), 0, 0);
            // With maxSize 100 and checkSize 1, the file is rolled to .bak at a size check once it
            // is past 100 bytes. The first line alone passes that size, yet it ends up in the
            // rolled file along with the second, and the third starts the new file. The level-1
            // write, below the log's level 2, is not written.
            log.maxSize = 100;
            log.checkSize = 1;
            log.Write(1, "below the level");
            log.Write(2, "first at the level, long enough to pass the size of one hundred bytes .........");
            // The second line is the one after which the size is checked.
            log.Write(2, "second at the level");
            log.Write(2, "third at the level");
            string rolled = System.IO.File.ReadAllText(file + ".bak"), now = System.IO.File.ReadAllText(file);
            Assert.Contains("second at the level", rolled);
            Assert.DoesNotContain("below the level", rolled);
            Assert.Contains("third at the level", now);
            Assert.DoesNotContain("first at the level", now);
        }

        /// <summary>
        /// The native back end, in this process: the stand-in device library refuses the
        /// licence, and the engine reports it and ends stopped.
        /// </summary>
        static Engine StartNative(EngineRun config)
        {
            Engine engine = new Engine();
            bool shuttingDown = false;
            // Both handlers are attached before Start, so neither the ShuttingDown call nor the
            // Stopped state can be missed.
            engine.ShuttingDown += () => shuttingDown = true;
            ManualResetEvent down = new ManualResetEvent(false);
            EngineStateChange stopped = state => { if (state == CtiEngineState.Stopped) down.Set(); };
            Engine.EngineStateChange += stopped;
            // Library.CTI32 selects the native back end. The finally block puts back HmpElements,
            // which HmpFixture set up, and removes the static handler so later tests see neither.
            cti.Library = Library.CTI32;
            try
            {
                engine.Start(config.ConfigFile);
                Assert.True(down.WaitOne(20000));
                Assert.True(shuttingDown);
            }
            finally
            {
                Engine.EngineStateChange -= stopped;
                cti.Library = Library.HmpElements;
            }
            return engine;
        }

        [Fact]
        public void NativeModeReportsTheExpiredLicenceAndStops()
        {
            EngineRun config = new EngineRun(new Dictionary<string, string> { ["UseHmpElements"] = "false" });
            Engine engine = StartNative(config);
            // The engine state is static, so it is read on the type and not on the returned
            // engine.
            Assert.Equal(CtiEngineState.Stopped, Engine.CtiEngineState);
            // The licence error is kept in engine.exception and also written to the run's log.
            Assert.Contains("DEMO License has expired", engine.exception);
            Assert.Contains("DEMO License has expired", config.Log);
        }

        [Fact]
        public void DialingMaskRulesRewriteTheNumber()
        {
            string masks = @"  <DialMask><ID>local</ID><NumRules>2</NumRules>
    <Rule><Source>9</Source><Destination>1</Destination></Rule>
    <Rule><Source></Source><Destination>555</Destination></Rule>
  </DialMask>
";
            // NumDialMasks 1 makes the engine read the one DialMask block passed as extra
            // configuration text: ID local, with two rules.
            EngineRun config = new EngineRun(new Dictionary<string, string> { ["UseHmpElements"] = "false", ["NumDialMasks"] = "1" }, masks);
            Engine engine = StartNative(config);
            // Giving the first two channels the devices 10 and 11 lets ApplyDialingMask find them
            // by device number.
            Engine.gCfg.channelData[0].t1dev = 10;
            Engine.gCfg.channelData[1].t1dev = 11;

            // Device 10 uses the local rules. 95551234 starts with 9, which becomes 1, giving
            // 15551234. 1234 is caught by the rule with a blank source, which puts 555 in front,
            // giving 5551234. Device 11 leaves the number as it was, and device 12, which no
            // channel has, gives null.
            Assert.Equal("15551234", engine.ApplyDialingMask(10, "95551234"));
            Assert.Equal("5551234", engine.ApplyDialingMask(10, "1234"));
            Assert.Equal("95551234", engine.ApplyDialingMask(11, "95551234"));
            Assert.Null(engine.ApplyDialingMask(12, "95551234"));
            // A mask name that matches no configured mask also leaves the number unchanged.
            Engine.gCfg.channelData[1].dialMask = "unknown";
            Assert.Equal("1234", engine.ApplyDialingMask(11, "1234"));
        }
    }
}
