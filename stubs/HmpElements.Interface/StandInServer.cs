// Plain stand-in for the HmpElements call and media server, run in-process behind
// ClientConnection. It keeps the devices, calls, digit buffers, conferences and fax ports the
// client opens, reads and writes the media files the requests name, and pushes the events the
// client waits for. There is no network or audio: the far end of every call is played by a tester
// through the loopback control port (ControlPort.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CTI32NetLib;

namespace HmpElements.Interface
{
    internal partial class StandInServer
    {
        /// <summary>Ports the stand-in reports: SIP/voice ("basic"), conference and fax.</summary>
        internal const int BasicPorts = 32, ConferencePorts = 8, FaxPorts = 2;

        /// <summary>How long a dialled number rings before it answers, is busy or rejects.</summary>
        internal const int RingMs = 300;

        abstract class Dev
        {
            internal int Handle, ClientHandle;
            internal string Name;
            /// <summary>The devices joined to this one by full routes.</summary>
            internal HashSet<Dev> Links = new HashSet<Dev>();
            /// <summary>The device this one listens to through a half route.</summary>
            internal Dev Listening;
        }

        class Voice : Dev
        {
            internal StringBuilder Digits = new StringBuilder();
            internal bool DigitEvents;
            internal Op Op;
        }

        class Channel : Dev
        {
            internal HmpSipState State = HmpSipState.HmpSipNull;
            internal bool Disconnected = true, Gone, OutboundOnly, Dialing;
            internal DateTime CallStart, CallEnd, CallConnected;
            internal string LocalUser = "", RemoteUser = "", RemoteName = "", CallId = "";
            internal Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            internal Timer DialTimer;
        }

        class Fax : Dev
        {
            internal bool Allocated;
            internal Timer Timer;
            internal Channel Line;
        }

        /// <summary>A running media operation on a voice device: it ends exactly once.</summary>
        class Op
        {
            internal string Kind, TermDigits;
            internal Timer Timer, InterDigitTimer;
            internal StringBuilder Collected;
            internal int MaxDigits, InterDigitMs;
            internal Action<cti.TermCode> OnEnd;
        }

        readonly object sync = new object();
        readonly Dictionary<int, Dev> devices = new Dictionary<int, Dev>();
        readonly Dictionary<int, HashSet<Dev>> conferences = new Dictionary<int, HashSet<Dev>>();
        readonly Dictionary<Dev, cti.ConfChanAttr> confAttributes = new Dictionary<Dev, cti.ConfChanAttr>();
        readonly Dictionary<string, string> answerModes = new Dictionary<string, string>();
        int nextHandle, nextConference, nextCall;

        internal StandInServer(WaitHandle shutdown)
        {
            StartControlPort(shutdown);
        }

        internal Message Handle(Message m)
        {
            lock (sync)
            {
                switch (m)
                {
                    case MSipOpenInvoke o: return new MSipOpenReply { HmpElementsHandle = Add(new Channel(), o.ClientDeviceName, o.ClientHandle) };
                    case MDspOpenInvoke o: return new MDspOpenReply { HmpElementsHandle = Add(new Voice(), o.ClientDeviceName, o.ClientHandle) };
                    case MRouteInvoke r: Route(r); return Ok();
                    case MUnrouteInvoke u: Unroute(u.Handles); return Ok();
                    case MGetPortCount p: return new MPortCount { PortCount = p.PortType == "Conference" ? ConferencePorts : BasicPorts };
                    case MSetOption o: return SetOption(o);
                    case MConferenceAction c: return Conference(c);
                    case MFaxAction f: return FaxAction(f);
                    case MTransactionalOptionsInvoke t:
                        ClientConnection.Push(int.MinValue + t.TransactionalHandle, new MTransactionalOptionsReply
                        {
                            TransactionalHandle = t.TransactionalHandle,
                            SipStatusCode = 200,
                            ResponseHeaders = new[] { "Allow: INVITE, ACK, CANCEL, BYE, OPTIONS, REFER", "Accept: " + t.AcceptHeaderValue },
                            ResponseSdp = new string[0]
                        });
                        return Ok();
                }
                Dev dev;
                if (!devices.TryGetValue(((MHandleMessage)m).Handle, out dev))
                {
                    throw new ApplicationException("Unknown HmpElements handle " + ((MHandleMessage)m).Handle);
                }
                Voice voice = dev as Voice;
                return voice != null ? VoiceRequest(voice, m) : ChannelRequest((Channel)dev, m);
            }
        }

