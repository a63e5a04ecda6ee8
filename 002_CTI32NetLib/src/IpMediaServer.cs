/*
 * Connects the native CTI layer to as many as ten remote IP media servers, each reached through an
 * IpMediaConnection. Each instance reads its media port range from a ServerInfo reply, then
 * registers every port with cti. The static Command callback then takes channel events from cti,
 * keeps the shared device-to-port map s_DevAssignments in step and forwards other commands to the
 * server. Each static *Native method looks a device up in that map, queues a request to its server
 * and blocks on the assignment's TerminationEvent. The wait ends when another thread sets TermCode
 * and signals it, when a timeout passes or when Shutdown is set.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Runtime.InteropServices;

namespace CTI32NetLib
{
    public class IpMediaServer
    {
        [DllImport("Kernel32.dll")]
        internal static extern bool QueryPerformanceCounter(out long perfcount);
        [DllImport("Kernel32.dll")]
        internal static extern bool QueryPerformanceFrequency(out long perfcount);

        [DllImport("winmm.dll")]
        internal static extern uint timeBeginPeriod(uint period);
        [DllImport("winmm.dll")]
        internal static extern uint timeEndPeriod(uint period);

        /// <summary>
        /// Polled by the blocking Play, Record and GetDigits waits between slices; setting it true
        /// ends each of them with TM_USRSTOP.
        /// </summary>
        private static bool m_Shutdown = false;

        /// <summary>
        /// Raised from Command on each ChannelAssigned with the new server and port, and on each
        /// ChannelReleased with null and -1.
        /// </summary>
        public static event ChannelMediaChanged ChannelMediaChanged;
        /// <summary>
        /// Raised only when a StartMedia command arrives for a port that currently has a device,
        /// with that device number.
        /// </summary>
        public static event ChannelMediaStarted ChannelMediaStarted;

        public event QosAlarm QosAlarm;

        /// <summary>
        /// Registry of servers keyed by ServerId; Command resolves the id at the front of each cti
        /// command here and rejects an id not found.
        /// </summary>
        private static Dictionary<Int32, IpMediaServer> s_IpMediaServers = new Dictionary<Int32, IpMediaServer>();
        /// <summary>
        /// Maps a CTI device number to the server and port it is bound to; every *Native call finds
        /// its media channel through this map.
        /// </summary>
        private static Dictionary<Int32, DevAssignment> s_DevAssignments = new Dictionary<Int32, DevAssignment>();
        /// <summary>
        /// Starts at -1 so the first Interlocked.Increment yields id 0; ids 0 to 9 are accepted,
        /// ten servers in all.
        /// </summary>
        private static Int32 s_NextServerId = -1;

        /// <summary>
        /// Held in a static field so the delegate passed to native code stays reachable for as long
        /// as cti may call it.
        /// </summary>
        private static cti.IPMCIVLCB IPMediaChannelIvlCallBack;
        private Int32 m_StartingMediaPort;
        private string m_StartingMediaIp;
        private Int32 m_MediaPortCount;
        private IpMediaConnection m_IpMediaConnection;

        private string m_LocalHost;
        private Int32 m_LocalPort;
        private string m_RemoteHost;
        private Int32 m_RemotePort;
        private Int32 m_ServerId;
        /// <summary>
        /// One entry per media port, indexed by port id 0 to m_MediaPortCount-1; the port id
        /// carried in commands indexes it directly, so an id out of that range throws.
        /// </summary>
        private PortInfo[] m_PortInfos;

        /// <summary>
        /// Runs once before the type is first used, so Command is installed as cti's callback
        /// before any server registers its ports.
        /// </summary>
        static IpMediaServer()
        {
            IPMediaChannelIvlCallBack = new cti.IPMCIVLCB(Command);
            cti.CTISetIPMCIvlCallback(IPMediaChannelIvlCallBack);
        }

        public static bool Shutdown
        {
            get { return IpMediaServer.m_Shutdown; }
            set { IpMediaServer.m_Shutdown = value; }
        }

        public int ServerId
        {
            get { return m_ServerId; }
        }

        /// <summary>
        /// The constructor connects and asks the server for its media range. Only after a valid
        /// reply does it publish itself and register its ports with cti; on failure it disposes the
        /// connection, decrements the id counter and throws.
        /// </summary>
        public IpMediaServer(string localHost, Int32 localPort, string remoteHost, Int32 remotePort)
        {
            m_LocalHost = localHost;
            m_LocalPort = localPort;
            m_RemoteHost = remoteHost;
            m_RemotePort = remotePort;

            // Atomic so concurrent constructions get distinct ids.
            m_ServerId = Interlocked.Increment(ref s_NextServerId);

            if (m_ServerId > 9)
            {
                throw (new Exception("You reached the maximum number of IpMediaServers Allowed!"));
            }

            m_IpMediaConnection = new IpMediaConnection(localHost, localPort, remoteHost, remotePort, this);
            m_IpMediaConnection.StartPort();

            // Stays true unless a non-null ServerInfo reply came back; any exception here is
            // logged and turned into the single throw below.
            bool fDirty = true;
            string response = null;
            try
            {
                response = m_IpMediaConnection.SendMessage("ServerInfo");
                if (response == null)
                {
                    throw (new Exception("Error getting ServerInfo from IP Media Server: " + m_RemoteHost + ":" + m_RemotePort.ToString()));
                }

                fDirty = false;
            }
            catch (Exception e)
            {
                cti.LogMessage("Exception Establishing Connection to IpMediaServer.\r\n" + e.Message);
            }

            if (fDirty)
            {
                m_IpMediaConnection.Dispose();

                m_ServerId = Interlocked.Decrement(ref s_NextServerId);
                
                throw (new Exception("IpMediaServer not created."));
            }

            cti.LogMessage("ServerInfo: {0}", response);

            // The reply is read as ip~startPort~count; a count of 4 gives port ids 0 to 3.
            string[] msgParts = response.Split('~');
            m_StartingMediaIp = msgParts[0];
            // A reply too short or not numeric is rejected below with the out-of-range values.
            bool fParsed = msgParts.Length >= 3 && Int32.TryParse(msgParts[1], out m_StartingMediaPort) && Int32.TryParse(msgParts[2], out m_MediaPortCount);

            // The count is capped so the last port, start+count-1, stays within 65535; for
            // example, start 65000 allows at most 536 ports.
            if (!fParsed || m_StartingMediaPort < IPEndPoint.MinPort || m_StartingMediaPort > IPEndPoint.MaxPort ||
                m_MediaPortCount < 0 || m_MediaPortCount > IPEndPoint.MaxPort - m_StartingMediaPort + 1)
            {
                m_IpMediaConnection.Dispose();

                m_ServerId = Interlocked.Decrement(ref s_NextServerId);

                throw (new Exception("Invalid ServerInfo from IP Media Server: " + m_RemoteHost + ":" + m_RemotePort.ToString()));
            }
            
            m_PortInfos = new PortInfo[m_MediaPortCount];

            // Added before the ports are registered, so Command can resolve this id for any
            // callback about these ports.
            lock (IpMediaServer.s_IpMediaServers)
            {
                IpMediaServer.s_IpMediaServers.Add(m_ServerId, this);
            }
            
            for (Int32 iPort = 0; iPort < m_MediaPortCount; iPort++)
            {
                PortInfo portInfo = new PortInfo(iPort, m_StartingMediaIp, m_StartingMediaPort);
                m_PortInfos[iPort] = portInfo;

                // Each port is registered under this server id and its port id, the two numbers
                // Command later parses from incoming commands.
                cti.CTIRegisterIPMediaChannelIvl(m_ServerId, portInfo.PortId, portInfo.MediaIp, portInfo.MediaPort);
            }
        }

        /// <summary>
        /// Command is the callback from cti. The text is serverId~portId~verb~args; after the id is
        /// removed, msgParts[0] is the port, [1] the verb and [2] the device, so
        /// "3~5~ChannelAssigned~12" means server 3, port 5, device 12. It returns 0 when the
        /// command is handled, and -1 for a missing or unknown id or any exception, which is
        /// logged.
        /// </summary>
        private static Int32 Command([In, Out]string command)
        {
            try
            {
                cti.LogMessage("IpMediaServer::Command() Received Command From CTI: " + command);

                Int32 pos = command.IndexOf("~");
                if (pos == -1)
                {
                    cti.LogMessage("IpMediaServer::Command() No Server Id Found!");
                    return -1;
                }
    
                string beginning = command.Substring(0, pos);
                // A non-numeric id makes Convert throw, which the catch turns into -1.
                Int32 iServerId = Convert.ToInt32(beginning);

                string restOfCommand = command.Substring(pos + 1);

                string[] msgParts = restOfCommand.Split('~');

                command = "Test";

                // The registry lock is held through the whole dispatch, with s_DevAssignments
                // taken inside it; other code taking both locks must use the same order.
                lock (IpMediaServer.s_IpMediaServers)
                {
                    IpMediaServer ipMediaServer = null;

                    if (!s_IpMediaServers.TryGetValue(iServerId, out ipMediaServer))
                    {
                        cti.LogMessage("IpMediaServer::Command() Bad Server Id!");
                        return -1;
                    }

                    // A command with fewer than two parts after the id throws here and is answered
                    // with -1.
                    switch (msgParts[1])
                    {
                        case "ChannelAssigned":
                            lock (IpMediaServer.s_DevAssignments)
                            {
                                Int32 iDev = Convert.ToInt32(msgParts[2]);
                                DevAssignment devAssignment = null;
                                // A device reported on a new port while still mapped keeps the
                                // same DevAssignment object, so a waiter already holding it stays
                                // attached.
                                if (s_DevAssignments.TryGetValue(iDev, out devAssignment))
                                {
                                    // The port it leaves is freed first.
                                    devAssignment.IpMediaServer.ChannelReleased(devAssignment, devAssignment.PortId);
                                    devAssignment.Dev = iDev;
                                    devAssignment.IpMediaServer = ipMediaServer;
                                    devAssignment.PortId = Convert.ToInt32(msgParts[0]);

                                    ipMediaServer.ChannelAssigned(devAssignment, devAssignment.PortId);
                                    if (ChannelMediaChanged != null)
                                        ChannelMediaChanged(devAssignment.Dev, devAssignment.IpMediaServer, devAssignment.PortId);
                                }
                                else
                                {
                                    devAssignment = new DevAssignment();
                                    devAssignment.Dev = iDev;
                                    devAssignment.IpMediaServer = ipMediaServer;
                                    devAssignment.PortId = Convert.ToInt32(msgParts[0]);

                                    s_DevAssignments.Add(devAssignment.Dev, devAssignment);

                                    ipMediaServer.ChannelAssigned(devAssignment, devAssignment.PortId);
                                    if (ChannelMediaChanged != null)
                                        ChannelMediaChanged(devAssignment.Dev, devAssignment.IpMediaServer, devAssignment.PortId);
                                }
                            }
                            break;
                        case "ChannelReleased":
                            lock (IpMediaServer.s_DevAssignments)
                            {
                                Int32 iDev = Convert.ToInt32(msgParts[2]);
                                DevAssignment devAssignment = null;

                                if (s_DevAssignments.TryGetValue(iDev, out devAssignment))
                                {
                                    // This is our CTConnect - HMP synchronization point...
                                    devAssignment.TermCode = cti.TermCode.TM_LCOFF;
                                    // Signalling wakes a blocked Play or Record on this device,
                                    // which then returns TM_LCOFF.
                                    devAssignment.TerminationEvent.Set();

                                    // Removed before the port is freed; later *Native calls for
                                    // this device then fail their lookup.
                                    s_DevAssignments.Remove(iDev);

                                    ipMediaServer.ChannelReleased(devAssignment, devAssignment.PortId);
                                }

                                // Raised even when the device was not in the map.
                                if (ChannelMediaChanged != null)
                                    ChannelMediaChanged(iDev, null, -1);
                            }
                            break;
                        case "StartMedia":
                            // The server receives the StartMedia text with the server-id prefix
                            // stripped.
                            ipMediaServer.m_IpMediaConnection.QueueMessage(restOfCommand);

                            Int32 iPort = Convert.ToInt32(msgParts[0]);
                            // A port id at or above the server's port count throws here, and
                            // Command returns -1.
                            PortInfo portInfo = ipMediaServer.m_PortInfos[iPort];
                            if (portInfo.DevAssignment != null)
                            {
                                if (ChannelMediaStarted != null)
                                    ChannelMediaStarted(portInfo.DevAssignment.Dev);
                            }
                            break;
                        default:
                            // Any other verb is forwarded to the server with only the server id
                            // removed.
                            ipMediaServer.m_IpMediaConnection.QueueMessage(restOfCommand);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                cti.LogMessage("Exception in IpMediaServer::Command(): " + e.Message + "\r\n" + e.StackTrace);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Marks the port busy and links it to the device, so that per-port events from the server
        /// reach that device.
        /// </summary>
        internal void ChannelAssigned(DevAssignment devAssignment, Int32 portId)
        {
            PortInfo portInfo = m_PortInfos[portId];
            portInfo.InUse = true;
            portInfo.DevAssignment = devAssignment;
        }

        /// <summary>
        /// Called for the port a device leaves, both on release and when Command moves the device
        /// to another port.
        /// </summary>
        internal void ChannelReleased(DevAssignment devAssignment, Int32 portId)
        {
            PortInfo portInfo = m_PortInfos[portId];
            portInfo.InUse = false;
            portInfo.DevAssignment = null;
        }

        /// <summary>
        /// This and the ChannelStopped and QoS handlers below resolve the port and pass the event
        /// to its device, dropping the event when no device is assigned.
        /// </summary>
        internal void Digit (Int32 portId, string digit)
        {
            PortInfo portInfo = m_PortInfos[portId];

            if (portInfo.DevAssignment == null)
                return;

            portInfo.DevAssignment.DigitReceived(digit);
        }

        internal void ChannelStopped(Int32 portId, string reason)
        {
            PortInfo portInfo = m_PortInfos[portId];

            if (portInfo.DevAssignment == null)
                return;

            portInfo.DevAssignment.ChannelStopped(reason);
        }

        internal void QosRtpTimeout(Int32 portId, string state)
        {
            PortInfo portInfo = m_PortInfos[portId];

            if (portInfo.DevAssignment == null)
                return;

            portInfo.DevAssignment.QosRtpTimeout(state);
        }

        internal void QosLostPackets(Int32 portId, string state)
        {
            PortInfo portInfo = m_PortInfos[portId];

            if (portInfo.DevAssignment == null)
                return;

            portInfo.DevAssignment.QosLostPackets(state);
        }

        internal void QosJitter(Int32 portId, string state)
        {
            PortInfo portInfo = m_PortInfos[portId];

            if (portInfo.DevAssignment == null)
                return;

            portInfo.DevAssignment.QosJitter(state);
        }

        /// <summary>
        /// Passes this server's device, port, QoS type and alarm state to subscribers of this
        /// instance's event.
        /// </summary>
        internal void PerformQosAlarm(Int32 dev, Int32 iPort, Int32 qosType, Int32 alarmState)
        {
            if (QosAlarm != null)
                QosAlarm(dev, this, iPort, qosType, alarmState);
        }

        /// <summary>
        /// Plays a file on the device's port and blocks until the play ends. Term digits and the
        /// buffer are set, TermCode is preset to TM_ERROR and the event is reset before the buffer
        /// check and the StartPlay request, so a stale signal from an earlier operation cannot end
        /// this one. It returns the TermCode left by whoever signals, TM_USRSTOP on Shutdown, or
        /// TM_ERROR on lookup failure or exception.
        /// </summary>
        public static cti.TermCode PlayNative(Int32 dev, string filename, string digmask, Int32 ClearDigitBuffer)
        {
            try
            {
                DevAssignment devAssignment = null;
                
                lock (IpMediaServer.s_DevAssignments)
                {
                    s_DevAssignments.TryGetValue(dev, out devAssignment);
                }
                
                if (devAssignment == null)
                {
                    cti.LogMessage("Device not currently assigned to a IP Media Server!");
                    return cti.TermCode.TM_ERROR;
                }

                devAssignment.SetTermDigits(digmask);
                if (ClearDigitBuffer != 0)
                {
                    devAssignment.ClearDigitBuffer();
                }
                devAssignment.SetMaxDigits(-1);
                devAssignment.TermCode = cti.TermCode.TM_ERROR;
                devAssignment.TerminationEvent.Reset();

                // A terminator already typed ends the play before it starts: with digmask "#" and
                // buffer "12#", TM_DIGIT returns and no StartPlay is sent. An empty mask matches
                // nothing.
                Int32 pos = devAssignment.DigitBuffer.IndexOfAny(devAssignment.TermDigits.ToCharArray());

                if (pos >= 0)
                {
                    cti.LogMessage("IndexOfAny");
                    devAssignment.TermCode = cti.TermCode.TM_DIGIT;
                    cti.LogMessage("PlayNative Returning: " + devAssignment.TermCode.ToString());
                    return devAssignment.TermCode;
                }

                string msg = String.Format("{0}~StartPlay~{1}", devAssignment.PortId, filename);
                devAssignment.IpMediaServer.m_IpMediaConnection.QueueMessage(msg);

                // Waits in one-second slices so Shutdown is noticed; there is no time limit, so
                // only a signal or Shutdown ends the play.
                while (!devAssignment.TerminationEvent.WaitOne(1000, false))
                {
                    if (Shutdown)
                    {
                        devAssignment.TermCode = cti.TermCode.TM_USRSTOP;
                        break;
                    }
                }

                // A digit termination sends StopChannel so the server halts the media still
                // playing on the port.
                if (devAssignment.TermCode == cti.TermCode.TM_DIGIT)
                {
                    msg = String.Format("{0}~StopChannel", devAssignment.PortId);
                    devAssignment.IpMediaServer.m_IpMediaConnection.QueueMessage(msg);
                }

                cti.LogMessage("PlayNative Returning: " + devAssignment.TermCode.ToString());
                return devAssignment.TermCode;
            }
            catch (Exception e)
            {
                cti.LogMessage("Exception in IpMediaServer::PlayNative(): " + e.Message);
                return cti.TermCode.TM_ERROR;
            }
        }

        /// <summary>
        /// Optionally plays beep.g729 first, then records to filename until the event is set,
        /// MaxTime seconds pass or Shutdown is set.
        /// </summary>
        public static cti.TermCode RecordNative(Int32 dev, string filename, Int32 MaxTime, string digmask, Int32 ClearDigitBuffer, Boolean playBeep)
        {
            if (playBeep)
            {
                cti.TermCode termCode = PlayNative(dev, "beep.g729", digmask, ClearDigitBuffer);
                // The beep's TM_EOD or TM_ERROR goes on to recording; any other code, such as a
                // terminator digit or TM_LCOFF, is returned without recording.
                switch (termCode)
                {
                    case cti.TermCode.TM_EOD:
                    case cti.TermCode.TM_ERROR:
                        break;
                    default:
                        return termCode;
                }
            }

            try
            {
                DevAssignment devAssignment = null;

                lock (IpMediaServer.s_DevAssignments)
                {
                    s_DevAssignments.TryGetValue(dev, out devAssignment);
                }

                if (devAssignment == null)
                {
                    cti.LogMessage("Device not currently assigned to a IP Media Server!");
                    return cti.TermCode.TM_ERROR;
                }

                devAssignment.SetTermDigits(digmask);
                if (ClearDigitBuffer != 0)
                {
                    devAssignment.ClearDigitBuffer();
                }
                devAssignment.SetMaxDigits(-1);
                devAssignment.TermCode = cti.TermCode.TM_ERROR;
                devAssignment.TerminationEvent.Reset();


                string msg = String.Format("{0}~StartRecord~{1}", devAssignment.PortId, filename);
                devAssignment.IpMediaServer.m_IpMediaConnection.QueueMessage(msg);

                // MaxTime 30 gives a deadline 30 seconds ahead; it is checked only after each
                // one-second wait times out, so TM_MAXTIME can come up to about a second late.
                DateTime maxTime = DateTime.Now + new TimeSpan(0, 0, MaxTime);

                while (true)
                {
                    // Shutdown is checked before each wait, so it wins over a signal already
                    // pending.
                    if (Shutdown)
                    {
                        devAssignment.TermCode = cti.TermCode.TM_USRSTOP;
                        break;
                    }

                    // A signalled event leaves the TermCode set by the signaller; only the timeout
                    // path writes TM_MAXTIME.
                    if (!devAssignment.TerminationEvent.WaitOne(1000, false))
                    {
                        if (DateTime.Now > maxTime)
                        {
                            devAssignment.TermCode = cti.TermCode.TM_MAXTIME;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    break;
                }


                if (devAssignment.TermCode == cti.TermCode.TM_DIGIT)
                {
                    msg = String.Format("{0}~StopChannel", devAssignment.PortId);
                    devAssignment.IpMediaServer.m_IpMediaConnection.QueueMessage(msg);
                }

                cti.LogMessage("RecordNative Returning: " + devAssignment.TermCode.ToString());
                return devAssignment.TermCode;
            }
            catch (Exception e)
            {
                cti.LogMessage("Exception in IpMediaServer::RecordNative(): " + e.Message);
                return cti.TermCode.TM_ERROR;
            }
        }

        /// <summary>
        /// Asks the server to stop the device's port and wakes any Play, Record or GetDigits call
        /// blocked on this device.
        /// </summary>
        public static void StopChannelNative(Int32 dev)
        {
            try
            {
                DevAssignment devAssignment = null;

                lock (IpMediaServer.s_DevAssignments)
                {
                    s_DevAssignments.TryGetValue(dev, out devAssignment);
                }

                if (devAssignment == null)
                {
                    cti.LogMessage("Device not currently assigned to a IP Media Server!");
                    return;
                }

                string msg = String.Format("{0}~StopChannel", devAssignment.PortId);
                devAssignment.IpMediaServer.m_IpMediaConnection.QueueMessage(msg);
                
                cti.LogMessage("StopChannel Sent for Port {0}", devAssignment.PortId);

                // TermCode is written before the event is set so the woken waiter reads
                // TM_USRSTOP.
                devAssignment.TermCode = cti.TermCode.TM_USRSTOP;
                devAssignment.TerminationEvent.Set();
            }
            catch (Exception e)
            {
                cti.LogMessage("Exception in IpMediaServer::StopChannelNative(): " + e.Message);
            }
        }

        /// <summary>
        /// Empties the device's buffered digits; an unmapped device is only logged.
        /// </summary>
        public static void ClearDigitBufferNative(Int32 dev)
        {
            cti.LogMessage("ClearDigitBufferNative Starting: {0}", dev);

            try
            {
                DevAssignment devAssignment = null;
                lock (IpMediaServer.s_DevAssignments)
                {
                    s_DevAssignments.TryGetValue(dev, out devAssignment);
                }

                if (devAssignment == null)
                {
                    cti.LogMessage("Device not currently assigned to a IP Media Server!");
                    return;
                }

                devAssignment.ClearDigitBuffer();
                
            }
            catch (Exception e)
            {
                cti.LogMessage("Exception in IpMediaServer::ClearDigitBufferNative(): " + e.Message);
            }
        }

        /// <summary>
        /// Collects DTMF digits for a device. Digits already buffered are served first without
        /// waiting. Otherwise it polls in 100 ms slices until another thread sets TermCode to
        /// TM_DIGIT, TM_MAXDTMF or TM_USRSTOP, MaxTime seconds pass (TM_MAXTIME), or IDDTimeout
        /// seconds pass with no new digit (TM_IDDTIME).
        /// </summary>
        public static cti.TermCode GetDigitsNative(Int32 dev, Int32 MaxDigits, Int32 MaxTime, Int32 IDDTimeout, string TermDigits, out string buffer, Int32 ClearDigitBuffer)
        {
            cti.LogMessage("GetDigitsNative Starting: {0}, {1}, {2}, {3}, {4}, {5}", dev, MaxDigits, MaxTime, IDDTimeout, TermDigits, ClearDigitBuffer);

            // Set first so every return, errors included, gives a non-null out value.
            buffer = "";

            try
            {
                DevAssignment devAssignment = null;

                lock (IpMediaServer.s_DevAssignments)
                {
                    s_DevAssignments.TryGetValue(dev, out devAssignment);
                }

                if (devAssignment == null)
                {
                    cti.LogMessage("Device not currently assigned to a IP Media Server!");
                    return cti.TermCode.TM_ERROR;
                }


                if (ClearDigitBuffer != 0)
                {
                    devAssignment.ClearDigitBuffer();
                }

                devAssignment.SetTermDigits(TermDigits);
                devAssignment.SetMaxDigits(MaxDigits);

                Boolean WaitForDigits = true;
                // A terminator is checked before the count: with TermDigits "#" and buffer
                // "12#45", pos is 2, "12#" is returned with TM_DIGIT and "45" stays buffered.
                Int32 pos = devAssignment.DigitBuffer.IndexOfAny(TermDigits.ToCharArray());

                if (pos >= 0)
                {
                    cti.LogMessage("IndexOfAny");
                    WaitForDigits = false;
                    buffer = devAssignment.DigitBuffer.Substring(0, pos + 1);
                    if (devAssignment.DigitBuffer.Length > pos + 1)
                    {
                        devAssignment.DigitBuffer = devAssignment.DigitBuffer.Substring(pos + 1);
                    }
                    else
                    {
                        devAssignment.DigitBuffer = "";
                    }
                    devAssignment.TermCode = cti.TermCode.TM_DIGIT;
                }
                else if (devAssignment.DigitBuffer.Length >= MaxDigits)
                {
                    // Reached when no terminator is buffered but the count is already met;
                    // MaxDigits 0 returns "" at once with TM_MAXDTMF.
                    cti.LogMessage("MaxDigits");
                    WaitForDigits = false;
                    buffer = devAssignment.DigitBuffer.Substring(0, MaxDigits);
                    // The digits after the first MaxDigits stay buffered. For example, with buffer
                    // "12345" and MaxDigits 3, the result is "123" and the buffer keeps "45".
                    if (devAssignment.DigitBuffer.Length > MaxDigits)
                    {
                        devAssignment.DigitBuffer = devAssignment.DigitBuffer.Substring(MaxDigits);
                    }
                    else
                    {
                        devAssignment.DigitBuffer = "";
                    }
                    devAssignment.TermCode = cti.TermCode.TM_MAXDTMF;
                }

                // Digits already buffered are returned with the code found for them.
                if (!WaitForDigits)
                {
                    cti.LogMessage("GetDigitsNative Returning: {0} - {1}", devAssignment.TermCode.ToString(), buffer);
                    return devAssignment.TermCode;
                }

                Boolean idd = true;
                // Both deadlines start now, so the inter-digit limit also bounds the wait for the
                // first digit: with IDDTimeout 5 and MaxTime 30, 5 seconds of silence gives
                // TM_IDDTIME, and steady input still stops at 30 seconds.
                DateTime dIDDTimeout = DateTime.Now + new TimeSpan(0, 0, IDDTimeout);
                DateTime dMaxTime = DateTime.Now + new TimeSpan(0, 0, MaxTime);

                // Preset and reset come after the buffered check, so from here only a new signal
                // or the timers end the wait.
                devAssignment.TermCode = cti.TermCode.TM_ERROR;
                devAssignment.TerminationEvent.Reset();

                cti.LogMessage("waitForDigits={0}", WaitForDigits);
                while (WaitForDigits)
                {
                    if (Shutdown)
                    {
                        devAssignment.TermCode = cti.TermCode.TM_USRSTOP;
                        break;
                    }

                    if (devAssignment.DigitBuffer.Length > 0 && !idd)
                    {
                        idd = true;
                        dIDDTimeout = DateTime.Now + new TimeSpan(0, 0, IDDTimeout);
                    }

                    Int32 before = 0;
                    Int32 after = 0;

                    // The length is read under the assignment's lock before and after each 100 ms
                    // wait; growth means a digit arrived and restarts the inter-digit deadline.
                    lock (devAssignment)
                    {
                        before = devAssignment.DigitBuffer.Length;
                    }
                    devAssignment.TerminationEvent.WaitOne(100, false);
                    lock (devAssignment)
                    {
                        after = devAssignment.DigitBuffer.Length;
                    }

                    if (after > before)
                    {
                        idd = true;
                        dIDDTimeout = DateTime.Now + new TimeSpan(0, 0, IDDTimeout);
                    }

                    // TermCode is re-read after every slice whether or not the event fired; these
                    // three codes come from other code acting on this assignment.
                    if (devAssignment.TermCode == cti.TermCode.TM_MAXDTMF || devAssignment.TermCode == cti.TermCode.TM_DIGIT || devAssignment.TermCode == cti.TermCode.TM_USRSTOP)
                    {
                        break;
                    }
                    if (DateTime.Now > dMaxTime)
                    {
                        devAssignment.TermCode = cti.TermCode.TM_MAXTIME;
                        break;
                    }
                    if (idd)
                    {
                        if (DateTime.Now > dIDDTimeout)
                        {
                            devAssignment.TermCode = cti.TermCode.TM_IDDTIME;
                            break;
                        }
                    }
                }

                // Other codes, such as the timeouts or user stop, return "" and leave any
                // collected digits buffered for the next call.
                switch (devAssignment.TermCode)
                {
                    case cti.TermCode.TM_MAXDTMF:
                        buffer = devAssignment.DigitBuffer;
                        devAssignment.DigitBuffer = "";
                        break;
                    case cti.TermCode.TM_DIGIT:
                        if (devAssignment.KeepTerminatingDigit)
                        {
                            buffer = devAssignment.DigitBuffer;
                            devAssignment.DigitBuffer = "";

                            if (buffer.Length == MaxDigits)
                            {
                                // TermCode is combined as flags, so the caller sees both TM_DIGIT
                                // and TM_MAXDTMF when the terminator also filled the count.
                                devAssignment.TermCode |= cti.TermCode.TM_MAXDTMF;
                            }
                        }
                        else
                        {
                            // The last character is taken to be the terminator and is cut off.
                            // A lone terminator gives "" and is taken out of the buffer too.
                            if (devAssignment.DigitBuffer.Length > 0)
                            {
                                buffer = devAssignment.DigitBuffer.Substring(0, devAssignment.DigitBuffer.Length - 1);
                                devAssignment.DigitBuffer = "";
                            }
                        }
                        break;
                    default:
                        break;
                }

                cti.LogMessage("GetDigitsNative Returning: {0} - {1}", devAssignment.TermCode.ToString(), buffer);
                return devAssignment.TermCode;
            }
            catch (Exception e)
            {
                cti.LogMessage("Exception in IpMediaServer::GetDigitsNative(): " + e.Message);
                return cti.TermCode.TM_ERROR;
            }
        }

        /// <summary>
        /// Points the device's port at another device's port, or with listenToDev -1 sends ListenTo
        /// -1 without looking up a target. The request goes to the listening device's server with
        /// the target's port id, and nothing is sent when either device is unmapped.
        /// </summary>
        public static void ListenNative(Int32 dev, Int32 listenToDev)
        {
            string msg = "";
            try
            {
                DevAssignment devAssignment = null;

                lock (IpMediaServer.s_DevAssignments)
                {
                    s_DevAssignments.TryGetValue(dev, out devAssignment);
                }

                if (devAssignment == null)
                {
                    cti.LogMessage("Device not currently assigned to a IP Media Server!");
                    return;
                }

                if (listenToDev == -1)
                {
                    msg = String.Format("{0}~ListenTo~{1}", devAssignment.PortId, -1);
                    devAssignment.IpMediaServer.m_IpMediaConnection.QueueMessage(msg);

                    cti.LogMessage("ListenTo Sent for Port {0} Target: {1}", devAssignment.PortId, -1);

                    return;
                }

                DevAssignment targetDevAssignment = null;

                lock (IpMediaServer.s_DevAssignments)
                {
                    s_DevAssignments.TryGetValue(listenToDev, out targetDevAssignment);
                }

                if (targetDevAssignment == null)
                {
                    cti.LogMessage("Target Device not currently assigned to a IP Media Server!");
                    return;
                }

                msg = String.Format("{0}~ListenTo~{1}", devAssignment.PortId, targetDevAssignment.PortId);
                devAssignment.IpMediaServer.m_IpMediaConnection.QueueMessage(msg);

                cti.LogMessage("ListenTo Sent for Port {0} Target: {1}", devAssignment.PortId, targetDevAssignment.PortId);
            }
            catch (Exception e)
            {
                cti.LogMessage("Exception in IpMediaServer::ListenNative(): " + e.Message);
            }
        }
    }
}
