// Plain stand-in media server, the voice devices: play, record, digits, silence, tones. There is
// no audio: a play lasts the length of its file, a recording is silence written in the asked
// format, and the caller's digits come from the control port.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CTI32NetLib;

namespace HmpElements.Interface
{
    internal partial class StandInServer
    {
        /// <summary>How long one indexed prompt of a VAP file plays.</summary>
        internal const int VapPromptMs = 100;

        Message VoiceRequest(Voice v, Message m)
        {
            switch (m)
            {
                case MDspStopInvoke _:
                    if (v.Op != null)
                    {
                        End(v, v.Op, cti.TermCode.TM_USRSTOP);
                    }
                    return Ok();
                case MDspClearDigitBufferInvoke _:
                    v.Digits.Clear();
                    return Ok();
                case MDspDigitBufferCountInvoke _:
                    return new MDspDigitBufferCountReply { Count = v.Digits.Length };
                case MDspEnableDigitEventsInvoke e:
                    v.DigitEvents = e.Value;
                    return Ok();
                // Tone, speech recognition, call progress template and beep detection requests are
                // accepted and do nothing here, so no event ever follows from them.
                case MDspSetToneInvoke _:
                case MDspSpeechRecognitionStartInvoke _:
                case MDspSetCallProgressTemplateInvoke _:
                case MDspBeepDetectionStartInvoke _:
                case MDspBeepDetectionStopInvoke _:
                case MDspBeepDetectionRestartInvoke _:
                    return Ok();
            }

            // What is left is an operation that ends with one event.
            if (v.Links.Append(v.Listening).OfType<Channel>().Any(c => c.Gone))
            {
                throw new HangupException("The call on " + v.Name + " has ended.");
            }
            Op op = new Op { Kind = m.GetType().Name.Substring(4).Replace("Invoke", "") };
            v.Op = op;
            try
            {
                Start(v, op, m);
            }
            catch (Exception)
            {
                // The request failed: no operation runs, and none will complete.
                op.Timer?.Dispose();
                v.Op = null;
                throw;
            }
            return Ok();
        }

        void Start(Voice v, Op op, Message m)
        {
            switch (m)
            {
                case MDspPlayInvoke p:
                    Play(v, op, p.ClearDigitBuffer, p.TerminationDigits, () => PlayLength(p.Filename, p.Buffer, p.DataFormat, p.Codec));
                    break;
                case MDspPlayVapInvoke p:
                    Play(v, op, p.ClearDigitBuffer, p.TerminationDigits, () =>
                    {
                        if (!File.Exists(p.Filename))
                        {
                            throw new FileNotFoundException("No VAP file", p.Filename);
                        }
                        // Each index counts as a fixed VapPromptMs and the file is only checked
                        // for existence. Three indices play for 300 ms.
                        return p.Indices.Length * VapPromptMs;
                    });
                    break;
                case MDspRecordInvoke r:
                    Record(v, op, r);
                    break;
                case MDspGetDigitsInvoke g:
                    if (g.ClearDigitBuffer)
                    {
                        v.Digits.Clear();
                    }
                    op.TermDigits = g.TerminationDigits;
                    op.Collected = new StringBuilder();
                    op.MaxDigits = g.MaximumDigits;
                    op.InterDigitMs = g.InterDigitTimeoutMs;
                    After(v, op, g.MaximumTimeMs, cti.TermCode.TM_MAXTIME);
                    if (!g.InterDigitTimeoutStartsAfterFirstDigit && g.InterDigitTimeoutMs > 0)
                    {
                        op.InterDigitTimer = Timeout(v, op, g.InterDigitTimeoutMs, cti.TermCode.TM_IDDTIME);
                    }
                    DigitsArrived(v);
                    break;
                case MDspGetSilenceInvoke s:
                    // No caller audio: the line is silent from the start.
                    if (s.MaximumSilenceMs > 0 && (s.MaximumTimeMs <= 0 || s.MaximumSilenceMs <= s.MaximumTimeMs))
                    {
                        After(v, op, s.MaximumSilenceMs, cti.TermCode.TM_MAXSIL);
                    }
                    else
                    {
                        After(v, op, s.MaximumTimeMs, cti.TermCode.TM_MAXTIME);
                    }
                    break;
                case MDspDialInvoke d:
                    // Dialling takes a fixed 100 ms per character and always ends normally, so
                    // "5551234" ends after 700 ms with no call progress result.
                    After(v, op, 100 * (d.DialString ?? "").Length, cti.TermCode.TM_NORMTERM);
                    break;
                case MDspPlayToneInvoke t:
                    After(v, op, t.DurationMs, cti.TermCode.TM_MAXTIME);
                    break;
                case MDspSpeechRecognitionWaitForResultInvoke w:
                    // Nothing is ever said, so nothing is recognised.
                    After(v, op, w.MaximumTimeMs, cti.TermCode.TM_MAXTIME);
                    break;
                default:
                    throw new ApplicationException("The stand-in server does not take " + m.GetType().Name);
            }
        }

