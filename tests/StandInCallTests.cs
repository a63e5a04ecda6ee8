/*
 * Calls the cti API in HmpElements mode the way a call handler does, with HmpFixture's control
 * port playing the caller, the dialled party and the keypad. Each test opens new device names
 * through OpenLine or AnsweredCall, so it works on lines of its own. Far-end actions are text
 * commands sent by Far (CALL, DIGITS, HANGUP, ANSWERMODE), each answered with OK or an error line.
 * Commands that must arrive while a blocking cti call runs are sent from a delayed task. Log and
 * route events are read from HmpFixture.Log or from listeners the test adds and removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CTI32NetLib;
using Xunit;

namespace CTI32Tests
{
    /// <summary>The cti API in HmpElements mode, as a handler calls it, with the stand-in playing the far end.</summary>
    [Collection("Hmp")]
    public class StandInCallTests
    {
        [Fact]
        public void OfferCarriesAniAndDnisAndIsAnswered()
        {
            // The CALL that AnsweredCall sends carries 5551234 as the caller, 8005 as the dialled
            // number and the name Pat Caller, and ISDN_DNIS_ANI_EX hands all three back.
            HmpFixture.AnsweredCall(out int voice, out int sip, out string name, "5551234", "8005");
            string dnis = "", ani = "", callerName = "";
            cti.ISDN_DNIS_ANI_EX(sip, ref dnis, ref ani, ref callerName);
            Assert.Equal(("8005", "5551234", "Pat Caller"), (dnis, ani, callerName));
            Assert.Equal(0, cti.IsHangUp(sip));
            // While the call is up, the start time is set, the connect time is not before it, and
            // the end time is still DateTime.MinValue.
            Assert.Equal(0, cti.SipGetCallTimers(sip, out DateTime start, out DateTime end, out DateTime connected, out _, out _, out _));
            Assert.True(connected >= start && start > DateTime.MinValue && end == DateTime.MinValue);
            // A second CALL to a channel that already has a call is refused with an ERROR answer.
            Assert.StartsWith("ERROR", HmpFixture.Far("CALL " + name + " 1 2"));
            cti.SetHook(sip, cti.HookState.ONHOOK);
            Assert.Equal(1, cti.IsHangUp(sip));
        }

        [Fact]
        public void PlayEndsAtTheFileEndOrATerminator()
        {
            HmpFixture.AnsweredCall(out int voice, out int sip, out string name);
            string wav = Path.Combine(HmpFixture.NewDirectory(), "prompt.wav");
            WaveUtilityTests.WriteWave(wav, 8000, new byte[4000]);

            // No digit comes, so the short file plays to its end and returns TM_EOD even though #
            // is a terminator.
            Assert.Equal(cti.TermCode.TM_EOD, cti.Play(voice, cti.Source.CTI_FILE, cti.VoiceFormat.Wave8, wav, 0, "", "#", 0, ""));

            string longWav = Path.Combine(HmpFixture.NewDirectory(), "long.wav");
            WaveUtilityTests.WriteWave(longWav, 8000, new byte[24000]);
            // The DIGITS command arrives 100 ms into the file six times as long, and the # in 5#
            // ends the play with TM_DIGIT.
            Task<string> press = Task.Delay(100).ContinueWith(_ => HmpFixture.Far("DIGITS " + name + " 5#"));
            Assert.Equal(cti.TermCode.TM_DIGIT, cti.Play(voice, cti.Source.CTI_FILE, cti.VoiceFormat.Wave8, longWav, 0, "", "#", 0, ""));
            Assert.Equal("OK", press.Result);
            // The digits stay for the next operation.
            Assert.Equal(2, cti.DigitBufferCount(voice));
            // A file that does not exist is reported as TM_ERROR, not thrown.
            Assert.Equal(cti.TermCode.TM_ERROR, cti.Play(voice, cti.Source.CTI_FILE, cti.VoiceFormat.Wave8, wav + ".missing", 0, "", "#", 0, ""));
        }

        [Fact]
        public void GetDigitsEndsOnMaxDigitsTerminatorOrTimeout()
        {
            HmpFixture.AnsweredCall(out int voice, out int sip, out string name);
            string digits = "";
            // Five digits are buffered at once. With at most 3 asked for, GetDigits takes 123,
            // ends with TM_MAXDTMF and leaves 45 behind.
            HmpFixture.Far("DIGITS " + name + " 12345");
            Assert.Equal(cti.TermCode.TM_MAXDTMF, cti.GetDigits(voice, 3, 5m, 0m, "#", ref digits, 0));
            Assert.Equal("123", digits);

            HmpFixture.Far("DIGITS " + name + " 6#7");
            // The leftover 4 and 5 come first, then 6 and the # terminator, which stays in the
            // result: 456#, with the 7 still after it.
            Assert.Equal(cti.TermCode.TM_DIGIT, cti.GetDigits(voice, 10, 5m, 0m, "#", ref digits, 0));
            Assert.Equal("456#", digits);

            // No new digit arrives, so the half-second limit ends the wait with TM_MAXTIME and an
            // empty result; the 7 does not show up here.
            Assert.Equal(cti.TermCode.TM_MAXTIME, cti.GetDigits(voice, 10, 0.5m, 0m, "#", ref digits, 1));
            Assert.Equal("", digits);

            // The inter-digit time-out counts from the first digit.
            Task.Delay(200).ContinueWith(_ => HmpFixture.Far("DIGITS " + name + " 9"));
            // The 9 arrives about 200 ms into the 10-second limit, and 0.3 s without another digit
            // then ends the wait with TM_IDDTIME.
            Assert.Equal(cti.TermCode.TM_IDDTIME, cti.GetDigits(voice, 10, 10m, 0.3m, "#", ref digits, 0));
            Assert.Equal("9", digits);
        }

        [Fact]
        public void RecordingsAndSilenceEndAtTheSilenceLimit()
        {
            HmpFixture.AnsweredCall(out int voice, out int sip, out string name);
            // A second answered call supplies the SIP device that the conversation below is
            // recorded against.
            HmpFixture.AnsweredCall(out int voice2, out int sip2, out _);
            string file = Path.Combine(HmpFixture.NewDirectory(), "message.wav");
            int bytes = 0, seconds = 0;
            // The record ends at its silence limit, and the byte count it returns matches the size
            // of the file it wrote.
            Assert.Equal(cti.TermCode.TM_MAXSIL, cti.Record(voice, cti.Source.CTI_FILE, cti.VoiceFormat.Wave8Mulaw, file, 0, 0, 10, 1m, "#", 0, 0, "", ref bytes, ref seconds));
            Assert.Equal(new FileInfo(file).Length, bytes);

            // A conversation recorded into memory ends at its silence limit too.
            byte[] buffer = new byte[100000];
            Assert.Equal(cti.TermCode.TM_MAXSIL, cti.RecordConversationEx(voice, sip, cti.DevType.SC_SIP_NATIVE, sip2, cti.DevType.SC_SIP_NATIVE,
                cti.Source.CTI_MEMORY, DataFormat.Wave, Codec.MULAW_8Khz_8Bit, buffer, 0, 0, 3m, 0.5m, "#", 0, 0, ref bytes, ref seconds));

            // GetSilence ends with TM_MAXSIL as well.
            Assert.Equal(cti.TermCode.TM_MAXSIL, cti.GetSilence(voice, 1m, 5m));
        }

        [Fact]
        public void PlayTimeAndOrdinalSendThePromptIndices()
        {
            HmpFixture.AnsweredCall(out int voice, out int sip, out string name);
            string vap = Path.Combine(HmpFixture.NewDirectory(), "prompts.vap");
            File.WriteAllBytes(vap, new byte[16]);
            // The prompt file is opened read-only, and its handle is passed to each prompt call
            // below.
            int handle = cti.FileOpen(vap, cti.FileFlags.O_RDONLY);
            // Noon is pm (111) and hour 0 is twelve am (110); a one-digit ordinal is padded: 303.
            Assert.Equal(cti.TermCode.TM_EOD, cti.PlayTime(voice, cti.Source.CTI_VAP, cti.VoiceFormat.WAV, "", handle, "12:30", "", 0, ""));
            Assert.Equal(cti.TermCode.TM_EOD, cti.PlayTime(voice, cti.Source.CTI_VAP, cti.VoiceFormat.WAV, "", handle, "00:15", "", 0, ""));
            Assert.Equal(cti.TermCode.TM_EOD, cti.PlayOrdinal(voice, cti.Source.CTI_VAP, cti.VoiceFormat.WAV, "", handle, "3", "", 0, ""));
            lock (HmpFixture.Log)
            {
                // The indices are checked in the log text the library writes, which HmpFixture
                // collects under its lock.
                Assert.Contains(HmpFixture.Log, line => line.EndsWith("PlayDate: 12,30,111"));
                Assert.Contains(HmpFixture.Log, line => line.EndsWith("PlayDate: 12,15,110"));
                Assert.Contains(HmpFixture.Log, line => line.EndsWith("PlayOrdinal: 303"));
            }
        }

        [Fact]
        public void GlobalTonesAreSetFromTheSettings()
        {
            HmpFixture.OpenLine(out int voice, out int sip, out string name);
            // The file name that TestSettings set at module load is saved, cleared for the call
            // and restored in finally, so later tests still see this assembly's file.
            object configFile = AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE");
            // A program on .NET 10 names no configuration file here; the settings are loaded already.
            Assert.NotEmpty(CTI32NetLib.Properties.Settings.Default.GlobalTones);
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", null);
            try
            {
                Assert.Equal(0, cti.SetGlobalTonesFromConfig());
            }
            finally
            {
                AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", configFile);
            }
            lock (HmpFixture.Log)
            {
                // Tone B is one of the GlobalTones entries in the settings, and it is logged as it
                // is set.
                Assert.Contains(HmpFixture.Log, line => line.StartsWith("Setting Global Tone: B - 480 - 30 - 620"));
            }
        }

        [Fact]
        public void SpeechRecognitionWaitEndsAtItsTimeout()
        {
            HmpFixture.AnsweredCall(out int voice, out int sip, out string name);
            string grammar = Path.Combine(HmpFixture.NewDirectory(), "yesno.grxml");
            File.WriteAllText(grammar, "<grammar/>");
            // A grammar file that does not exist is refused with -1, while the real file starts
            // recognition with 0.
            Assert.Equal(-1, cti.SpeechRecognitionStartAsync(grammar + ".missing", voice, 0, 1));
            Assert.Equal(0, cti.SpeechRecognitionStartAsync(grammar, voice, 0, 1));
            string word = null;
            int score = -1;
            // The wait ends at its time limit, with TM_MAXTIME returned as an int.
            Assert.Equal((int)cti.TermCode.TM_MAXTIME, cti.SpeechRecognitionWaitForResult(voice, 1, ref word, ref score));
        }

        [Fact]
        public void RouteAndLogEventsReachTheirListeners()
        {
            HmpFixture.OpenLine(out int voice, out int sip, out string name);
            var routes = new List<string>();
            var messages = new List<string>();
            // Each listener writes its arguments as one line, so the expected strings below show
            // which event fired with what; a half route carries one device type and a time slot.
            OnCtiRoute route = (r, dev1, type1, dev2, type2) => routes.Add($"{r} {dev1} {type1} {dev2} {type2}");
            OnCtiHalfRoute halfRoute = (r, dev1, type1, timeslot) => routes.Add($"{r} {dev1} {type1} {timeslot}");
            LogMessageEvent log = message => { lock (messages) messages.Add(message); };
            cti.OnCtiRoute += route;
            cti.OnCtiHalfRoute += halfRoute;
            cti.LogMessageEvent += log;
            Assert.Equal(0, cti.Route(cti.RouteEnum.UNROUTE, voice, cti.DevType.SC_VOX, sip, cti.DevType.SC_SIP_NATIVE));
            // The time slot comes from GetTimeSlot for the SIP device, and the expected list shows
            // it equal to the sip handle.
            Assert.Equal(0, cti.HalfRoute(cti.RouteEnum.DOROUTE, voice, cti.DevType.SC_VOX, cti.GetTimeSlot(sip, cti.DevType.SC_SIP_NATIVE)));
            // SetGlobalToneMode is not supported in this mode, so it returns -1 and logs a message
            // that the listener catches.
            Assert.Equal(-1, cti.SetGlobalToneMode(voice, 0));
            cti.OnCtiRoute -= route;
            cti.OnCtiHalfRoute -= halfRoute;
            cti.LogMessageEvent -= log;
            // The count is taken after the listeners are removed, and the route and tone calls
            // that follow must add nothing to either list.
            int logged = messages.Count;
            cti.Route(cti.RouteEnum.DOROUTE, voice, cti.DevType.SC_VOX, sip, cti.DevType.SC_SIP_NATIVE);
            cti.SetGlobalToneMode(voice, 0);

            Assert.Equal(new[] { $"UNROUTE {voice} SC_VOX {sip} SC_SIP_NATIVE", $"DOROUTE {voice} SC_VOX {sip}" }, routes);
            Assert.Contains("cti::SetGlobalToneMode Not Implemented in HmpElements - Returning Error", messages);
            Assert.Equal(logged, messages.Count);
        }

        [Fact]
        public void HangupDuringPlayThrowsHangupException()
        {
            HmpFixture.AnsweredCall(out int voice, out int sip, out string name);
            bool hungUp = false;
            // After Play has thrown, the hang-up callback is polled for up to 3 s below.
            cti.SetHangupCallBack(sip, () => hungUp = true);
            string wav = Path.Combine(HmpFixture.NewDirectory(), "long.wav");
            WaveUtilityTests.WriteWave(wav, 8000, new byte[80000]);
            // The far end hangs up 200 ms into a long file, and the hang-up comes out of Play as
            // HangupException instead of a termination code.
            Task.Delay(200).ContinueWith(_ => HmpFixture.Far("HANGUP " + name));
            Assert.Throws<cti.HangupException>(() => cti.Play(voice, cti.Source.CTI_FILE, cti.VoiceFormat.Wave8, wav, 0, "", "#", 0, ""));
            Assert.Equal(1, cti.IsHangUp(sip));
            Assert.True(SpinWait.SpinUntil(() => hungUp, 3000));
            // Once the call is gone, the next operation ends at once with the hang-up too.
            Assert.Throws<cti.HangupException>(() => cti.Play(voice, cti.Source.CTI_FILE, cti.VoiceFormat.Wave8, wav, 0, "", "#", 0, ""));
        }

        [Fact]
        public void StopChannelEndsTheRunningOperation()
        {
            HmpFixture.AnsweredCall(out int voice, out int sip, out string name);
            // StopChannel is called from another task 200 ms into a 30-second digit wait, and it
            // ends that wait with TM_USRSTOP.
            Task.Delay(200).ContinueWith(_ => cti.StopChannel(voice));
            string digits = "";
            Assert.Equal(cti.TermCode.TM_USRSTOP, cti.GetDigits(voice, 5, 30m, 0m, "#", ref digits, 1));
        }

        [Fact]
        public void DialIsAnsweredOrBusyAsTheFarEndSays()
        {
            HmpFixture.OpenLine(out int voice, out int sip, out string name);
            cti.DialResult completed = cti.DialResult.CR_ERROR;
            // Only the second callback is given, and it receives the result of the dial.
            cti.SetStatsCallBacks(sip, null, (dev, result) => completed = result, null);
            // HmpFixture set ANSWERMODE * ANSWER; this command makes 5559999 answer busy instead.
            Assert.Equal("OK", HmpFixture.Far("ANSWERMODE 5559999 BUSY"));
            Assert.Equal(cti.DialResult.CR_BUSY, cti.Dial(sip, "5559999", cti.CT_CPDIAL, 10m, ""));
            Assert.Equal(cti.DialResult.CR_BUSY, completed);
            Assert.Equal(1, cti.IsHangUp(sip));
            string to = "To";
            cti.GetIncomingSipHeader(sip, ref to);
            Assert.Equal("<sip:5559999@127.0.0.1:5060>", to);

            // An explicit host and port in the number replace that default, and with caller ID
            // 5551111 the call connects and stays up.
            Assert.Equal(cti.DialResult.CR_CNCT, cti.Dial(sip, "5558888@127.0.0.1:5062", cti.CT_CPRXR, 10m, "5551111"));
            Assert.Equal(0, cti.IsHangUp(sip));
            to = "To";
            cti.GetIncomingSipHeader(sip, ref to);
            Assert.Equal("<sip:5558888@127.0.0.1:5062>", to);
        }

        [Fact]
        public void TransferSendsTheCallerOnAndEndsTheCall()
        {
            HmpFixture.AnsweredCall(out int voice, out int sip, out string name);
            // The REFER sends the caller to 8009 at 127.0.0.1. The call then ends, IsHangUp turns
            // 1 within 3 s, and the Refer-To header can be read back.
            Assert.Equal(0, cti.SipRefer(sip, 0, "127.0.0.1", "8009"));
            Assert.True(SpinWait.SpinUntil(() => cti.IsHangUp(sip) == 1, 3000));
            string refer = "Refer-To";
            cti.GetIncomingSipHeader(sip, ref refer);
            Assert.Equal("sip:8009@127.0.0.1", refer);
        }

        [Fact]
        public void ConferenceKeepsItsMembers()
        {
            HmpFixture.AnsweredCall(out int voice1, out int sip1, out _);
            HmpFixture.AnsweredCall(out int voice2, out int sip2, out _);
            // The conference is built from both SIP devices, and adding voice1 makes three
            // talkers, compared after sorting so their order does not matter.
            int conference = cti.EstConf(0, sip1, sip2, 0, 0, cti.ConfAttrib.MSCA_NULL);
            Assert.True(conference > 0);
            Assert.Equal(0, cti.AddToConf(0, conference, voice1));
            Assert.Equal(0, cti.ConfGetTalkers(0, conference, out int[] talkers));
            Assert.Equal(new[] { voice1, sip1, sip2 }.OrderBy(t => t), talkers.OrderBy(t => t));
            Assert.Equal(0, cti.RemFromConf(0, conference, sip2));
            // Removing the same member twice fails the second time, and after DelConf the
            // conference takes no more members.
            Assert.NotEqual(0, cti.RemFromConf(0, conference, sip2));
            Assert.Equal(0, cti.DelConf(0, conference));
            Assert.NotEqual(0, cti.AddToConf(0, conference, sip2));

            // A conference board's handle and a time slot are no failure.
            cti.throwExceptions = true;
            try
            {
                Assert.Equal(50000, cti.OpenDCB("dcbB1", 0));
                Assert.Equal(voice1, cti.GetTimeSlot(voice1, cti.DevType.SC_VOX));
            }
            finally
            {
                cti.throwExceptions = false;
            }
        }

        [Fact]
        public void FaxSendsEveryPageAndReceivesIntoTheNamedFile()
        {
            HmpFixture.AnsweredCall(out int voice, out int sip, out string name, "5557777");
            cti.InitializeFax(1, 2);
            // The fax resource is taken for the answered SIP channel and freed again at the end.
            int fax = cti.GetFaxResource(-1, sip);
            Assert.True(fax > 0);
            string dir = HmpFixture.NewDirectory();
            string received = Path.Combine(dir, "in.tif");
            string csid = "";
            int pages = 0;
            Assert.Equal(0, cti.ReceiveFax(fax, received, ref csid, ref pages, sip));
            // One page is received, and the reported CSID is the caller's number 5557777 from the
            // CALL.
            Assert.Equal((1, "5557777"), (pages, csid));

            string cover = Path.Combine(dir, "cover.txt");
            File.WriteAllText(cover, "cover");
            // Two files joined by | plus a cover page make three pages: 2 + 1 = 3.
            Assert.Equal(0, cti.SendFax(fax, received + "|" + received, cover, "CSID", 30, ref csid, ref pages, sip, "header"));
            Assert.Equal(3, pages);
            // A file that does not exist ends the send with -1.
            Assert.Equal(-1, cti.SendFax(fax, received + ".missing", "", "CSID", 30, ref csid, ref pages, sip, "header"));
            Assert.Equal(0, cti.FreeFaxResource(fax, sip));
        }
    }
}
