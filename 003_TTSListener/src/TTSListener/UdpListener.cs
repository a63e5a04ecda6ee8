/*
 * Binds a UdpClient to a local endpoint, decodes each datagram as ASCII and hands it to a
 * subclass's PerformAction on the thread pool. It accepts requests only from one fixed Receiver
 * endpoint, which the subclass also replies to. StartListener runs a blocking loop that posts one
 * BeginReceive at a time and waits on an AutoResetEvent that ReceiveCallback sets after each
 * datagram. This serializes receiving while actions run concurrently. Log must be assigned before
 * StartListener is called.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;
using VoiceElements.Common;

namespace TTSListener
{
    public abstract class UdpListener
    {
        /// <summary>
        /// ReceiveCallback sets this after every datagram, and StartListener waits on it before
        /// posting the next receive. Because it auto-resets, each Set releases one wait.
        /// </summary>
        AutoResetEvent CallBack = new AutoResetEvent(false);
        /// <summary>
        /// The bound local endpoint, kept so the socket can be recreated on the same address and
        /// port.
        /// </summary>
        private IPEndPoint IPEndPoint;
        public IPEndPoint Receiver { get; set; }
        /// <summary>
        /// Counts BeginReceive failures since the last successful socket recreation. Past 100 the
        /// listener gives up.
        /// </summary>
        private int counter = 0;
        private IAsyncResult currentIAsyncResult = null;
        private object SyncVar = new object();
        public UdpClient UdpClient { get; set; }
        public int Port { get; set; }
        public string Host { get; set; }
        public Log Log { get; set; }
        public Queue<String> ItemsToProcess = new Queue<String>();
        public UdpListener(string host, int port, string destinationHost, int destinationPort)
        {
            this.Port = port;
            this.Host = host;

            IPAddress ip = IPAddress.Parse(Host);
            IPEndPoint = new IPEndPoint(ip, Port);

            IPAddress ipReceiver = IPAddress.Parse(destinationHost);
            Receiver = new IPEndPoint(ipReceiver, destinationPort);
            // Constructing the client with a local endpoint binds it immediately, so a port
            // already in use throws here.
            UdpClient = new UdpClient(IPEndPoint);
        }

        /// <summary>
        /// Checked only at the top of each loop pass, so clearing it takes effect once the current
        /// wait is released.
        /// </summary>
        public bool IsAlive { get; set; }
        public void StartListener()
        {
            IsAlive = true;
            Log.Write("Calling BeginReceive: Address: {0} Port: {1}", IPEndPoint.Address, IPEndPoint.Port);
            Log.Write("Receiver is: Address: {0} Port: {1}", Receiver.Address, Receiver.Port);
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
                        counter++;
                        if (counter > 100)
                        {
                            Log.WriteException(ex, "Can't re-establish connection");
                            return;
                        }
                        else
                        {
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

                                // 0x80000000 | 0x18000000 | 12 = 0x9800000C, the Winsock
                                // SIO_UDP_CONNRESET control code. Passing false turns off
                                // reporting of ICMP port-unreachable replies as reset errors on
                                // later receives.
                                uint IOC_IN = 0x80000000;
                                uint IOC_VENDOR = 0x18000000;
                                uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
                                UdpClient.Client.IOControl((int)SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);
                                counter = 0;

                            }
                            catch (Exception)
                            {
                            }

                        }
                        Thread.Sleep(1000);

                    }
                    CallBack.WaitOne();
                }

            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Error in Begin Receive");
            }
            finally
            {
                // This runs however the loop ends, including the give-up return, so the socket is
                // always closed.
                try
                {
                    UdpClient.Close();
                }
                catch (Exception ex2)
                {
                    Log.WriteException(ex2, "Error closing UDP Client");
                }
            }
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            // A local copy is used because EndReceive overwrites it with the sender's address and
            // port. This leaves the bound endpoint field intact for socket recreation.
            IPEndPoint IPEndPoint = this.IPEndPoint;
            try
            {
                    string request = null;
                    try
                    {
                        Byte[] data = UdpClient.EndReceive(ar, ref IPEndPoint);

                        request = Encoding.ASCII.GetString(data, 0, data.Length);
                        // Only the requester named at start, which also gets the replies, is served.
                        if (!IPEndPoint.Equals(Receiver))
                        {
                            Log.Write("Request from {0} ignored: {1}", IPEndPoint, request);
                        }
                        else
                        {
                            WaitCallback wc = new WaitCallback(PerformAction);
                            // The action runs on a pool thread so this callback returns quickly.
                            // As a result, replies may come back in a different order than the
                            // requests.
                            ThreadPool.QueueUserWorkItem(wc, request);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write("DEBUG. Message: {0} Exception: {1}", request, ex.Message);
                    }
                    // Set runs even when EndReceive or decoding fails, so StartListener's wait is
                    // released every time.
                    CallBack.Set();
                    Log.Write("ReceiveCallback::Message Received");
            }
            catch (Exception e)
            {
                Log.Write("Error in Receive callback: {0} StackTrace: {1}", e.Message, e.StackTrace);
            }

        }
        /// <summary>
        /// Called with the decoded request string boxed as an object, on a thread-pool thread.
        /// Implementations should catch their own exceptions, because an exception escaping a pool
        /// thread ends the process.
        /// </summary>
        public abstract void PerformAction(object oCommand);
        
    }
}
