// Plain stand-in call server, the SIP channels: offers, answers, hang-ups, outbound dials decided
// by the tester's answer modes, transfers and the call's headers and timers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CTI32NetLib;

namespace HmpElements.Interface
{
    internal partial class StandInServer
    {
        Message ChannelRequest(Channel c, Message m)
        {
            switch (m)
            {
                case MSipStatusInvoke _:
                    return new MSipStatusReply { Disconnected = c.Disconnected, HmpSipState = c.State };
                case MSipAnswerInvoke _:
                    if (!c.Disconnected)
                    {
                        c.State = HmpSipState.HmpSipConnected;
                        c.CallConnected = DateTime.Now;
                    }
                    return Ok();
                case MSipAcceptInvoke _:
                    if (!c.Disconnected)
                    {
                        c.State = HmpSipState.HmpSipRinging;
                    }
                    return Ok();
                case MSipDisconnectInvoke _:
                    if (c.Dialing)
                    {
                        DialEnds(c, "Cancelled", cti.DialResult.CR_STOPD, 487, "Request Terminated");
                    }
                    else if (!c.Disconnected)
                    {
                        CallGone(c);
                    }
                    CallEnds(c, HmpSipState.HmpSipDisconnected);
                    return Ok();
                case MSipDialInvoke d:
                    return Dial(c, d);
                case MSipStopDialInvoke _:
                    if (c.Dialing)
                    {
                        DialEnds(c, "Cancelled", cti.DialResult.CR_STOPD, 487, "Request Terminated");
                        CallEnds(c, HmpSipState.HmpSipCancelled);
                    }
                    return Ok();
                case MSipReferInvoke r:
                    // The far end is sent on to the new number and leaves this call.
                    if (c.Disconnected)
                    {
                        return new MOkReply { Ok = -1 };
                    }
                    c.Headers["Refer-To"] = "sip:" + r.PhoneNumber + "@" + r.Address;
                    Later(RingMs, () => RemoteHangup(c, 200, "Transferred"));
                    return Ok();
                case MSipReinviteInvoke _:
                    return new MOkReply { Ok = c.Disconnected ? -1 : 0 };
                case MSipChangeAudioInvoke _:
                    ClientConnection.Push(c.ClientHandle, new MSipEventInvoke
                    {
                        Handle = c.ClientHandle, Result = "Reinvite", DialResult = cti.DialResult.CR_SUCCESS,
                        CauseCode = c.Disconnected ? 481 : 200, CauseCodeText = c.Disconnected ? "Call Does Not Exist" : "OK"
                    });
                    return Ok();
                case MSipHeadersClearInvoke _:
                    c.Headers.Clear();
                    return Ok();
                case MSipHeadersAddInvoke h:
                    c.Headers[h.Header] = h.Content;
                    return Ok();
                case MSipGetHeaderInvoke h:
                    string value;
                    c.Headers.TryGetValue(h.Header ?? "", out value);
                    return new MSipGetHeaderReply { Header = value };
                case MSipGetDialogInvoke _:
                    return new MSipGetDialogReply { Dialog = c.CallId };
                case MSipGetStatsInvoke _:
                    return new MSipGetStatsReply { Codec = "PCMU", Address = "127.0.0.1", Port = 20000 + 2 * c.Handle, Sdp = Sdp(c) };
                case MSipGetCallTimersInvoke _:
                    return new MSipGetCallTimersReply { CallStart = c.CallStart, CallEnd = c.CallEnd, CallConnected = c.CallConnected };
            }
            throw new ApplicationException("The stand-in server does not take " + m.GetType().Name + " on a channel");
        }

        static string Sdp(Channel c)
        {
            // A fixed SDP body with one PCMU audio stream on loopback (static RTP payload type 0
            // at 8000 Hz) and the handle as the session id; it ignores anything the call
            // negotiated, unlike a real SIP session description.
            return string.Format("v=0\r\no=- {0} 0 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio {1} RTP/AVP 0\r\na=rtpmap:0 PCMU/8000\r\n", c.Handle, 20000 + 2 * c.Handle);
        }

