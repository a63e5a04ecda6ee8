/*
 * Tests the standalone text-to-speech program over UDP, and the library's FileTTS both in-process
 * and through that program. Every process the tests start, or the library starts for them, is
 * recorded and killed when the test class is disposed. Produced files are checked by their WAV
 * header fields and by their size.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CTI32NetLib;
using Xunit;

namespace CTI32Tests
{
    /// <summary>The HmpElementsTTS program, and text to speech in cti both in-process and through it.</summary>
    [Collection("Hmp")]
    public class TextToSpeechTests : IDisposable
    {
        static readonly string program = Path.Combine(AppContext.BaseDirectory, "HmpElementsTTS.exe");

        readonly List<Process> started = new List<Process>();

        /// <summary>Kills the listeners this test started, itself or through the library.</summary>
        public void Dispose()
        {
            // The library may have started or adopted a listener during a test, so it is added to
            // the kill list as well.
            if (HmpInterface.TTSProcess != null)
            {
                started.Add(HmpInterface.TTSProcess);
            }
            foreach (Process p in started)
            {
                if (!p.HasExited)
                {
                    p.Kill();
                }
            }
        }

        Process StartProgram(string arguments)
        {
            Process p = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, WorkingDirectory = AppContext.BaseDirectory });
            started.Add(p);
            return p;
        }

        /// <summary>Asserts the file is an 8 kHz mu-law mono WAV holding some audio.</summary>
        static void AssertSpeech(string file)
        {
            byte[] wav = File.ReadAllBytes(file);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
            // The header offsets are fixed: format tag at 20 (7 is mu-law in the WAV format
            // codes), channel count at 22 and sample rate at 24.
            Assert.Equal(7, BitConverter.ToUInt16(wav, 20));
            Assert.Equal(1, BitConverter.ToUInt16(wav, 22));
            Assert.Equal(8000, BitConverter.ToInt32(wav, 24));
            // A header alone is far smaller than 4000 bytes, so a larger file holds some audio.
            Assert.True(wav.Length > 4000, "no speech in " + file);
        }

        [Fact]
        public void ProgramSpeaksEachRequestAndStopsOnKill()
        {
            // With three arguments the program only has to exit within ten seconds; its exit code
            // is not checked.
            Assert.True(StartProgram("127.0.0.1 5000 127.0.0.1").WaitForExit(10000));
            // A port that is not a number makes the program exit with code 255; Let keeps the wait
            // and the exit-code read inside one expression.
            Assert.Equal(255, StartProgram("127.0.0.1 notaport 127.0.0.1 5001").Let(p => { p.WaitForExit(10000); return p.ExitCode; }));

            // The reply port is bound here, so the program's answers come back to this test's
            // socket, and only requests sent from it are served.
            int listen = HmpFixture.FreePort(), reply = HmpFixture.FreePort();
            Process tts = StartProgram(string.Format("127.0.0.1 {0} 127.0.0.1 {1}", listen, reply));
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, reply)))
            {
                udp.Client.ReceiveTimeout = 20000;
                IPEndPoint to = new IPEndPoint(IPAddress.Loopback, listen), from = null;
                string dir = HmpFixture.NewDirectory();
                // Resends the request every 200 ms, up to 50 times, until a reply is waiting or
                // the program has died, then blocks on Receive for up to the 20 s timeout.
                Func<string, string> ask = request =>
                {
                    byte[] bytes = Encoding.ASCII.GetBytes(request);
                    for (int tries = 0; tries < 50 && udp.Available == 0; tries++)
                    {
                        udp.Send(bytes, bytes.Length, to);
                        System.Threading.Thread.Sleep(200);
                        if (udp.Available > 0 || tts.HasExited) break;
                    }
                    return Encoding.ASCII.GetString(udp.Receive(ref from));
                };
                // A reply echoes the request number before the tilde, with 0 for a written file.
                Assert.Equal("1~0", ask("1~" + Path.Combine(dir, "a.wav") + "~Hello, this is a test."));
                AssertSpeech(Path.Combine(dir, "a.wav"));
                // A request from another port than the reply port is not served.
                using (UdpClient other = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    byte[] bytes = Encoding.ASCII.GetBytes("9~" + Path.Combine(dir, "other.wav") + "~Hi");
                    other.Send(bytes, bytes.Length, to);
                }
                // By the time this request is answered, the earlier request from the other port
                // would have been handled, so the file check below comes after it.
                Assert.Equal("2~0", ask("2~" + Path.Combine(dir, "b.wav") + "~Hello~English_(America)"));
                AssertSpeech(Path.Combine(dir, "b.wav"));
                Assert.False(File.Exists(Path.Combine(dir, "other.wav")));
                // A path into a directory that does not exist gives -1 after the echoed number.
                Assert.Equal("3~-1", ask("3~" + Path.Combine(dir, "missing", "c.wav") + "~Hello"));
                // A request with no text part gets a bare -1 with no echoed number.
                Assert.Equal("-1", ask("5~" + Path.Combine(dir, "d.wav")));

                byte[] kill = Encoding.ASCII.GetBytes("4~KILL~KILL~KILL");
                udp.Send(kill, kill.Length, to);
                Assert.True(tts.WaitForExit(10000));
            }
        }

        [Fact]
        public void FileTtsSpeaksInProcessAndThroughTheProgram()
        {
            string dir = HmpFixture.NewDirectory();
            // Setting -1 here makes FileTTS speak in-process, so no listener is needed for this
            // part.
            HmpInterface.HasCommandLineTTS = -1;
            Assert.Equal(0, cti.FileTTS("Speaking in process.", Path.Combine(dir, "in.wav"), ""));
            AssertSpeech(Path.Combine(dir, "in.wav"));
            // Server speech without its plug-in is a failure, not an exception.
            Assert.Equal(-1, cti.FileTTS("No plug-in.", Path.Combine(dir, "ms.wav"), "Microsoft Server Speech Text to Speech Voice"));
            Assert.Equal(0, cti.GetVoices(out string voices));
            Assert.Contains("English_(America)", voices.Split("\r\n"));

            // A listener left running on the configured ports is used, not started again.
            Process left = StartProgram("127.0.0.1 54342 127.0.0.1 54343");
            // The pause gives the program time to bind its ports before the library looks for a
            // listener.
            System.Threading.Thread.Sleep(1000);
            HmpInterface.HasCommandLineTTS = 0;
            Assert.Equal(0, cti.FileTTS("Speaking through the program.", Path.Combine(dir, "out.wav"), "English_(America)"));
            AssertSpeech(Path.Combine(dir, "out.wav"));
            // Equal ids show the library adopted the running program rather than starting a second
            // one.
            Assert.Equal(left.Id, HmpInterface.TTSProcess.Id);
        }
    }

    static class Extensions
    {
        /// <summary>
        /// Passes the value to the function and returns its result, so a call chain can be used
        /// inside an expression.
        /// </summary>
        public static T Let<S, T>(this S value, Func<S, T> f) => f(value);
    }
}
