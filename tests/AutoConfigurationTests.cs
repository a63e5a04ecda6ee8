/*
 * Starts the engine with no configured boards, auto configuration and resource pooling on, and a
 * board inventory handed over through CTI32_BOARDS. The engine log then shows which boards and
 * ports were opened and that a pooled call borrows a voice channel and returns it. Both tests go
 * through Start, which writes the inventory into the run's folder before the process starts.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace CTI32Tests
{
    /// <summary>Auto configuration from the boards' inventory (CTI32_BOARDS), and resource pooling.</summary>
    [Collection("Hmp")]
    public class AutoConfigurationTests
    {
        static EngineRun Start()
        {
            // IgnoreResources is space separated and names one whole voice board and one IP
            // timeslot, so the inventory below tests leaving out both kinds.
            EngineRun run = new EngineRun(new Dictionary<string, string>
            {
                ["NumBoards"] = "0", ["UseAutoConfiguration"] = "true", ["UseResourcePooling"] = "true",
                ["IgnoreResources"] = "dxxxB2 iptB1T2",
            });
            string inventory = Path.Combine(run.Dir, "boards.txt");
            File.WriteAllText(inventory, @"physical 1
virtual dxxxB1 VOX_BOARD
device dxxxB1C1 VOX_CHANNEL
device dxxxB1C2 VOX_CHANNEL
virtual dxxxB2 VOX_BOARD      # ignored, with its channels
device dxxxB2C1 VOX_CHANNEL
virtual dxxxB21 VOX_BOARD     # not ignored: dxxxB2 is followed by a digit
device dxxxB21C1 VOX_CHANNEL
ipt iptB1 3                   # iptB1T2 ignored
");
            // This must be set before run.Start, because Start copies Environment into the process
            // start info only at launch.
            run.Environment["CTI32_BOARDS"] = inventory;
            return run.Start("Starting thread for port 2");
        }

        [Fact]
        public void DiscoveredPortsOpenAndIgnoredResourcesAreLeftOut()
        {
            using (EngineRun run = Start())
            {
                string log = run.Log;
                Assert.Contains("Initializing PhysicalBoard. AUID: 1", log);
                Assert.Contains("Opening GC Board iptB1. . .", log);
                Assert.Contains("Opening GlobalCall Port iptB1T1", log);
                Assert.Contains("Opening GlobalCall Port iptB1T3", log);
                // With iptB1T2 ignored, the ipt line of three timeslots leaves only T1 and T3 to
                // open.
                Assert.DoesNotContain("Opening GlobalCall Port iptB1T2", log);
                Assert.Contains("Opening Port dxxxB1C2 . . .", log);
                Assert.Contains("Opening Port dxxxB21C1 . . .", log);
                Assert.DoesNotContain("dxxxB2C1", log);
                // Only two GlobalCall timeslots are left, and the test expects no thread for a
                // third port.
                Assert.DoesNotContain("Starting thread for port 3", log);
            }
        }

        [Fact]
        public void PooledCallBorrowsAVoiceChannelAndGivesItBack()
        {
            using (EngineRun run = Start())
            {
                Assert.Equal("OK", run.Far("CALL iptB1T3 5551000 1234 Pat"));
                // The call was offered on iptB1T3, yet it is logged under port 2, and it takes the
                // first free voice channel.
                run.WaitLog("(2): Voice channel dxxxB1C1 taken from the pool");
                run.WaitLog("GetDigits");
                Assert.Equal("OK", run.Far("DIGITS iptB1T3 55#"));
                // The account digits are logged before the channel is given back, so the log
                // returned here already holds them.
                string log = run.WaitLog("(2): Voice channel dxxxB1C1 given back to the pool (5 free)");
                Assert.Contains("(2): Account: 55", log);
            }
        }
    }
}