        void CallStarts(Channel c, HmpSipState state, string local, string remote, string remoteName)
        {
            c.State = state;
            c.Disconnected = false;
            c.Gone = false;
            c.CallStart = DateTime.Now;
            c.CallConnected = c.CallEnd = DateTime.MinValue;
            c.LocalUser = local;
            c.RemoteUser = remote;
            c.RemoteName = remoteName;
            c.CallId = string.Format("standin-{0}@127.0.0.1", ++nextCall);
            c.Headers["Call-ID"] = c.CallId;
        }

        void CallEnds(Channel c, HmpSipState state)
        {
            if (!c.Disconnected)
            {
                c.CallEnd = DateTime.Now;
            }
            c.State = state;
            c.Disconnected = true;
        }

        /// <summary>The SIP channel last opened under a device name, or null.</summary>
        Channel ChannelNamed(string channelName)
        {
            return devices.Values.OfType<Channel>().LastOrDefault(d => d.Name == channelName);
        }

        /// <summary>A caller places a call on the channel: it is offered to the client.</summary>
        internal string Offer(string channelName, string ani, string dnis, string displayName)
        {
            Channel c = ChannelNamed(channelName);
            if (c == null)
            {
                return "ERROR no channel " + channelName;
            }
            if (!c.Disconnected || c.OutboundOnly)
            {
                return "ERROR channel " + channelName + (c.OutboundOnly ? " takes no calls" : " is busy");
            }
            CallStarts(c, HmpSipState.HmpSipIncoming, dnis, ani, displayName);
            c.Headers["From"] = string.Format("\"{0}\" <sip:{1}@127.0.0.1>", displayName, ani);
            c.Headers["To"] = string.Format("<sip:{0}@127.0.0.1>", dnis);
            ClientConnection.Push(c.ClientHandle, new MSipOfferInvoke
            {
                Handle = c.ClientHandle,
                DestinationUser = dnis, DestinationHost = "127.0.0.1", DestinationPort = 5060,
                SourceUser = ani, SourceHost = "127.0.0.1", SourcePort = 5060, SourceDisplayName = displayName,
                RemoteCallControlHost = "127.0.0.1", RemoteCallControlPort = 5060,
            });
            return "OK";
        }

        /// <summary>
        /// The far end of the channel's call hangs up: the operations on the devices routed to it
        /// end with a hang-up, and the client hears "Bye" (or "Cancelled" before an answer).
        /// </summary>
        void RemoteHangup(Channel c, int cause, string causeText)
        {
            if (c.Disconnected)
            {
                return;
            }
            if (c.Dialing)
            {
                DialEnds(c, "Cancelled", cti.DialResult.CR_FAIL, 487, "Request Terminated");
                CallEnds(c, HmpSipState.HmpSipCancelled);
                return;
            }
            bool answered = c.CallConnected != DateTime.MinValue;
            CallEnds(c, answered ? HmpSipState.HmpSipDisconnected : HmpSipState.HmpSipCancelled);
            CallGone(c);
            ClientConnection.Push(c.ClientHandle, new MSipEventInvoke
            {
                Handle = c.ClientHandle, Result = answered ? "Bye" : "Cancelled", DialResult = cti.DialResult.CR_STOPD,
                CauseCode = cause, CauseCodeText = causeText
            });
        }

        /// <summary>
        /// The channel's call has ended, from either end: the operations on the devices routed to
        /// it end with a hang-up, and so do the ones started before its next call.
        /// </summary>
        void CallGone(Channel c)
        {
            c.Gone = true;
            foreach (Voice v in Hearing(c).Where(v => v.Op != null))
            {
                End(v, v.Op, cti.TermCode.TM_LCOFF);
            }
            foreach (Fax f in devices.Values.OfType<Fax>().Where(f => f.Line == c).ToList())
            {
                FaxEnds(f, FaxEventType.FaxError, FaxErrorCode.FM_RxAbormal, 0, 0);
            }
        }