        /// <summary>Ends the operation once with code and pushes its completion.</summary>
        void End(Voice v, Op op, cti.TermCode code)
        {
            if (v.Op != op)
            {
                return;
            }
            v.Op = null;
            op.Timer?.Dispose();
            op.InterDigitTimer?.Dispose();
            op.OnEnd?.Invoke(code);
            ClientConnection.Push(v.ClientHandle, new MDspEventInvoke
            {
                Handle = v.ClientHandle,
                DspEventType = op.Kind,
                DspTerminationCode = code,
                DigitBuffer = op.Collected?.ToString(),
            });
        }

        Timer Timeout(Voice v, Op op, int ms, cti.TermCode code)
        {
            return new Timer(_ => { lock (sync) End(v, op, code); }, null, Math.Max(ms, 0), System.Threading.Timeout.Infinite);
        }

        /// <summary>Ends the operation with code after ms; 0 or less waits for a digit, a stop or a hang-up.</summary>
        void After(Voice v, Op op, int ms, cti.TermCode code)
        {
            if (ms > 0)
            {
                op.Timer = Timeout(v, op, ms, code);
            }
        }

        void Play(Voice v, Op op, bool clearDigits, string termDigits, Func<int> lengthMs)
        {
            if (clearDigits)
            {
                v.Digits.Clear();
            }
            op.TermDigits = termDigits;
            int ms;
            try
            {
                ms = lengthMs();
            }
            catch (Exception)
            {
                op.Timer = Timeout(v, op, 0, cti.TermCode.TM_ERROR);
                return;
            }
            op.Timer = Timeout(v, op, ms, cti.TermCode.TM_EOD);
            DigitsArrived(v);
        }

        /// <summary>The playing time of a WAV file or buffer, or of raw data in the codec's format.</summary>
        static int PlayLength(string filename, byte[] buffer, DataFormat format, Codec codec)
        {
            byte[] data = filename != null ? File.ReadAllBytes(filename) : buffer;
            if (format == DataFormat.Wave)
            {
                using (BinaryReader br = new BinaryReader(new MemoryStream(data)))
                {
                    WaveChunkRIFF riff = (WaveChunkRIFF)WaveChunk.FromBinaryReader(br);
                    return (int)(1000L * riff.WaveChunkData.ChunkDataSize / riff.WaveChunkFmt.AverageBytesPerSecond);
                }
            }
            AudioFormat(codec, out ushort tag, out int rate, out int bits, out byte silence);
            return (int)(1000L * data.Length * 8 / (rate * bits));
        }

        /// <summary>The WAV format tag, sample rate, bits per sample and silence byte of a codec.</summary>
        static void AudioFormat(Codec codec, out ushort tag, out int rate, out int bits, out byte silence)
        {
            string name = codec == Codec.Automatic ? "PCM_8Khz_16Bit" : codec.ToString();
            rate = name.Contains("6Khz") ? 6000 : name.Contains("11Khz") ? 11025 : 8000;
            Match m = Regex.Match(name, @"_(\d+)Bit");
            bits = m.Success ? int.Parse(m.Groups[1].Value) : 8;
            silence = 0;
            if (name.Contains("ALAW")) { tag = 6; silence = 0xD5; }
            else if (name.Contains("MULAW")) { tag = 7; silence = 0xFF; }
            else if (name.Contains("ADPCM")) { tag = 0x17; }
            else if (name.StartsWith("G72")) { tag = 0x64; }
            else if (name.StartsWith("GSM")) { tag = 0x31; }
            else if (name.Contains("CELP") || name.Contains("TRUESPEECH")) { tag = 0x22; }
            else { tag = 1; silence = (byte)(bits == 8 ? 0x80 : 0); }
        }

