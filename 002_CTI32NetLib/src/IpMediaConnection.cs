/*
 * Carries text commands to one IP media server over UDP and handles the messages it sends back.
 * QueueMessage hands commands to a background thread, which sends them one at a time through
 * SendMessage. SendMessage numbers each command, resends it until a matching ACK arrives, and
 * returns any data the ACK carries. PacketReceived wakes the sender when an ACK arrives,
 * acknowledges server messages, drops repeats and passes digit, stop and QoS events to the
 * IpMediaServer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

namespace CTI32NetLib
{
    // There is one IpMediaConnection object for each IpMediaServer instance.
    // It has its own Thread to send the queued messages to the IpMediaServer.

    class IpMediaConnection : UdpPort, IDisposable
    {
        private string m_RemoteHost;
        private int m_RemotePort;
        /// <summary>
        /// Holds pending sends keyed by message number, so PacketReceived can wake the right sender
        /// when an ACK arrives.
        /// </summary>
        private Dictionary<long, MessageLink> m_MessageLinks = new Dictionary<long, MessageLink>();
        public AutoResetEvent m_MessageEvent = new AutoResetEvent(false);
        public Queue<string> m_MessageQueue = new Queue<string>();
        private long m_MessageNumber;
        /// <summary>
        /// A ring of the 20 most recently processed server message numbers. Empty slots hold -1,
        /// and m_LastProcessedIndex is the next slot to overwrite.
        /// </summary>
        private long[] m_LastProcessed = new long[20];
        private int m_LastProcessedIndex;
        private IpMediaServer IpMediaServer;

        public bool m_Disposed;


        public IpMediaConnection(string localHost, int localPort, string remoteHost, int remotePort, IpMediaServer ipms)
            : base(localHost, localPort)
        {
            this.m_RemoteHost = remoteHost;
            this.m_RemotePort = remotePort;
            for (int i = 0; i < 20; i++)
            {
                this.m_LastProcessed[i] = -1;
            }
            this.IpMediaServer = ipms;

            ThreadStart lts = new ThreadStart(MessageQueueProcessor);
            Thread lt = new Thread(lts);
            // Set the thread name to the server id for debugging
            lt.Name = ipms.ServerId.ToString() + ".MessageQueueProcessor";
            // Start a thread to listen
            lt.Start();
        }
        /// <summary>
        /// The send thread sees m_Disposed at its next loop check, which is at most about a second
        /// later when it is idle.
        /// </summary>
        public void Dispose()
        {
            m_Disposed = true;
            StopPort();
        }

        public void QueueMessage(string message)
        {
            // Setting the event under the queue lock wakes the processor thread. Because the event
            // is auto-reset, it stays set if a message arrives between the thread's check and its
            // wait.
            lock (m_MessageQueue)
            {
                m_MessageQueue.Enqueue(message);
                m_MessageEvent.Set();
            }
        }

        public void MessageQueueProcessor()
        {
            cti.LogMessage("IpMediaConnection::MessageQueueProcessor Start.");

            // Messages are dequeued under the lock but sent outside it, so QueueMessage is never
            // blocked while SendMessage retries.
            while (!IpMediaServer.Shutdown && !m_Disposed)
            {
                try
                {
                    bool readMessageQueue = false;
                    string queuedMessage = null;

                    lock (m_MessageQueue)
                    {
                        if (m_MessageQueue.Count > 0)
                        {
                            queuedMessage = m_MessageQueue.Dequeue();
                            readMessageQueue = true;
                        }
                        // else, wait for the event - handles chewing up CPU
                    }
                    if (readMessageQueue)
                    {
                        SendMessage(queuedMessage);
                        // continue skips the wait while messages remain. If SendMessage throws,
                        // the error is logged and that dequeued message is not sent again.
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    cti.LogMessage("MessageQueueProcessor: " + ex.Message);
                }
                m_MessageEvent.WaitOne(1000, false);       // Wait 1 second for a message.
            }
            cti.LogMessage("IpMediaConnection::MessageQueueProcessor Exit.");
        }

        // Send IpMediaServer Commands and wait for guaranteed delivery.

        public string SendMessage(string sDataGram)
        {
            // The wire format is IpMediaServer~number~data, so message 7 carrying "Play" goes out
            // as "IpMediaServer~7~Play". The link is registered before the first send so an early
            // ACK can find it.
            long messageNumber = Interlocked.Increment(ref this.m_MessageNumber);

            string message = "IpMediaServer~" + messageNumber + "~" + sDataGram;
            cti.LogMessage("SendMessage: {0}", message);
            byte[] messageBytes = Encoding.ASCII.GetBytes(message);
            MessageLink messageLink = new MessageLink();
            lock (this.m_MessageLinks)
            {
                this.m_MessageLinks.Add(messageNumber, messageLink);
            }
            try
            {
                int loop = 0;
                while (true)
                {
                    // A message is sent at most 5 times, each send followed by a 1.5 s wait, so
                    // failure is reported after about 7.5 s. Every resend carries the same bytes
                    // and the same number.
                    m_UdpClient.Send(messageBytes, messageBytes.Length, m_RemoteHost, m_RemotePort);
                    if (messageLink.ManualResetEvent.WaitOne(1500, false))
                        break;
                    loop++;
                    if (loop >= 5)
                        throw new Exception("IpMediaConnection::SendMessage() - Max Retries Reached Sending Packet to IpMediaServer: " + m_RemoteHost + ":" + m_RemotePort);
                }
                // ReturnMessage is null when the ACK carried no data.
                return messageLink.ReturnMessage;
            }
            finally
            {
                // The link is removed on every exit, so a late ACK for this number finds nothing
                // and is ignored.
                lock (this.m_MessageLinks)
                {
                    this.m_MessageLinks.Remove(messageNumber);
                }
            }
        }

        // This is the processing used by IpMediaClient to talk to us.  The messages include "ChannelStopped",
        // "Digit", "QosRtpTimeout", "QosLostPackets", "QosJitter", and "Ack". 
        protected override void PacketReceived(MessageInABottle mib)
        {
            try
            {

                if (mib == null)
                {
                    cti.LogMessage("Received Null MIB."); //Log
                    return;
                }

                if (mib.Packet == null)
                {
                    cti.LogMessage("Received Null Packet."); //Log
                    return;
                }

                // Packets are decoded as ASCII. The sender must then match the configured port and
                // one of the addresses that m_RemoteHost resolves to, and that lookup is repeated
                // for each packet.
                string received = Encoding.ASCII.GetString(mib.Packet);
                cti.LogMessage("Received Packet ({0}:{1}) - {2}", mib.IPEndPoint.Address, mib.IPEndPoint.Port, received); //Log

                // Only the configured media server is listened to.
                if (mib.IPEndPoint.Port != m_RemotePort || Array.IndexOf(Dns.GetHostAddresses(m_RemoteHost), mib.IPEndPoint.Address) < 0)
                {
                    cti.LogMessage("Packet not from the IP Media Server ignored."); //Log
                    return;
                }

                // Fields are split on '~'. [0] is the kind and [1] the message number; server
                // messages add [2] the port id, [3] the event name and [4] its argument.
                string[] components = received.Split('~');
                if (components[0] == "ACK")
                {
                    lock (this.m_MessageLinks)
                    {
                        MessageLink messageLink = null;
                        if (this.m_MessageLinks.TryGetValue(Convert.ToInt64(components[1]), out messageLink))
                        {
                            // Data starts after "ACK~", the number and one more '~'. Example:
                            // "ACK~12~OK" gives startOfData 4+2+1 = 7 and ReturnMessage "OK".
                            int startOfData = 4 + components[1].Length + 1;
                            if (received.Length > startOfData)
                            {
                                messageLink.ReturnMessage = received.Substring(startOfData);
                            }
                            messageLink.ManualResetEvent.Set();
                        }
                    }
                    return;
                }
                else if (components[0] != "IpMediaClient")
                {
                    return;
                }

                // Send ACK
                byte[] messageBytes = Encoding.ASCII.GetBytes("ACK~" + Convert.ToInt64(components[1]));
                // The ACK is sent before the duplicate check, so a repeated copy of a message
                // already handled is acknowledged again but not acted on.
                this.m_UdpClient.Send(messageBytes, messageBytes.Length, m_RemoteHost, m_RemotePort);

                // Only the last 20 numbers are remembered. A repeat that arrives after 20 newer
                // messages is processed again.
                long uid = Convert.ToInt32(components[1]);
                lock (this)
                {
                    // Check if we already processed it
                    for (int i = 0; i < 20; i++)
                    {
                        if (this.m_LastProcessed[i] == uid)
                        {
                            return;
                        }
                    }
                    // We haven't processed it before, so remember it for next time and process it
                    this.m_LastProcessed[this.m_LastProcessedIndex] = uid;
                    this.m_LastProcessedIndex++;
                    if (this.m_LastProcessedIndex >= 20)
                    {
                        this.m_LastProcessedIndex = 0;
                    }
                }

                int portId = Convert.ToInt32(components[2]);
                // Each event passes the port id and its single argument from components[4].
                // Unknown event names are logged as bad packets.
                switch (components[3])
                {
                    case "Digit":
                        IpMediaServer.Digit(portId, components[4]);
                        break;
                    case "ChannelStopped":
                        IpMediaServer.ChannelStopped(portId, components[4]);
                        break;
                    case "QosRtpTimeout":
                        IpMediaServer.QosRtpTimeout(portId, components[4]);
                        break;
                    case "QosLostPackets":
                        IpMediaServer.QosLostPackets(portId, components[4]);
                        break;
                    case "QosJitter":
                        IpMediaServer.QosJitter(portId, components[4]);
                        break;
                    default: //Log
                        cti.LogMessage("Bad Packet ({0}:{1}) - {2}", mib.IPEndPoint.Address, mib.IPEndPoint.Port, received);
                        break;
                }
            }
            catch (Exception ex)
            {
                cti.LogMessage("ControlManager::MessageWorker() Exception: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }
    }
}