        /// <summary>
        /// Places an outbound call. The dialled number answers as the tester set it (answer by
        /// default) after it rings; with no answer the dial ends when its time runs out.
        /// </summary>
        Message Dial(Channel c, MSipDialInvoke d)
        {
            string user = d.DestinationUser ?? "";
            string mode;
            if (!answerModes.TryGetValue(user, out mode) && !answerModes.TryGetValue("*", out mode))
            {
                mode = "ANSWER";
            }
            CallStarts(c, HmpSipState.HmpSipRinging, d.SourceUser, user, "");
            c.Headers["To"] = string.Format("<sip:{0}@{1}:{2}>", user, d.DestinationHost, d.DestinationPort);
            c.Headers["From"] = string.Format("\"{0}\" <sip:{1}@{2}:{3}>", d.SourceDisplayName, d.SourceUser, d.SourceHost, d.SourcePort);
            c.Dialing = true;
            int after = mode == "NOANSWER" ? d.MaximumTimeMs : RingMs;
            if (after > 0)
            {
                c.DialTimer = new Timer(_ =>
                {
                    lock (sync)
                    {
                        if (!c.Dialing)
                        {
                            return;
                        }
                        switch (mode)
                        {
                            case "BUSY":
                                DialEnds(c, "Busy", cti.DialResult.CR_BUSY, 486, "Busy Here");
                                CallEnds(c, HmpSipState.HmpSipFailed);
                                break;
                            case "REJECT":
                                DialEnds(c, "Rejected", cti.DialResult.CR_FAIL, 603, "Decline");
                                CallEnds(c, HmpSipState.HmpSipFailed);
                                break;
                            case "NOANSWER":
                                DialEnds(c, "Time Limit", cti.DialResult.CR_NOANS, 408, "Request Timeout");
                                CallEnds(c, HmpSipState.HmpSipCancelled);
                                break;
                            default:
                                DialEnds(c, "Connected", cti.DialResult.CR_CNCT, 200, "OK");
                                c.State = HmpSipState.HmpSipConnected;
                                c.CallConnected = DateTime.Now;
                                break;
                        }
                    }
                }, null, after, System.Threading.Timeout.Infinite);
            }
            return new MSipDialReply();
        }

        void DialEnds(Channel c, string result, cti.DialResult dialResult, int cause, string causeText)
        {
            c.Dialing = false;
            c.DialTimer?.Dispose();
            ClientConnection.Push(c.ClientHandle, new MSipEventInvoke
            {
                Handle = c.ClientHandle, Result = result, DialResult = dialResult, CauseCode = cause, CauseCodeText = causeText
            });
        }

        /// <summary>Sets how a dialled number answers: ANSWER, BUSY, NOANSWER or REJECT ("*" for every number).</summary>
        internal string SetAnswerMode(string number, string mode)
        {
            mode = mode.ToUpper();
            if (!new[] { "ANSWER", "BUSY", "NOANSWER", "REJECT" }.Contains(mode))
            {
                return "ERROR unknown answer mode " + mode;
            }
            answerModes[number] = mode;
            return "OK";
        }

        internal string Press(string channelName, string digits)
        {
            Channel c = ChannelNamed(channelName);
            if (c == null || c.Disconnected)
            {
                return "ERROR no call on " + channelName;
            }
            PressDigits(c, digits);
            return "OK";
        }

        internal string Hangup(string channelName)
        {
            Channel c = ChannelNamed(channelName);
            if (c == null || c.Disconnected)
            {
                return "ERROR no call on " + channelName;
            }
            RemoteHangup(c, 16, "Normal Clearing");
            return "OK";
        }
    }
}
