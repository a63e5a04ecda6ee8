/*
 * Receives UDP datagrams on a local address and port for a subclass: StartPort begins an
 * asynchronous receive. Each completed datagram is wrapped with its sender's endpoint in a
 * MessageInABottle, handed to PacketReceived, and the receive is then re-armed. If re-arming
 * fails, the socket is closed and rebuilt on the same endpoint, retried once a second.
 * m_UdpClientSyncVar guards the socket across EndReceive, BeginReceive and replacement, and
 * StopPort's flag ends the cycle.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CTI32NetLib
{
    abstract class UdpPort
    {
        protected string m_Host = "";
        protected Int32 m_Port;

        /// <summary>
        /// Set by StopPort; checked on entry and before each re-arm so a stopped port is not
        /// restarted.
        /// </summary>
        private bool m_Stop = false;
        protected UdpClient m_UdpClient;

        private object m_UdpClientSyncVar = new Object();

        public AsyncCallback m_AsyncCallback = new AsyncCallback(ReceiveCallback);

        protected IPEndPoint m_IPEndPoint;
        protected IPAddress m_IPAddress;

        /// <summary>
        /// Parse throws for a host that is not a literal IP address, and binding throws if the
        /// endpoint cannot be taken.
        /// </summary>
        public UdpPort(string host, Int32 port)
        {
            m_Host = host;
            m_Port = port;

            m_IPAddress = IPAddress.Parse(host);
            m_IPEndPoint = new IPEndPoint(m_IPAddress, port);

            m_UdpClient = new UdpClient(m_IPEndPoint);
        }

        public void StartPort()
        {
            m_UdpClient.BeginReceive(m_AsyncCallback, this);
        }

        public void StopPort()
        {
            // The flag is set before Close so the callback of the pending receive sees it and does
            // not re-arm.
            m_Stop = true;
            m_UdpClient.Close();
        }

        /// <summary>
        /// Static so one delegate serves every instance; the instance travels in AsyncState.
        /// </summary>
        public static void ReceiveCallback(IAsyncResult ar)
        {
            UdpPort state = (UdpPort)ar.AsyncState;
            state.ReceiveCallbackWorker(ar);
        }

        private void ReceiveCallbackWorker(IAsyncResult ar)
        {
            // Get the data for this packet.
            try
            {
                if (m_Stop)
                    return;

                MessageInABottle mib = new MessageInABottle();
                mib.UdpPort = this;
                // Only an initial value; EndReceive overwrites it with the sender's address and
                // port.
                mib.IPEndPoint = new IPEndPoint(m_IPAddress, m_Port);
                lock (m_UdpClientSyncVar)
                {
                    mib.Packet = m_UdpClient.EndReceive(ar, ref mib.IPEndPoint);
                }

                // An exception from PacketReceived is logged below, and receiving still continues.
                PacketReceived(mib);
            }
            catch (Exception e)
            {
                string msg = String.Format("UdpPort::ReceiveCallbackWorker Error! {0}\r\n{1}", e.Message, e.StackTrace);
                cti.LogMessage(msg);
            }
            finally
            {
                // Runs after success or failure, so one bad datagram or handler error does not
                // stop reception.
                if (!m_Stop)
                {
                    Int32 retries = 0;
                    Boolean didBeginReceive = false;
                    while (!didBeginReceive && !m_Stop)
                    {
                        try
                        {
                            retries++;

                            lock (m_UdpClientSyncVar)
                            {
                                m_UdpClient.BeginReceive(new AsyncCallback(ReceiveCallback), this);
                            }

                            didBeginReceive = true;
                        }
                        catch (Exception e)
                        {
                            string msg = String.Format("UdpPort::ReceiveCallbackWorker (Re-establish) Error! {0}\r\n{1}", e.Message, e.StackTrace);
                            cti.LogMessage(msg);

                            try
                            {
                                lock (m_UdpClientSyncVar)
                                {
                                    try
                                    {
                                        m_UdpClient.Close();
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    // The new socket binds the same endpoint; if that fails, the
                                    // next attempt's BeginReceive runs on the closed socket and
                                    // fails again.
                                    UdpClient udpClient = new UdpClient(m_IPEndPoint);
                                    m_UdpClient = udpClient;
                                }
                            }
                            catch (Exception e2)
                            {
                                msg = String.Format("UdpPort::ReceiveCallbackWorker (Re-create) Error! {0}\r\n{1}", e2.Message, e2.StackTrace);
                                cti.LogMessage(msg);
                            }

                            // This allows up to 101 attempts, with a one-second pause after each
                            // of the first 100 failures, before reception stops for good.
                            if (retries > 100)
                            {
                                cti.LogMessage("UdpPort::Could not reestablish socket.  Terminating.");
                                break;
                            }

                            Thread.Sleep(1000);
                        }
                    }
                }
            }
        }

        protected abstract void PacketReceived(MessageInABottle mib);
    }
}
