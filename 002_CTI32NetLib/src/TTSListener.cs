/*
 * Exchanges text-to-speech requests and replies with a separate process over UDP, through one
 * lazily created instance that starts three threads. Callers enqueue commands. The send thread
 * dequeues them one at a time, records each in the waiting map and sends it as an ASCII datagram.
 * The receive loop hands each reply to the thread pool, which matches it by ID and signals the
 * waiting caller. The watchdog thread blocks until HmpInterface.Shutdown is signaled, then clears
 * IsAlive, sends a kill datagram, kills the TTS process and wakes the receive loop so it can close
 * the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Net;
using System.Net.Sockets;

namespace CTI32NetLib
{
    class TTSListener
    {
        /// <summary>
        /// Signaled by the receive callback after each datagram and by the watchdog at shutdown;
        /// the receive loop waits on it, so only one BeginReceive is pending at a time.
        /// </summary>
        private AutoResetEvent ClientCallback = new AutoResetEvent(false);
        /// <summary>
        /// Filled by callers through EnqueueTTSTask and drained by the send thread; both sides lock
        /// SyncVar.
        /// </summary>
        private Queue<TTSCommand> Commands = new Queue<TTSCommand>();
        private object SyncVar = new object();
        private IPEndPoint IPEndPoint;
        public IPEndPoint Receiver { get; set; }
        public UdpClient UdpClient { get; set; }
        /// <summary>
        /// Counts BeginReceive failures since the last successful socket rebuild; once it passes
        /// 100, the receive loop ends.
        /// </summary>
        private int counter;
        public int Port { get; set; }
        public string Host { get; set; }
        
        /// <summary>
        /// Commands sent and not yet answered, keyed by ID; SendCommand adds them, and the reply
        /// handler and Forget remove them, each under a lock on this dictionary.
        /// </summary>
        Dictionary<string, TTSCommand> waitingCommands = new Dictionary<string, TTSCommand>();
        private IAsyncResult currentIAsyncResult;
        /// <summary>
        /// The socket is bound to host:port and is used both to send and to receive, so replies
        /// must come back to that local endpoint, while Receiver is where commands go; an address
        /// that can't be parsed throws here.
        /// </summary>
        private TTSListener(string host, int port, string destinationHost, int destinationPort)
        {
            Port = port;
            Host = host;
            IPAddress ip = System.Net.IPAddress.Parse(Host);
            IPEndPoint = new IPEndPoint(ip, Port);

            IPAddress ip2 = System.Net.IPAddress.Parse(destinationHost);
            Receiver = new IPEndPoint(ip2, destinationPort);
            UdpClient = new UdpClient(IPEndPoint);

        }
        internal void CheckIfAlive()
        {
            try
            {
                while (IsAlive)
                {
                    // WaitOne with no timeout only returns true, so the loop ends on the first
                    // shutdown signal; if IsAlive is already false, the loop is skipped entirely.
                    bool isShutdown = HmpInterface.Shutdown.WaitOne();
                    if (isShutdown)
                    {
                        HmpInterface.Log("TTSListener::StartListener Detected Shutdown");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HmpInterface.Log("There was an error in CheckIfAlive Exception: {0} StackTrace: {1}", ex.Message, ex.StackTrace);
            }
            finally
            {
                // Cleared first so the send thread and the receive loop stop at their next check.
                IsAlive = false;
                //Send Kill command.
                try
                {
                    TTSCommand kill = new TTSCommand();
                    kill.Filename = "KILL";
                    kill.Voice = "KILL";
                    kill.Text = "KILL";
                    // Sent directly rather than queued, since the send thread may already have
                    // stopped on IsAlive; like any other command, it is still recorded in the
                    // waiting map.
                    SendCommand(kill);
                    //Kill the process.
                    HmpInterface.TTSProcess.Kill();
                }
                catch (Exception ex)
                {
                    HmpInterface.Log("Exception sending Kill Command. Message: {0} Exception: {1}", ex.Message, ex.StackTrace);
                }
                try
                {
                    HmpInterface.TTSProcess.Kill();
                    HmpInterface.Log("Killed TTS Process");
                }
                catch (Exception ex)
                {
                    HmpInterface.Log("Exception Killing TTS Process. Message: {0} Exception: {1}", ex.Message, ex.StackTrace);
                }
                // The receive loop is woken last, as no datagram may come to wake it; it then
                // closes the socket.
                ClientCallback.Set();
            }
        }
        /// <summary>
        /// Runs on its own thread: it starts one asynchronous receive, then blocks on
        /// ClientCallback until the callback or the watchdog signals, and repeats while IsAlive
        /// holds.
        /// </summary>
        internal void StartListener()
        {
            try
            {
                
                counter = 0;
                while (IsAlive)
                {
                    try
                    {
                      currentIAsyncResult = UdpClient.BeginReceive(new AsyncCallback(ReceiveCallback), this);
                    }
                    catch (Exception ex)
                    {
                        // When BeginReceive throws, the socket is closed and rebuilt on the same
                        // local endpoint; for example, after 101 failures with every rebuild also
                        // failing, the loop returns.
                        counter++;
                        if (counter > 100)
                        {
                            HmpInterface.Log("Can't re-establish connection. Message: {0} StackTrace: {1}", ex.Message, ex.StackTrace);
                            return;
                        }
                        try
                        {
                            UdpClient.Close();
                        }
                        catch (Exception)
                        {
                            
                        }
                        try
                        {
                            UdpClient = new UdpClient(IPEndPoint);
                            uint IOC_IN = 0x80000000;
                            uint IOC_VENDOR = 0x18000000;
                            uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
                            // Turns SIO_UDP_CONNRESET off with a zero byte, so on Windows an ICMP
                            // port-unreachable caused by an earlier send is not reported as a
                            // reset on later receives.
                            UdpClient.Client.IOControl((int)SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);
                            counter = 0;
                        }
                        catch (Exception)
                        {
                        }
                        // Pauses before retrying so a socket that keeps failing doesn't spin the
                        // loop. No receive is pending, so there is no callback to wait for.
                        Thread.Sleep(1000);
                        continue;
                    }
                    //wait for it... wait for it
                    ClientCallback.WaitOne();
                }
            }
            catch (Exception ex)
            {
                HmpInterface.Log("Error in Begin Receive. Exception: {0} Message: {1}", ex.Message, ex.StackTrace);
            }
            finally
            {
                try
                {
                    // Nulling the property makes a callback that runs after this return early.
                    UdpClient.Close();
                    UdpClient = null;
                }
                catch (Exception)
                {
                    HmpInterface.Log("Error closing UDP Client");
                }
            }
        }
        /// <summary>
        /// Completes the pending receive, then queues the text to the thread pool and wakes the
        /// receive loop at once, so parsing never delays the next BeginReceive.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            // Seeded with the local endpoint only because EndReceive takes it by ref; EndReceive
            // overwrites it with the sender's address, and it is not used afterward.
            IPEndPoint Sender = IPEndPoint;
            try
            {
                if (UdpClient == null)
                {
                    return;
                }
                String ReturnMessage = "";

                // A failed EndReceive is logged and the empty string is still handed on; it splits
                // into a single part and is dropped by the length check.
                try
                {
                   byte[] ReceiveBytes = UdpClient.EndReceive(ar, ref Sender);
                   ReturnMessage = Encoding.ASCII.GetString(ReceiveBytes);
                }
                catch(Exception ex)
                {
                    HmpInterface.Log("Debug. Exception: {0}", ex.Message);
                }
                
                WaitCallback wc = new WaitCallback(HandleReturnMessage);
                ThreadPool.QueueUserWorkItem(wc, ReturnMessage);
                ClientCallback.Set();
            }
            catch (Exception ex)
            {
                HmpInterface.Log("TTSListener::ReceiveCallback Exception. Message: {0}. StackTrace: {1}", ex.Message, ex.StackTrace);
            }
            
        }

        /// <summary>
        /// Replies have the form ID~code; for example, "abc~0" sets ReturnCode true for command abc
        /// and releases its SendCommand wait, while any other code gives false.
        /// </summary>
        private void HandleReturnMessage(Object oReturnMessage)
        {
            string ReturnMessage = oReturnMessage.ToString();
            String raw = ReturnMessage;
            
            String[] ReturnMessages = raw.Split('~');
            HmpInterface.Log("Received: {0}", ReturnMessage);

            // A reply that isn't exactly two parts, such as one with an extra '~', is ignored, and
            // its caller waits out the timeout.
            if (ReturnMessages.Length == 2)
            {
                String ID = ReturnMessages[0];
                String code = ReturnMessages[1];
                bool ReturnCode = false;
                if (code == "0")
                {
                    ReturnCode = true;
                }

                TTSCommand command = null;
                // The removal and the Set happen under the same lock Forget takes, so each command
                // is either answered here or forgotten by its timed-out caller, never both; an
                // unknown or already-forgotten ID is ignored.
                lock (waitingCommands)
                {
                    if (waitingCommands.TryGetValue(ID, out command))
                    {
                        waitingCommands.Remove(ID);
                        command.ReturnCode = ReturnCode;
                        command.MRE.Set();
                    }
                }
            }
        }
        /// <summary>
        /// Drops a command whose wait has ended; true when it was still waiting for its reply.
        /// </summary>
        internal bool Forget(string id)
        {
            lock (waitingCommands)
            {
                return waitingCommands.Remove(id);
            }
        }
        /// <summary>
        /// Only queues the command; the caller then blocks on the command's own event, not here.
        /// </summary>
        internal void EnqueueTTSTask(TTSCommand command)
        {
            lock (SyncVar)
            {
                Commands.Enqueue(command);
            }
        }
        private static TTSListener m_Instance = null;

        /// <summary>
        /// Lazy creation, synchronized so only one listener is ever built. It listens on TTSPort+1
        /// and sends to TTSPort on the same IP, e.g. a setting of 5000 sends to 5000 and listens on
        /// 5001.
        /// </summary>
        public static TTSListener Instance
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                if (m_Instance == null)
                {
                    // Marked alive before its threads start, because each loop exits at once while
                    // IsAlive is false.
                    m_Instance = new TTSListener(Properties.Settings.Default.TTSIp, Properties.Settings.Default.TTSPort+1, Properties.Settings.Default.TTSIp, Properties.Settings.Default.TTSPort);
                    m_Instance.IsAlive = true;
                    Thread t = new Thread(new ThreadStart(m_Instance.StartListener));
                    t.Name = "TTSReturnCodeListener";
                    t.Start();

                    Thread t2 = new Thread(new ThreadStart(m_Instance.SendThread));
                    t2.Name = "TTSSendThread";
                    t2.Start();

                    Thread t3 = new Thread(new ThreadStart(m_Instance.CheckIfAlive));
                    t3.Name = "CheckIfAlive";
                    t3.Start();
                }
                return m_Instance;
            }
        }
        /// <summary>
        /// Stop flag polled by the receive, send and watchdog loops; set true on creation and
        /// cleared by the watchdog.
        /// </summary>
        internal bool IsAlive { get; set; }

        /// <summary>
        /// Polls the queue every 25 ms and sends at most one command per pass; an exception inside
        /// a pass is logged and the loop goes on.
        /// </summary>
        internal void SendThread()
        {
            try
            {
                while (IsAlive)
                {
                    try
                    {
                        TTSCommand command = null;
                        //Get the command from the queue.
                        lock (SyncVar)
                        {
                            if (Commands.Count > 0)
                            {
                                command = Commands.Dequeue();
                            }
                        }
                        if (command != null)
                        {
                            HmpInterface.Log("Sending Command: {0}", command.ID);
                            SendCommand(command);
                        }
                        Thread.Sleep(25);
                    }
                    catch (Exception ex)
                    {
                        HmpInterface.Log("SendThread Exception. Message: {0} StackTrace: {1}", ex.Message, ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                HmpInterface.Log("Exception in send thread. Message: {0} Stack Trace: {1}", ex.Message, ex.StackTrace);
            }

        }

        /// <summary>
        /// The command is entered in the waiting map before its datagram goes out, so a fast reply
        /// always finds it; Add throws on a duplicate ID, which is logged, and then nothing is
        /// sent.
        /// </summary>
        private void SendCommand(TTSCommand command)
        {
            try
            {
                // Fields are joined with '~' in ID, file, text, voice order; for example, ID g,
                // file a.wav, text hi and voice v give g~a.wav~hi~v. ASCII encoding turns any
                // non-ASCII character into '?'.
                string toSend = String.Format("{0}~{1}~{2}~{3}", command.ID, command.Filename, command.Text, command.Voice);
                lock (waitingCommands)
                {
                    waitingCommands.Add(command.ID, command);
                }
                Byte[] sendBytes = Encoding.ASCII.GetBytes(toSend);
                HmpInterface.Log("Sending command: {0} Receiver IP: {1} Port: {2}",toSend,Receiver.Address,Receiver.Port);
                // A failed send is only logged, so a queued command stays in the map until its
                // caller's timeout calls Forget.
                UdpClient.Send(sendBytes, sendBytes.Length, Receiver);
            }
            catch (Exception ex)
            {
                HmpInterface.Log("Exception: {0} StackTrace: {1}", ex.Message, ex.StackTrace);
            }
        }
    }
}