        readonly HashSet<Timer> pending = new HashSet<Timer>();

        /// <summary>Runs action under the server's lock after ms.</summary>
        void Later(int ms, Action action)
        {
            Timer timer = null;
            timer = new Timer(_ => { lock (sync) { pending.Remove(timer); action(); } }, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            pending.Add(timer);
            timer.Change(ms, System.Threading.Timeout.Infinite);
        }

        static MOkReply Ok()
        {
            return new MOkReply { Ok = 0 };
        }

        int Add(Dev dev, string name, int clientHandle)
        {
            dev.Handle = ++nextHandle;
            dev.Name = name;
            dev.ClientHandle = clientHandle;
            devices.Add(dev.Handle, dev);
            return dev.Handle;
        }

        Dev Find(int handle)
        {
            Dev dev;
            devices.TryGetValue(handle, out dev);
            return dev;
        }

        void Route(MRouteInvoke r)
        {
            Dev a = Find(r.Handle1), b = Find(r.Handle2);
            if (a != null && b != null && r.RouteFull)
            {
                a.Links.Add(b);
                b.Links.Add(a);
            }
            else if (a != null && b != null)
            {
                a.Listening = b;
            }
        }

        /// <summary>One handle ends that device's half route; two end the routes between them.</summary>
        void Unroute(int[] handles)
        {
            Dev[] devs = handles.Select(Find).Where(d => d != null).ToArray();
            foreach (Dev d in devs)
            {
                if (devs.Length == 1 || devs.Contains(d.Listening))
                {
                    d.Listening = null;
                }
                foreach (Dev other in devs.Where(o => o != d))
                {
                    d.Links.Remove(other);
                }
            }
        }

        /// <summary>The voice devices that hear a channel's call: joined to it, or listening to it.</summary>
        IEnumerable<Voice> Hearing(Channel c)
        {
            return devices.Values.OfType<Voice>().Where(v => v.Links.Contains(c) || v.Listening == c).ToList();
        }

        Message SetOption(MSetOption o)
        {
            Channel channel = Find(o.Handle) as Channel;
            if (o.Option.ToLower() == "outbound_only" && channel != null)
            {
                channel.OutboundOnly = o.IntValue != 0;
                return Ok();
            }
            return new MOkReply { Ok = o.Handle == -1 && o.Option == "SetSipOptionsRequestResponse" ? 0 : -1 };
        }

        Message Conference(MConferenceAction c)
        {
            HashSet<Dev> members;
            conferences.TryGetValue(c.ConferenceId, out members);
            Dev dev = Find(c.Handle);
            int result = -1;
            int[] devs = null;
            switch (c.Action)
            {
                case "EstConf":
                    if (dev != null)
                    {
                        result = ++nextConference;
                        conferences[result] = new HashSet<Dev> { dev };
                    }
                    break;
                case "DelConf":
                    result = conferences.Remove(c.ConferenceId) ? 0 : -1;
                    break;
                case "AddToConf":
                    result = members != null && dev != null && members.Add(dev) ? 0 : -1;
                    break;
                case "RemFromConf":
                    result = members != null && dev != null && members.Remove(dev) ? 0 : -1;
                    break;
                case "MonitorConf":
                case "UnmonitorConf":
                    result = members != null ? 0 : -1;
                    break;
                case "ConfGetTalkers":
                    // Every member talks unless it was set to receive only.
                    if (members != null)
                    {
                        devs = members.Where(d => !confAttributes.TryGetValue(d, out cti.ConfChanAttr a) || (a & cti.ConfChanAttr.MSPA_RO) == 0)
                            .Select(d => d.ClientHandle).ToArray();
                        result = 0;
                    }
                    break;
                case "SetConfAttributes":
                    if (dev != null)
                    {
                        confAttributes[dev] = c.ConfChanAttributes;
                        result = 0;
                    }
                    break;
            }
            return new MConferenceReply { Result = result, Devs = devs };
        }
    }
}
