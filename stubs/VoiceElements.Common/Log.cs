// Stand-in for VoiceElements.Common.Log, the file log the TTS listener writes to: one
// time-stamped line a message, appended to the file named when the log is made.
using System;
using System.IO;

namespace VoiceElements.Common
{
    public class Log
    {
        readonly string fileName;

        public Log(string fileName)
        {
            this.fileName = fileName;
        }

        public void Write(string format, params object[] args)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, args.Length == 0 ? format : string.Format(format, args));
            lock (this)
            {
                File.AppendAllText(fileName, line + Environment.NewLine);
            }
        }

        public void WriteException(Exception exception, string message)
        {
            Write("{0}: {1}{2}{3}", message, exception.Message, Environment.NewLine, exception.StackTrace);
        }
    }
}
