// Stand-in for the SpeechLib (SAPI) types that TTSLib.cs, HmpInterface.cs and the TTS listener use.
// SAPI is Windows COM; here the speaking is handed to Debian's espeak-ng, and sox writes the WAV
// file in the format set on the stream (the callers ask for 8 kHz mu-law mono).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace SpeechLib
{
    /// <summary>
    /// TTSLib.cs marks its types [TypeIdentifier], as types embedded from a COM type library are.
    /// Inside this namespace that name binds to this attribute instead, so the types stay ordinary
    /// types of this assembly that other assemblies can reference.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum)]
    class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute() { }
        public TypeIdentifierAttribute(string scope, string identifier) { }
    }

    public interface ISpeechBaseStream
    {
    }

    public enum SpeechVoiceSpeakFlags
    {
        SVSFDefault = 0,
        SVSFlagsAsync = 1,
        SVSFIsXML = 8,
    }

    public class SpAudioFormat
    {
        public SpeechAudioFormatType Type { get; set; } = SpeechAudioFormatType.SAFTDefault;
    }

    public class SpObjectToken : ISpeechObjectToken
    {
        internal string Id;
        internal string Description;

        public string GetDescription(int Locale = 0)
        {
            return Description;
        }
    }

    class SpObjectTokens : ISpeechObjectTokens
    {
        internal List<SpObjectToken> Tokens = new List<SpObjectToken>();

        public IEnumerator GetEnumerator()
        {
            return Tokens.GetEnumerator();
        }
    }

    public class SpFileStream : ISpeechFileStream
    {
        internal string FileName;

        public SpAudioFormat Format { get; set; } = new SpAudioFormat();

        public void Open(string FileName, SpeechStreamFileMode FileMode = SpeechStreamFileMode.SSFMOpenForRead, bool DoEvents = false)
        {
            if (FileMode == SpeechStreamFileMode.SSFMCreate || FileMode == SpeechStreamFileMode.SSFMCreateForWrite)
            {
                File.WriteAllBytes(FileName, new byte[0]);
            }
            else if (!File.Exists(FileName))
            {
                throw new FileNotFoundException("Speech stream file not found", FileName);
            }
            this.FileName = FileName;
        }

        public void Close()
        {
            FileName = null;
        }

        /// <summary>The sox output options for the format, e.g. SAFTCCITT_uLaw_8kHzMono or SAFT16kHz16BitMono.</summary>
        internal string SoxFormat()
        {
            Match m = Regex.Match(Format.Type.ToString(), @"^SAFT(?:CCITT_(ALaw|uLaw)_)?(\d+)kHz(?:(8|16)Bit)?(Mono|Stereo)$");
            if (!m.Success)
            {
                return "";
            }
            int kHz = int.Parse(m.Groups[2].Value);
            int rate = kHz == 11 ? 11025 : kHz == 22 ? 22050 : kHz == 44 ? 44100 : kHz * 1000;
            string encoding = m.Groups[1].Value == "uLaw" ? "-e mu-law" : m.Groups[1].Value == "ALaw" ? "-e a-law"
                : "-e " + (m.Groups[3].Value == "8" ? "unsigned" : "signed") + " -b " + m.Groups[3].Value;
            return string.Format("-r {0} -c {1} {2}", rate, m.Groups[4].Value == "Mono" ? 1 : 2, encoding);
        }
    }

    public class SpVoice
    {
        public SpObjectToken Voice { get; set; }

        public ISpeechBaseStream AudioOutputStream { get; set; }

        /// <summary>The voices espeak-ng has, described by their names.</summary>
        public ISpeechObjectTokens GetVoices(string RequiredAttributes = "", string OptionalAttributes = "")
        {
            SpObjectTokens tokens = new SpObjectTokens();
            string[] lines = Run("espeak-ng", "--voices").Split('\n');
            // Columns: Pty Language Age/Gender VoiceName File Other Languages
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cols = lines[i].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (cols.Length >= 4)
                {
                    tokens.Tokens.Add(new SpObjectToken { Id = cols[1], Description = cols[3] });
                }
            }
            return tokens;
        }

        /// <summary>Speaks synchronously into the output stream's file, or to the speakers without one.</summary>
        public int Speak(string Text, SpeechVoiceSpeakFlags Flags = SpeechVoiceSpeakFlags.SVSFDefault)
        {
            string voice = Voice == null ? "" : "-v " + Voice.Id + " ";
            string markup = (Flags & SpeechVoiceSpeakFlags.SVSFIsXML) != 0 ? "-m " : "";
            SpFileStream stream = AudioOutputStream as SpFileStream;
            if (stream == null || stream.FileName == null)
            {
                Run("espeak-ng", voice + markup + "--stdin", Text);
                return 0;
            }
            string raw = stream.FileName + ".espeak.wav";
            try
            {
                Run("espeak-ng", voice + markup + "--stdin -w \"" + raw + "\"", Text);
                string format = stream.SoxFormat();
                if (format.Length == 0)
                {
                    File.Copy(raw, stream.FileName, true);
                }
                else
                {
                    Run("sox", string.Format("\"{0}\" {1} -t wav \"{2}\"", raw, format, stream.FileName));
                }
            }
            finally
            {
                File.Delete(raw);
            }
            return 0;
        }

        /// <summary>Speak runs to the end before it returns, so there is nothing left to wait for.</summary>
        public bool WaitUntilDone(int msTimeout)
        {
            return true;
        }

        static string Run(string program, string arguments, string input = null)
        {
            ProcessStartInfo psi = new ProcessStartInfo(program, arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.RedirectStandardInput = input != null;
            using (Process p = Process.Start(psi))
            {
                if (input != null)
                {
                    p.StandardInput.Write(input);
                    p.StandardInput.Close();
                }
                System.Threading.Tasks.Task<string> error = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new InvalidOperationException(string.Format("{0} failed ({1}): {2}", program, p.ExitCode, error.Result));
                }
                return output;
            }
        }
    }
}
