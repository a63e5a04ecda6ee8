// The stand-in server's loopback control port, through which a tester plays the far end of the
// calls. It listens on 127.0.0.1 at the TCP port that HMP_STANDIN_CONTROL_PORT names (none when
// unset) and takes one command a line, each answered "OK" or "ERROR <why>":
//   CALL <channel> <ani> <dnis> [display name]   a caller calls the SIP channel of that device name
//   DIGITS <channel> <digits>                    the far end of the channel's call presses digits
//   HANGUP <channel>                             the far end of the channel's call hangs up
//   ANSWERMODE <number|*> ANSWER|BUSY|NOANSWER|REJECT   how a dialled number answers (default ANSWER)
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace HmpElements.Interface
{
    internal partial class StandInServer
    {
        internal const string ControlPortVariable = "HMP_STANDIN_CONTROL_PORT";

        void StartControlPort(WaitHandle shutdown)
        {
            string port = Environment.GetEnvironmentVariable(ControlPortVariable);
            if (string.IsNullOrEmpty(port))
            {
                return;
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
            listener.Start();
            if (shutdown != null)
            {
                ThreadPool.RegisterWaitForSingleObject(shutdown, (s, t) => listener.Stop(), null, -1, true);
            }
            Thread accept = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true, Name = "StandIn.Control" }.Start();
                    }
                }
                catch (SocketException)
                {
                    // The listener was stopped.
                }
            });
            accept.IsBackground = true;
            accept.Name = "StandIn.ControlPort";
            accept.Start();
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (StreamReader reader = new StreamReader(client.GetStream()))
            using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length > 0)
                        {
                            writer.WriteLine(Command(line.Trim()));
                        }
                    }
                }
                catch (IOException)
                {
                    // The tester went away.
                }
            }
        }

        internal string Command(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            lock (sync)
            {
                switch (words[0].ToUpper())
                {
                    case "CALL" when words.Length >= 4:
                        return Offer(words[1], words[2], words[3], string.Join(" ", words, 4, words.Length - 4));
                    case "DIGITS" when words.Length == 3:
                        return Press(words[1], words[2]);
                    case "HANGUP" when words.Length == 2:
                        return Hangup(words[1]);
                    case "ANSWERMODE" when words.Length == 3:
                        return SetAnswerMode(words[1], words[2]);
                }
            }
            return "ERROR unknown command: " + line;
        }
    }
}