        /// <summary>
        /// Records silence into the file as time passes, in the asked format, until the maximum
        /// silence or time, a terminator, a stop or a hang-up.
        /// </summary>
        void Record(Voice v, Op op, MDspRecordInvoke r)
        {
            if (r.ClearDigitBuffer)
            {
                v.Digits.Clear();
            }
            op.TermDigits = r.TerminationDigits;
            AudioFormat(r.Codec, out ushort tag, out int rate, out int bits, out byte silence);
            bool wave = r.DataFormat == DataFormat.Wave;
            int header = wave ? 46 : 0, bytesPerSecond = rate * bits / 8;
            FileStream file = new FileStream(r.Filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            DateTime start = DateTime.UtcNow;
            long written = 0;
            Action writeUpToNow = () =>
            {
                long due = (long)((DateTime.UtcNow - start).TotalMilliseconds * bytesPerSecond / 1000);
                if (due > written)
                {
                    byte[] block = Enumerable.Repeat(silence, (int)(due - written)).ToArray();
                    file.Seek(header + written, SeekOrigin.Begin);
                    file.Write(block, 0, block.Length);
                    written = due;
                }
                if (wave)
                {
                    file.Seek(0, SeekOrigin.Begin);
                    WriteWaveHeader(file, tag, rate, bits, written);
                }
                file.Flush();
            };
            writeUpToNow();
            op.Timer = new Timer(_ => { lock (sync) if (v.Op == op) writeUpToNow(); }, null, 100, 100);
            op.OnEnd = code => { writeUpToNow(); file.Close(); };
            bool silenceFirst = r.MaximumSilenceMs > 0 && (r.MaximumTimeMs <= 0 || r.MaximumSilenceMs <= r.MaximumTimeMs);
            int limit = silenceFirst ? r.MaximumSilenceMs : r.MaximumTimeMs;
            if (limit > 0)
            {
                op.InterDigitTimer = Timeout(v, op, limit, silenceFirst ? cti.TermCode.TM_MAXSIL : cti.TermCode.TM_MAXTIME);
            }
            DigitsArrived(v);
        }

        internal static void WriteWaveHeader(Stream s, ushort tag, int rate, int bits, long dataBytes)
        {
            BinaryWriter w = new BinaryWriter(s, Encoding.ASCII, true);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write((uint)(38 + dataBytes));
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(18);
            w.Write(tag);
            w.Write((ushort)1);
            w.Write(rate);
            w.Write(rate * bits / 8);
            w.Write((ushort)Math.Max(bits / 8, 1));
            w.Write((ushort)bits);
            w.Write((ushort)0);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write((uint)dataBytes);
            w.Flush();
        }

        static bool IsTerminator(string termDigits, char digit)
        {
            return !string.IsNullOrEmpty(termDigits) && (termDigits.IndexOf(digit) >= 0 || termDigits.Contains("@"));
        }

        /// <summary>The caller pressed digits on a channel: they reach every voice device routed to it.</summary>
        void PressDigits(Channel c, string digits)
        {
            foreach (Voice v in Hearing(c))
            {
                v.Digits.Append(digits);
                if (v.DigitEvents)
                {
                    ClientConnection.Push(v.ClientHandle, new MDspDigitEventInvoke { Handle = v.ClientHandle, DigitBuffer = digits });
                }
                DigitsArrived(v);
            }
        }

        /// <summary>
        /// Applies the digit buffer to the running operation: get digits takes them in turn; a
        /// play or a recording stops on a terminator and leaves the digits for the next operation.
        /// </summary>
        void DigitsArrived(Voice v)
        {
            Op op = v.Op;
            if (op == null)
            {
                return;
            }
            if (op.Collected == null)
            {
                if (v.Digits.ToString().Any(d => IsTerminator(op.TermDigits, d)))
                {
                    End(v, op, cti.TermCode.TM_DIGIT);
                }
                return;
            }
            bool got = false;
            while (v.Digits.Length > 0 && v.Op == op)
            {
                char d = v.Digits[0];
                v.Digits.Remove(0, 1);
                op.Collected.Append(d);
                got = true;
                if (IsTerminator(op.TermDigits, d))
                {
                    End(v, op, cti.TermCode.TM_DIGIT);
                }
                else if (op.MaxDigits > 0 && op.Collected.Length >= op.MaxDigits)
                {
                    End(v, op, cti.TermCode.TM_MAXDTMF);
                }
            }
            if (got && v.Op == op && op.InterDigitMs > 0)
            {
                op.InterDigitTimer?.Dispose();
                op.InterDigitTimer = Timeout(v, op, op.InterDigitMs, cti.TermCode.TM_IDDTIME);
            }
        }
    }
}
