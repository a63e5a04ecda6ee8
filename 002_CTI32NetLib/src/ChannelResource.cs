/*
 * Drives one SIP call channel by sending request messages through
 * HmpElements.Interface.ClientConnection and reacting to the events passed back into PostEvent and
 * Offer. The constructor opens the channel and stores the HmpElementsHandle that every later
 * message carries. Dial builds an MSipDialInvoke from the dial string, the originating number and
 * the settings, applies destination host overrides parsed once by the static constructor, sends
 * it, and (except for a blind dial) blocks until PostEvent signals m_SipEvent or
 * HmpInterface.Shutdown fires. Dial, the answering branch of SetHook and SipChangeAudio share the
 * m_Busy flag so only one of them owns the channel at a time; a blind dial leaves it held until
 * PostEvent delivers the outcome. The cause code, dial result and call timer are shared state
 * written by the event handlers and read by the query methods.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CTI32NetLib
{
    class ChannelResource : Device
    {
        /// <summary>
        /// Plain-mode map from an exact destination user to "host" or "host:port". Dial looks the
        /// user up here after parsing the dial string and, on a hit, replaces the parsed host and
        /// port.
        /// </summary>
        private static Dictionary<string, string> HmpDestinationHostOverrides = new Dictionary<string, string>();
        /// <summary>
        /// Set only when the setting starts with "regex:" (any letter case) and has text after the
        /// prefix. It then selects the regex map in Dial.
        /// </summary>
        private static bool HmpDestinationHostOverridesAreRegex = false;
        /// <summary>
        /// Regex-mode map from pattern to "host" or "host:port". Regex does not override equality,
        /// so two identical patterns become two separate keys and Add does not throw for them.
        /// </summary>
        private static Dictionary<Regex, string> HmpDestinationHostOverridesRegex = new Dictionary<Regex, string>();

        /// <summary>
        /// Parses HmpDestinationHostOverrides once per process. Plain format is
        /// "user|target~user|target"; regex format is "regex:pattern#target~pattern#target", where
        /// target is "host" or "host:port". For example, "1000|gw1:5070~2000|gw2" gives 1000 -&gt;
        /// gw1:5070 and 2000 -&gt; gw2. Malformed elements are logged and skipped. An exception
        /// ends parsing but keeps the entries added so far.
        /// </summary>
        static ChannelResource()
        {
            try
            {
                string hmpDestinationHostOverrides = CTI32NetLib.Properties.Settings.Default.HmpDestinationHostOverrides;
                Log("ChannelResource::ChannelResource - Configuring HmpDestinationHostOverrides: {0}", hmpDestinationHostOverrides);

                // An empty or null setting leaves both maps empty, so Dial changes no
                // destinations.
                if ((hmpDestinationHostOverrides == null) ||
                    (hmpDestinationHostOverrides.Length == 0)) {
                    return;
                }

                if (hmpDestinationHostOverrides.ToLower().StartsWith("regex:")) {
                    // The setting is exactly "regex:" with nothing after it, so regex mode stays
                    // off and plain lookups run against an empty map.
                    if (hmpDestinationHostOverrides.Length == 6) {
                        return;
                    }
                    HmpDestinationHostOverridesAreRegex = true;
                    Log("ChannelResource::ChannelResource - Configuring HmpDestinationHostOverrides - Regex Mode.");
                    // Drops the six-character "regex:" prefix, whatever its letter case.
                    hmpDestinationHostOverrides = hmpDestinationHostOverrides.Substring(6);
                    // RemoveEmptyEntries means doubled or trailing '~' separators produce no
                    // elements.
                    string[] elements = hmpDestinationHostOverrides.Split(new string[] { "~" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string element in elements) {
                        // An element with no '#', an empty side, or more than one '#' does not
                        // give exactly two parts and is skipped. A pattern therefore cannot itself
                        // contain '#'.
                        string[] elementParts = element.Split(new string[] { "#" }, StringSplitOptions.RemoveEmptyEntries);
                        if (elementParts.Length != 2) {
                            Log("ChannelResource::ChannelResource - Element Error {0}", element);
                            continue;
                        }
                        // An invalid pattern throws ArgumentException here. The catch below logs
                        // it, and any later elements are not parsed.
                        Regex r = new Regex(elementParts[0]);
                        HmpDestinationHostOverridesRegex.Add(r, elementParts[1]);
                    }
                } else {
                    string[] elements = hmpDestinationHostOverrides.Split(new string[] { "~" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string element in elements)
                    {
                        // An element needs exactly one '|' with text on both sides. For example,
                        // "1000|" or "1000|a|b" is logged and skipped.
                        string[] elementParts = element.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                        if (elementParts.Length != 2)
                        {
                            Log("ChannelResource::ChannelResource - Element Error {0}", element);
                            continue;
                        }
                        // Dictionary.Add throws on a repeated user name, which ends parsing at
                        // that element through the catch below.
                        HmpDestinationHostOverrides.Add(elementParts[0], elementParts[1]);
                    }
                }

            }
            catch (Exception ex)
            {
                // Catches settings access errors, bad patterns and duplicate users, so type
                // initialization does not fail; whatever was added before the error stays in
                // effect.
                Log("ChannelResource::ChannelResource - {0}", ex);
            }
        }


        #region Public Properties
        /// <summary>
        /// Invoked by Offer with no arguments, after the incoming call's DNIS, ANI and caller name
        /// fields are stored.
        /// </summary>
        public CallBack CallBack
        {
            set
            {
                this.m_CallBack = value;
            }
            get
            {
                return this.m_CallBack;
            }
        }

        /// <summary>
        /// Invoked by PostEvent when a "Bye" or "Cancelled" event arrives while m_Busy is 0,
        /// meaning no dial, answer or audio change owns the channel.
        /// </summary>
        public HangUp Hangup
        {
            set
            {
                this.m_Hangup = value;
            }
            get
            {
                return this.m_Hangup;
            }
        }

        /// <summary>
        /// Invoked at the start of Dial with the raw arguments and maxtime truncated to int, before
        /// any parsing. It therefore also fires for dial strings that later throw.
        /// </summary>
        public OnDial OnDial
        {
            set
            {
                this.m_OnDial = value;
            }
            get
            {
                return this.m_OnDial;
            }
        }

        /// <summary>
        /// Receives the final result when a waited dial completes, when the send fails, on
        /// shutdown, and for a blind dial's outcome in PostEvent. It is not called when Dial
        /// returns CR_ERROR for a busy channel or throws while parsing.
        /// </summary>
        public OnDialComplete OnDialComplete
        {
            set
            {
                this.m_OnDialComplete = value;
            }
            get
            {
                return this.m_OnDialComplete;
            }
        }

        /// <summary>
        /// Invoked first in SetHook, before the busy check, so it also fires when SetHook returns
        /// -1.
        /// </summary>
        public OnSetHook OnSetHook
        {
            set
            {
                this.m_OnSetHook = value;
            }
            get
            {
                return this.m_OnSetHook;
            }
        }
        #endregion

        /// <summary>
        /// The "as" cast yields null when the handle maps to a device that is not a
        /// ChannelResource.
        /// </summary>
        public static ChannelResource FromHandle(int handle)
        {
            return Device.FromHandle(handle) as ChannelResource;
        }

        #region Private Fields

        private CallBack m_CallBack;
        private HangUp m_Hangup;
        private OnDial m_OnDial;
        private OnDialComplete m_OnDialComplete;
        private OnSetHook m_OnSetHook;

        /// <summary>
        /// True from just before a CT_CPNONE dial is sent until PostEvent handles its outcome.
        /// While it is true, Dial's finally block leaves m_Busy at 1.
        /// </summary>
        private bool m_BlindDialInProgress = false;


        #endregion

        #region Public Fields
        /// <summary>
        /// Filled by Offer for an incoming call. Depending on settings, it holds the user or
        /// "user@host[:port]".
        /// </summary>
        public string m_Dnis;
        /// <summary>
        /// Filled by Offer from the caller's user, with host and non-5060 port appended when
        /// IncludeIpInAniOnOfferedCall is set.
        /// </summary>
        public string m_Ani;
        /// <summary>
        /// The incoming caller's display name, an empty string when the offer carried none.
        /// </summary>
        public string m_CallerIdName;
        #endregion

        #region Private Fields
        /// <summary>
        /// Auto-reset signal that PostEvent sets for a waiting non-blind Dial or SipChangeAudio.
        /// Each of those resets it before sending, so a stale signal from an earlier event does not
        /// end the new wait.
        /// </summary>
        private System.Threading.AutoResetEvent m_SipEvent = new AutoResetEvent(false);
        /// <summary>
        /// 0 means idle and 1 means owned by Dial, the answering SetHook, or SipChangeAudio. It is
        /// changed only through Interlocked so the claim and release are atomic.
        /// </summary>
        private int m_Busy = 0;
        /// <summary>
        /// Holds the DialResult of the most recent event that reached PostEvent's second block.
        /// Dial returns it after the wait.
        /// </summary>
        private cti.DialResult m_DialResult = cti.DialResult.CR_ERROR;
        /// <summary>
        /// DateTime.MinValue means no call is being timed. It is set to the current time by
        /// connect-type dial results or by answering, and CallTime measures from it.
        /// </summary>
        private DateTime m_CallTimer = DateTime.MinValue;
        /// <summary>
        /// Written by PostEvent and by SetHook(ONHOOK) with a nonzero cause code, and read under
        /// lock through LastCauseCode. Dial and Offer reset it to 0.
        /// </summary>
        private int m_LastCauseCode = 0;
        private string m_LastCauseCodeText = "";
        /// <summary>
        /// "host:port" of the remote call control from the last Offer. It is cleared by
        /// SetHook(ONHOOK).
        /// </summary>
        private string m_RemoteCallControlAddress;
        /// <summary>
        /// Display name used by Dial instead of the default or the originating number. It persists
        /// across dials until SetHook(ONHOOK) clears it.
        /// </summary>
        private string m_OriginatingCallerIdName;
        #endregion

        
        /// <summary>
        /// Opens the channel on the HmpElements side by sending the device name and the local
        /// Handle.
        /// </summary>
        public ChannelResource(string deviceName) :
            base(deviceName)
        {
            // Create Global Handle
            HmpElements.Interface.MSipOpenInvoke sipOpen = new HmpElements.Interface.MSipOpenInvoke();
            sipOpen.ClientDeviceName = this.DeviceName;
            sipOpen.ClientHandle = this.Handle;

            HmpElements.Interface.MSipOpenReply sipOpenReply = (HmpElements.Interface.MSipOpenReply)HmpElements.Interface.ClientConnection.SendMessageAsync(sipOpen);
            // Every later message addresses this channel with this handle, so it must be stored
            // before any other method runs.
            this.HmpElementsHandle = sipOpenReply.HmpElementsHandle;

            Log("ChannelResource::ChannelResource - {0} Opened.  Our Handle: {1}  HmpElements Handle {2}", deviceName, this.Handle, this.HmpElementsHandle);
        }

        /// <summary>
        /// Asks HmpElements for the channel status and maps Disconnected to 1 and anything else to
        /// 0.
        /// </summary>
        public int IsHangUp()
        {
            HmpElements.Interface.MSipStatusInvoke sipStatusInvoke = new HmpElements.Interface.MSipStatusInvoke();
            sipStatusInvoke.Handle = this.HmpElementsHandle;
            HmpElements.Interface.MSipStatusReply sipStatusReply = (HmpElements.Interface.MSipStatusReply)HmpElements.Interface.ClientConnection.SendMessageAsync(sipStatusInvoke);

            if (sipStatusReply.Disconnected)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Splits "host[:port]" into the dial message's destination fields. For example, "gw" gives
        /// gw:5060, "gw:5070" gives gw:5070, and "a:b:c" (an IPv6 literal, for instance) throws. A
        /// non-numeric port throws FormatException from Convert.ToInt32, and an empty input sets an
        /// empty host with port 5060.
        /// </summary>
        public static void ExtractDestinationHostAndPort(string input, HmpElements.Interface.MSipDialInvoke msdi) {
            string[] parts;

            parts = input.Split(new string[] { ":" }, StringSplitOptions.None);
            switch (parts.Length) {
                case 1:
                    msdi.DestinationHost = parts[0];
                    msdi.DestinationPort = 5060;
                    break;
                case 2:
                    msdi.DestinationHost = parts[0];
                    msdi.DestinationPort = System.Convert.ToInt32(parts[1]);
                    break;
                default:
                    throw new System.ApplicationException(String.Format("ChannelResource::ExtractDestinationHostAndPort() - Unable to parse {0}", input));
            }
        }

        /// <summary>
        /// Same parsing as ExtractDestinationHostAndPort, applied to the source host and port. For
        /// example, "src" gives src:5060 and "src:5062" gives src:5062.
        /// </summary>
        public static void ExtractSourceHostAndPort(string input, HmpElements.Interface.MSipDialInvoke msdi)
        {
            string[] parts;

            parts = input.Split(new string[] { ":" }, StringSplitOptions.None);
            switch (parts.Length)
            {
                case 1:
                    msdi.SourceHost = parts[0];
                    msdi.SourcePort = 5060;
                    break;
                case 2:
                    msdi.SourceHost = parts[0];
                    msdi.SourcePort = System.Convert.ToInt32(parts[1]);
                    break;
                default:
                    throw new System.ApplicationException(String.Format("ChannelResource::ExtractSourceHostAndPort() - Unable to parse {0}", input));
            }
        }

        /// <summary>
        /// Places an outgoing call and returns its DialResult. It returns CR_ERROR at once when the
        /// channel is busy. Malformed dial strings, originating numbers or call progress values
        /// throw ApplicationException before anything is sent, and the finally block then releases
        /// m_Busy. maxtime is in seconds.
        /// </summary>
        public cti.DialResult Dial(string dialstr, int call_progress, decimal maxtime, string originating_phone_number)
        {
            // Atomically claims the channel. A second Dial, an answer or SipChangeAudio that
            // arrives meanwhile sees 1 and backs off.
            if (Interlocked.CompareExchange(ref m_Busy, 1, 0) != 0) {
                LogWithId(this.DeviceName, "ChannelResource::Dial - Device Is Currently Busy...");
                return cti.DialResult.CR_ERROR;
            }

            try {
                LogWithId(this.DeviceName, "ChannelResource::Dial - Dialing...");
                // Fires before parsing, so observers see every dial attempt that got past the busy
                // check.
                if (m_OnDial != null) {
                    m_OnDial( this.Handle, dialstr, call_progress, (int)maxtime, originating_phone_number );
                }

                // Clears the previous call's timer and cause so CallTime and LastCauseCode reflect
                // only this call.
                m_CallTimer = DateTime.MinValue;
                m_LastCauseCode = 0;
                m_LastCauseCodeText = "";

                // Extract User, Host, Port
                HmpElements.Interface.MSipDialInvoke msdi = new HmpElements.Interface.MSipDialInvoke();
                msdi.Handle = this.HmpElementsHandle;
                // "url:" strings are taken as [user@]host[:port]. For example, "url:gw:5070" gives
                // no user and gw:5070, while "url:1000@gw" gives user 1000 and gw:5060. Exactly
                // "url:" throws, as does more than one '@'.
                if (dialstr.ToLower().StartsWith("url:")) {
                    // No parsing, just direct dial....
                    if (dialstr.Length <= 4) {
                        throw new System.ApplicationException(String.Format("ChannelResource::Dial() - Unable to parse {0}", dialstr));
                    }
                    string input = dialstr.Substring(4);
                    string[] parts = input.Split(new string[] { "@" }, StringSplitOptions.None);
                    switch (parts.Length) {
                        case 1: // No User
                            msdi.DestinationUser = null;
                            ExtractDestinationHostAndPort(parts[0], msdi);
                            break;
                        case 2: // User
                            msdi.DestinationUser = parts[0];
                            ExtractDestinationHostAndPort(parts[1], msdi);
                            break;
                        default:
                            throw new System.ApplicationException(String.Format("ChannelResource::Dial() - Unable to parse {0}", input));
                    }
                } else {
                    // Plain strings are user[@host[:port]]. For example, "1000" uses
                    // HmpDefaultDestinationHost/Port from settings, and "1000@gw:5070" uses
                    // gw:5070. More than one '@' throws.
                    string[] parts = dialstr.Split(new string[] { "@" }, StringSplitOptions.None);
                    switch (parts.Length) {
                        case 1: // No Host or Port on the "User"
                            msdi.DestinationUser = parts[0];
                            msdi.DestinationHost = Properties.Settings.Default.HmpDefaultDestinationHost;
                            msdi.DestinationPort = Properties.Settings.Default.HmpDefaultDestinationPort;
                            break;
                        case 2: // Host or Host and Port on the "User"
                            msdi.DestinationUser = parts[0];
                            ExtractDestinationHostAndPort(parts[1], msdi);
                            break;
                        default:
                            throw new System.ApplicationException(String.Format("ChannelResource::Dial() - Unable to parse {0}", dialstr));
                    }
                }

                // Overrides apply only when a user exists, so a "url:" dial with no user keeps its
                // parsed host. A matching override replaces both host and port, even ones given in
                // the dial string.
                if (msdi.DestinationUser != null)
                {
                    if (HmpDestinationHostOverridesAreRegex)
                    {
                        // Stops at the first pattern that matches anywhere in the user, in the
                        // dictionary's enumeration order. Its target is parsed with the same
                        // "host[:port]" rules.
                        foreach (KeyValuePair<Regex, string> kvp in HmpDestinationHostOverridesRegex)
                        {
                            if (kvp.Key.IsMatch(msdi.DestinationUser))
                            {
                                ExtractDestinationHostAndPort(kvp.Value, msdi);
                                break;
                            }
                        }
                        string s = null;
                        if (HmpDestinationHostOverrides.TryGetValue(msdi.DestinationUser, out s))
                        {
                            ExtractDestinationHostAndPort(s, msdi);
                        }
                    }
                    else
                    {
                        // Exact lookup with the dictionary's default ordinal comparer, so "1000"
                        // matches only "1000" and letter case must agree.
                        string s = null;
                        if (HmpDestinationHostOverrides.TryGetValue(msdi.DestinationUser, out s))
                        {
                            ExtractDestinationHostAndPort(s, msdi);
                        }
                    }
                }
                
                Device.LogWithId(this.DeviceName, "msdi.DestinationUser: {0}", msdi.DestinationUser);
                Device.LogWithId(this.DeviceName, "msdi.DestinationHost: {0}", msdi.DestinationHost);
                Device.LogWithId(this.DeviceName, "msdi.DestinationPort: {0}", msdi.DestinationPort);

                // No originating number: the source user, host and port come from settings. The
                // display name is m_OriginatingCallerIdName when set, otherwise
                // HmpDefaultSourceDisplayName.
                if ((originating_phone_number == null) || (originating_phone_number.Length == 0)) {
                    if ((m_OriginatingCallerIdName == null) || (m_OriginatingCallerIdName.Length == 0))
                    {
                        msdi.SourceDisplayName = Properties.Settings.Default.HmpDefaultSourceDisplayName;
                    }
                    else
                    {
                        msdi.SourceDisplayName = m_OriginatingCallerIdName;
                    }
                    msdi.SourceUser = Properties.Settings.Default.HmpDefaultSourceUser;
                    msdi.SourcePassword = null;
                    msdi.SourceHost = Properties.Settings.Default.HmpDefaultSourceHost;
                    msdi.SourcePort = Properties.Settings.Default.HmpDefaultSourcePort;
                } else {
                    // The originating number is user[@host[:port]]. For example, "2000" gives user
                    // 2000 on the default source host, and "2000@src:5062" gives src:5062. The
                    // display name is the user unless m_OriginatingCallerIdName is set.
                    string[] parts = originating_phone_number.Split(new string[] { "@" }, StringSplitOptions.None);
                    switch (parts.Length) {
                        case 1: // Just User
                            if ((m_OriginatingCallerIdName == null) || (m_OriginatingCallerIdName.Length == 0))
                            {
                                msdi.SourceDisplayName = parts[0];
                            }
                            else
                            {
                                msdi.SourceDisplayName = m_OriginatingCallerIdName;
                            }
                            msdi.SourceUser = parts[0];
                            msdi.SourceHost = Properties.Settings.Default.HmpDefaultSourceHost;
                            msdi.SourcePort = Properties.Settings.Default.HmpDefaultSourcePort;
                            break;
                        case 2: // User and Host or Port on the Identity
                            if ((m_OriginatingCallerIdName == null) || (m_OriginatingCallerIdName.Length == 0))
                            {
                                msdi.SourceDisplayName = parts[0];
                            }
                            else
                            {
                                msdi.SourceDisplayName = m_OriginatingCallerIdName;
                            }
                            msdi.SourceUser = parts[0];
                            ExtractSourceHostAndPort(parts[1], msdi);
                            break;
                        default:
                            throw new System.ApplicationException(String.Format("ChannelResource::Dial() - Unable to parse {0}", originating_phone_number));
                    }
                    msdi.SourcePassword = null;
                }

                // Only the three call-progress modes are mapped. Any other value throws before the
                // message is sent, and m_Busy is then released by the finally block.
                switch (call_progress)
                {
                    case cti.CT_CPNONE:
                        msdi.CallProgress = HmpElements.Interface.CallProgress.CT_CPNONE;
                        break;
                    case cti.CT_CPDIAL:
                        msdi.CallProgress = HmpElements.Interface.CallProgress.CT_CPDIAL;
                        break;
                    case cti.CT_CPRXR:
                        msdi.CallProgress = HmpElements.Interface.CallProgress.CT_CPRXR;
                        break;
                    default:
                        throw new System.ApplicationException("Invalid Call Progress Value");
                }
                // Seconds to milliseconds. For example, 30 gives 30000 and 2.5 gives 2500.
                msdi.MaximumTimeMs = Convert.ToInt32( maxtime * 1000 );
                // Set "SIP Event" - Connected, Cancelled, Bye, Busy, Time Limit, etc.

                m_SipEvent.Reset();
                // A blind dial is marked before the send, so an outcome that arrives at once is
                // already handled as the blind dial's.
                if (call_progress == cti.CT_CPNONE)
                {
                    m_BlindDialInProgress = true;
                }
                try
                {
                    // The reply is not read. Only a thrown exception is treated as a failed send.
                    HmpElements.Interface.ClientConnection.SendMessageAsync(msdi);
                }
                catch (Exception e)
                {
                    // Clears the blind flag so the finally block releases m_Busy on this failure
                    // path.
                    m_BlindDialInProgress = false;
                    Device.LogWithId(this.DeviceName, "Dial Failed. Returning CR_FAIL: " + e.Message + "\r\n" + e.StackTrace);
                    if (OnDialComplete != null)
                        OnDialComplete.Invoke(Handle, cti.DialResult.CR_FAIL);
                    return cti.DialResult.CR_FAIL;
                }

                // Blind dial: it returns at once with m_Busy still 1. The outcome arrives through
                // PostEvent, which fires OnDialComplete and frees the channel.
                if (call_progress == cti.CT_CPNONE)
                {
                    // This is a call placed with "GO"
                    // The caller has to wait until the call completes EXTERNALLY.
                    return cti.DialResult.CR_SUCCESS;
                }

                // Waits with no timeout for either shutdown or PostEvent's signal. If both are
                // set, WaitAny reports the lower index, so shutdown wins.
                WaitHandle[] handles = new WaitHandle[2];
                handles[0] = HmpInterface.Shutdown;
                handles[1] = this.m_SipEvent;
                int waitResult = WaitHandle.WaitAny(handles);
                switch (waitResult) {
                    // On shutdown the dial is reported as CR_FAIL to both the callback and the
                    // caller.
                    case 0:
                        // Shutdown
                        Device.LogWithId(this.DeviceName, "ChannelResource::Dial - System Shutdown.   Returning CR_FAIL");
                        if (OnDialComplete != null)
                            OnDialComplete.Invoke(Handle, cti.DialResult.CR_FAIL);
                        return cti.DialResult.CR_FAIL;
                    case 1:
                        // Our Event Was Set
                        lock (this) {
                            Device.LogWithId(DeviceName, "ChannelResource::Dial - Event or Timeout.   Returning {0}", m_DialResult);
                        }

                        // Only connect-type results start the call timer. Busy, no-answer and
                        // error results leave it at MinValue, so CallTime reports 0.
                        switch (m_DialResult)
                        {
                        case cti.DialResult.CR_SUCCESS:
                        case cti.DialResult.CON_LPC:
                        case cti.DialResult.CON_PVD:
                        case cti.DialResult.CON_PAMD:
                        case cti.DialResult.CR_CNCT:
                        case cti.DialResult.CR_FAXTONE:
                            m_CallTimer = System.DateTime.Now;
                            break;

                        default:
                            break;
                    }

                        // The callback receives the same value the method returns.
                        if (OnDialComplete != null)
                            OnDialComplete.Invoke(Handle, m_DialResult);
                        return m_DialResult;
                    default:
                        lock (this) {
                            Device.LogWithId(DeviceName, "ChannelResource::Dial - Event or Timeout.   Returning {0}", m_DialResult);
                        }

                        switch (m_DialResult)
                        {
                        case cti.DialResult.CR_SUCCESS:
                        case cti.DialResult.CON_LPC:
                        case cti.DialResult.CON_PVD:
                        case cti.DialResult.CON_PAMD:
                        case cti.DialResult.CR_CNCT:
                        case cti.DialResult.CR_FAXTONE:
                            m_CallTimer = System.DateTime.Now;
                            break;

                        default:
                            break;
                        }

                        if (OnDialComplete != null)
                            OnDialComplete.Invoke(Handle, m_DialResult);
                        return m_DialResult;
                }
            } finally {
                // Runs on every exit, including parse exceptions, and frees the channel unless a
                // blind dial is still waiting for its outcome in PostEvent.
                if (m_BlindDialInProgress == false) {
                    Interlocked.Exchange(ref m_Busy, 0);
                }
            }
        }


        /// <summary>
        /// Handles each call event for this channel. It records the cause code, then either reports
        /// a hangup, completes a blind dial, or wakes the thread waiting in Dial or SipChangeAudio.
        /// </summary>
        public void PostEvent( HmpElements.Interface.MSipEventInvoke mSipEventInvoke )
        {
            Device.LogWithId( DeviceName, "ChannelResource::PostEvent - {0} - {1} - {2} - {3} ", mSipEventInvoke.Result, mSipEventInvoke.DialResult, mSipEventInvoke.CauseCode, mSipEventInvoke.CauseCodeText);
            // Written under the lock that the LastCauseCode and LastCauseCodeText getters also
            // take. A null text is stored as an empty string.
            lock (this)
            {
                m_LastCauseCode = mSipEventInvoke.CauseCode;
                m_LastCauseCodeText = mSipEventInvoke.CauseCodeText;
                if (m_LastCauseCodeText == null)
                {
                    m_LastCauseCodeText = "";
                }
            }

            // Compare-exchange of 0 with 0 only reads m_Busy atomically; it never changes the
            // value.
            int busy = Interlocked.CompareExchange(ref m_Busy, 0, 0);
            if (busy == 0)
            {
                // With no operation in progress, "Bye" or "Cancelled" means the call ended outside
                // a dial. Only Hangup runs, and m_DialResult and m_SipEvent are left untouched.
                // Other idle events fall through and set the event, which the next Dial resets
                // before sending.
                if ((mSipEventInvoke.Result == "Bye") || (mSipEventInvoke.Result == "Cancelled"))
                {
                    // Hangup -- Not part of a Dial session...
                    if (Hangup != null)
                        Hangup();
                    return;
                }
            }

            lock (this)
            {
                // Stored before the signal below, so the waking Dial reads this event's result.
                m_DialResult = mSipEventInvoke.DialResult;
                // Completes a blind dial here instead of in Dial. OnDialComplete runs while this
                // thread holds the lock; the lock is reentrant, so the handler can read
                // LastCauseCode on the same thread.
                if (m_BlindDialInProgress == true)
                {
                    try
                    {
                        Device.LogWithId(DeviceName, "ChannelResource::Dial - Event or Timeout (BlindDial)   Returning {0}", m_DialResult);
                        switch (m_DialResult)
                        {
                        case cti.DialResult.CR_SUCCESS:
                        case cti.DialResult.CON_LPC:
                        case cti.DialResult.CON_PVD:
                        case cti.DialResult.CON_PAMD:
                        case cti.DialResult.CR_CNCT:
                        case cti.DialResult.CR_FAXTONE:
                            m_CallTimer = System.DateTime.Now;
                            break;

                        default:
                            break;
                        }

                        if (OnDialComplete != null)
                            OnDialComplete.Invoke(Handle, m_DialResult);
                    }
                    finally
                    {
                        // Releases the channel even if the callback throws, and clears the blind
                        // flag so the next event takes the normal path.
                        Interlocked.Exchange(ref m_Busy, 0);
                        m_BlindDialInProgress = false;
                        m_SipEvent.Reset();
                    }
                }
                else
                {
                    // Wakes the one thread waiting in Dial or SipChangeAudio. The auto-reset event
                    // then clears itself.
                    m_SipEvent.Set();
                }
            }
        }

        /// <summary>
        /// Takes an incoming call offer, stores DNIS, ANI, caller name and the remote call control
        /// address, resets per-call state, and then notifies CallBack.
        /// </summary>
        public void Offer(HmpElements.Interface.MSipOfferInvoke mSipOfferInvoke)
        {
            // The Node management gets very difficult when dealing with NULL strings,
            // so empty strings are used instead of NULL strings.
            if (mSipOfferInvoke.DestinationUser == null)
                mSipOfferInvoke.DestinationUser = "";
            if (mSipOfferInvoke.DestinationHost == null)
                mSipOfferInvoke.DestinationHost = "";
            if (mSipOfferInvoke.SourceUser == null)
                mSipOfferInvoke.SourceUser = "";
            if (mSipOfferInvoke.SourceHost == null)
                mSipOfferInvoke.SourceHost = "";
            if (mSipOfferInvoke.SourceDisplayName == null)
                mSipOfferInvoke.SourceDisplayName = "";

            // With IP inclusion on, the port is appended only when it is not 5060. For example,
            // user 1000 at gw on 5060 gives "1000@gw", and on 5070 gives "1000@gw:5070".
            if (Properties.Settings.Default.IncludeIpInDnisOnOfferedCall)
            {
                if (mSipOfferInvoke.DestinationPort == 5060)
                {
                    this.m_Dnis = mSipOfferInvoke.DestinationUser + "@" + mSipOfferInvoke.DestinationHost;
                }
                else
                {
                    this.m_Dnis = mSipOfferInvoke.DestinationUser + "@" + mSipOfferInvoke.DestinationHost + ":" + mSipOfferInvoke.DestinationPort;
                }
            }
            else
            {
                this.m_Dnis = mSipOfferInvoke.DestinationUser;
            }

            // Same formatting rule as DNIS, applied to the caller. For example, "2000@src" or
            // "2000@src:5062".
            if (Properties.Settings.Default.IncludeIpInAniOnOfferedCall)
            {
                if (mSipOfferInvoke.SourcePort == 5060)
                {
                    this.m_Ani = mSipOfferInvoke.SourceUser + "@" + mSipOfferInvoke.SourceHost;
                }
                else
                {
                    this.m_Ani = mSipOfferInvoke.SourceUser + "@" + mSipOfferInvoke.SourceHost + ":" + mSipOfferInvoke.SourcePort;
                }
            }
            else
            {
                this.m_Ani = mSipOfferInvoke.SourceUser;
            }

            this.m_CallerIdName = mSipOfferInvoke.SourceDisplayName;
            // The timer starts only when the call is answered through SetHook, so an offered call
            // does not count time before that.
            m_CallTimer = DateTime.MinValue;
            m_LastCauseCode = 0;
            m_LastCauseCodeText = "";

            // Stored as "host:port", for example "gw:5060", and returned by
            // GetRemoteCallControlAddress until ONHOOK clears it.
            this.m_RemoteCallControlAddress = mSipOfferInvoke.RemoteCallControlHost + ":" + mSipOfferInvoke.RemoteCallControlPort;

            Log("DU: {0}  SU: {1}  DN: {2}", m_Dnis, m_Ani, m_CallerIdName);

            // Runs after all fields are set so the handler reads this call's values.
            if (m_CallBack != null)
                m_CallBack();
        }

        /// <summary>
        /// ONHOOK disconnects with causeCode; any other state answers the call. Returns -1 only
        /// when the channel is busy with another operation.
        /// </summary>
        public int SetHook(cti.HookState hook, int causeCode)
        {
            // Fires before the busy check, so observers see the request even when it is refused.
            if (m_OnSetHook != null)
                m_OnSetHook( Handle, hook );

            if (hook == cti.HookState.ONHOOK)
            {
                // ONHOOK does not check or claim m_Busy, so a disconnect can be sent while a Dial
                // is waiting on its event.
                HmpElements.Interface.MSipDisconnectInvoke disconnectInvoke = new HmpElements.Interface.MSipDisconnectInvoke();
                disconnectInvoke.Handle = this.HmpElementsHandle;
                disconnectInvoke.CauseCode = causeCode;
                HmpElements.Interface.ClientConnection.SendMessageAsync(disconnectInvoke);

                lock (this)
                {
                    // A cause code of 0 keeps the previously recorded code and text.
                    if (causeCode != 0)
                    {
                        m_LastCauseCode = causeCode;
                        try
                        {
                            // Takes the text from the SipCode enum name. A value that is not
                            // defined in the enum formats as its number.
                            string codeText = String.Format("{0}", (HmpElements.Interface.SipCode)causeCode);
                            m_LastCauseCodeText = codeText.Remove(0, 1); // Removes a leading underscore...
                            m_LastCauseCodeText = codeText.Replace("_", ""); // Remove all additional underscores...
                        }
                        catch
                        {
                            // Any failure while building the text records a fixed marker instead
                            // of leaving the old text.
                            m_LastCauseCodeText = "*UNKNOWN*";
                        }
                    }
                }
                // Clears per-call state so the next Dial uses default caller naming and
                // GetRemoteCallControlAddress returns null.
                m_OriginatingCallerIdName = null;
                this.m_RemoteCallControlAddress = null;
            }
            else
            {
                // Answering claims the channel like Dial does and refuses with -1 when Dial,
                // SipChangeAudio or another answer holds it.
                int busy = Interlocked.CompareExchange(ref m_Busy, 1, 0);
                if (busy != 0)
                {
                    LogWithId(this.DeviceName, "ChannelResource::SetHook - Device Is Currently Busy...");
                    return -1;
                }

                try
                {
                    // Keeps an existing start time and starts timing only when no call is being
                    // timed.
                    if (m_CallTimer == DateTime.MinValue)
                    {
                        m_CallTimer = System.DateTime.Now;
                    }

                    HmpElements.Interface.MSipAnswerInvoke answerInvoke = new HmpElements.Interface.MSipAnswerInvoke();
                    answerInvoke.Handle = this.HmpElementsHandle;
                    HmpElements.Interface.ClientConnection.SendMessageAsync(answerInvoke);
                }
                finally
                {
                    // The channel is released right after the answer is sent; the answer does not
                    // wait for an event.
                    Interlocked.Exchange(ref m_Busy, 0);
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns whole seconds since m_CallTimer, rounded by Convert.ToInt32. For example, 12.6 s
        /// gives 13. It returns 0 when no call is timed or the clock reads earlier than the start.
        /// </summary>
        public int CallTime()
        {
            if (m_CallTimer == DateTime.MinValue)
            {
                return 0;
            }

            TimeSpan timespan = DateTime.Now - m_CallTimer;
            if (timespan.TotalSeconds <= 0)
            {
                return 0;
            }

            return Convert.ToInt32(timespan.TotalSeconds);
        }

        /// <summary>
        /// Takes the same lock as PostEvent and SetHook so the read sees a completed write.
        /// </summary>
        public int LastCauseCode
        {
            get
            {
                int causeCode;
                lock (this)
                {
                    causeCode = m_LastCauseCode;
                }
                return causeCode;
            }
        }

        /// <summary>
        /// Returns the text stored with the latest cause code, an empty string after Dial or Offer
        /// reset it.
        /// </summary>
        public string LastCauseCodeText
        {
            get
            {
                string causeCodeText;
                lock (this)
                {
                    causeCodeText = m_LastCauseCodeText;
                }
                return causeCodeText;
            }
        }

        /// <summary>
        /// Uses SendMessage rather than SendMessageAsync, and returns the reply's Ok value.
        /// </summary>
        public int StopDial()
        {
            HmpElements.Interface.MSipStopDialInvoke sipStopDialInvoke = new HmpElements.Interface.MSipStopDialInvoke();
            sipStopDialInvoke.Handle = this.HmpElementsHandle;
            HmpElements.Interface.MOkReply okReply = (HmpElements.Interface.MOkReply)HmpElements.Interface.ClientConnection.SendMessage(sipStopDialInvoke);
            return okReply.Ok;
        }

        /// <summary>
        /// szHeader carries the header name in and comes back as the value from the reply. The
        /// method returns 0 once a reply arrives.
        /// </summary>
        public int GetSipHeader(ref string szHeader)
        {
            HmpElements.Interface.MSipGetHeaderInvoke sipGetHeaderInvoke = new HmpElements.Interface.MSipGetHeaderInvoke();
            sipGetHeaderInvoke.Handle = this.HmpElementsHandle;
            sipGetHeaderInvoke.Header = szHeader;
            HmpElements.Interface.MSipGetHeaderReply sipGetHeaderReply = (HmpElements.Interface.MSipGetHeaderReply)HmpElements.Interface.ClientConnection.SendMessageAsync(sipGetHeaderInvoke);
            szHeader = sipGetHeaderReply.Header;
            return 0;

        }

        /// <summary>
        /// Returns the dialog text from the reply without changing channel state.
        /// </summary>
        public string GetSipDialog()
        {
            HmpElements.Interface.MSipGetDialogInvoke sipGetDialogInvoke = new HmpElements.Interface.MSipGetDialogInvoke();
            sipGetDialogInvoke.Handle = this.HmpElementsHandle;
            HmpElements.Interface.MSipGetDialogReply sipGetDialogReply = (HmpElements.Interface.MSipGetDialogReply)HmpElements.Interface.ClientConnection.SendMessageAsync(sipGetDialogInvoke);
            return sipGetDialogReply.Dialog;
        }

        /// <summary>
        /// Copies codec, address, port and SDP from the stats reply into the ref arguments. The
        /// reply's port is cast to uint.
        /// </summary>
        public int GetSipStats(ref string codec, ref string address, ref uint port, ref string sdp)
        {
            HmpElements.Interface.MSipGetStatsInvoke sipGetStatsInvoke = new HmpElements.Interface.MSipGetStatsInvoke();
            sipGetStatsInvoke.Handle = this.HmpElementsHandle;
            HmpElements.Interface.MSipGetStatsReply sipGetStatsReply = (HmpElements.Interface.MSipGetStatsReply)HmpElements.Interface.ClientConnection.SendMessageAsync(sipGetStatsInvoke);
            codec = sipGetStatsReply.Codec;
            address = sipGetStatsReply.Address;
            port = (uint)sipGetStatsReply.Port;
            sdp = sipGetStatsReply.Sdp;
            return 0;
        }

        /// <summary>
        /// The second channel's handle is sent only when one is given. Otherwise the transfer
        /// target is described by the address and phone number alone.
        /// </summary>
        public int SipRefer(ChannelResource channelResource2, string ipAddress, string phoneNumber)
        {
            HmpElements.Interface.MSipReferInvoke sipReferInvoke = new HmpElements.Interface.MSipReferInvoke();
            sipReferInvoke.Handle = this.HmpElementsHandle;
            if (channelResource2 != null)
            {
                sipReferInvoke.Handle2 = channelResource2.HmpElementsHandle;
            }
            sipReferInvoke.Address = ipAddress;
            sipReferInvoke.PhoneNumber = phoneNumber;
            HmpElements.Interface.MOkReply okReply = (HmpElements.Interface.MOkReply)HmpElements.Interface.ClientConnection.SendMessageAsync(sipReferInvoke);
            return okReply.Ok;
        }

        /// <summary>
        /// Sends the new codec, media address, port (cast to int) and SDP in one re-INVITE request
        /// and returns the reply's Ok value. The releaseMedia argument is not placed in the
        /// message.
        /// </summary>
        public int SipReinvite(string newcodec, string address, uint port, int releaseMedia, string targetSDP)
        {
            HmpElements.Interface.MSipReinviteInvoke sipReinviteInvoke = new HmpElements.Interface.MSipReinviteInvoke();
            sipReinviteInvoke.Handle = this.HmpElementsHandle;
            sipReinviteInvoke.Codec = newcodec;
            sipReinviteInvoke.Address = address;
            sipReinviteInvoke.Port = (int)port;
            sipReinviteInvoke.Sdp = targetSDP;
            HmpElements.Interface.MOkReply okReply = (HmpElements.Interface.MOkReply)HmpElements.Interface.ClientConnection.SendMessageAsync(sipReinviteInvoke);
            return okReply.Ok;
        }

        /// <summary>
        /// Changes the audio stream and waits like Dial for PostEvent's signal, then returns the
        /// cause code recorded by that event. It returns -1 when the channel is busy, the send
        /// throws, or shutdown fires.
        /// </summary>
        public int SipChangeAudio(string host, int port, int rtpType, int streamDuplex, int rfc2833, int packetTime)
        {
            if (Interlocked.CompareExchange(ref m_Busy, 1, 0) != 0)
            {
                LogWithId(this.DeviceName, "ChannelResource::SipChangeAudio - Device Is Currently Busy...");
                return -1;
            }

            HmpElements.Interface.MSipChangeAudioInvoke invoke;

            try
            {
                invoke = new HmpElements.Interface.MSipChangeAudioInvoke();
                invoke.Handle = this.HmpElementsHandle;
                invoke.Host = host;
                invoke.Port = port;
                invoke.RtpType = rtpType;
                invoke.StreamDuplex = streamDuplex;
                invoke.Rfc2833 = rfc2833;
                invoke.PacketTime = packetTime;

                // Set "SIP Event" - Connected, Cancelled, Bye, Busy, Time Limit, etc.
                m_SipEvent.Reset();

                try
                {
                    HmpElements.Interface.ClientConnection.SendMessageAsync(invoke);
                }
                catch (Exception)
                {
                    // A failed send returns -1, and the finally block still releases m_Busy.
                    return -1;
                }

                WaitHandle[] handles = new WaitHandle[2];
                handles[0] = HmpInterface.Shutdown;
                handles[1] = this.m_SipEvent;
                // Waits with no timeout; shutdown at index 0 takes priority if both handles are
                // signaled.
                int waitResult = WaitHandle.WaitAny(handles);
                switch (waitResult)
                {
                    case 0:
                        // Shutdown
                        Device.LogWithId(this.DeviceName, "ChannelResource::SipChangeAudio - System Shutdown.   Returning -1");
                        return -1;
                    case 1:
                        // Our Event Was Set
                        Device.LogWithId(this.DeviceName, "ChannelResource::SipChangeAudio - Event or Timeout.   Returning {0} - {1}", m_LastCauseCode, m_LastCauseCodeText);
                        // PostEvent stored this cause code before setting the event, so it belongs
                        // to the event that ended the wait.
                        return m_LastCauseCode;
                    default:
                        Device.LogWithId(this.DeviceName, "ChannelResource::SipChangeAudio - Event or Timeout.   Returning {0} - {1}", m_LastCauseCode, m_LastCauseCodeText);
                        return m_LastCauseCode;
                }
            }
            finally
            {
                // Runs on every return path, including the early -1 returns inside the try.
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }

        /// <summary>
        /// Sends a request to clear the custom headers on this channel and returns the reply's Ok
        /// value.
        /// </summary>
        public int SipHeadersClear()
        {
            HmpElements.Interface.MSipHeadersClearInvoke invoke = new HmpElements.Interface.MSipHeadersClearInvoke();
            invoke.Handle = this.HmpElementsHandle;
            HmpElements.Interface.MOkReply reply = (HmpElements.Interface.MOkReply)HmpElements.Interface.ClientConnection.SendMessageAsync(invoke);
            return reply.Ok;
        }

        /// <summary>
        /// Splits "Name: value" at the first colon and trims both sides. For example, "X-Tag: a:b"
        /// gives name "X-Tag" and value "a:b". A leading colon, nothing after the colon, or an
        /// all-blank side returns -1 without sending.
        /// </summary>
        public int SipHeadersAdd(string szHeader)
        {
            int index = szHeader.IndexOf(':');
            if (index <= 0)
            {
                Device.LogWithId(this.DeviceName, "ChannelResource::SipHeadersAdd() - Supplied header is not formatted properly: {0}", szHeader);
                return -1;
            }
            string szName = szHeader.Substring(0, index);
            index++;
            if (szHeader.Length <= index)
            {
                Device.LogWithId(this.DeviceName, "ChannelResource::SipHeadersAdd() - Supplied header is not formatted properly: {0}", szHeader);
                return -1;
            }
            string szValue = szHeader.Substring(index);
            szName = szName.Trim();
            szValue = szValue.Trim();
            if ((szName.Length == 0) || (szValue.Length == 0))
            {
                Device.LogWithId(this.DeviceName, "ChannelResource::SipHeadersAdd() - Supplied header is not formatted properly: {0}", szHeader);
                return -1;
            }

            HmpElements.Interface.MSipHeadersAddInvoke invoke = new HmpElements.Interface.MSipHeadersAddInvoke();
            invoke.Handle = this.HmpElementsHandle;
            invoke.Header = szName;
            invoke.Content = szValue;
            HmpElements.Interface.MOkReply reply = (HmpElements.Interface.MOkReply)HmpElements.Interface.ClientConnection.SendMessageAsync(invoke);
            return reply.Ok;
        }


        /// <summary>
        /// Null before any Offer and after SetHook(ONHOOK).
        /// </summary>
        public string GetRemoteCallControlAddress()
        {
            return m_RemoteCallControlAddress;
        }

        /// <summary>
        /// The name is used as the source display name by every Dial until SetHook(ONHOOK) clears
        /// it.
        /// </summary>
        public void SetOriginatingCallerIdName(string originatingCallerIdName)
        {
            m_OriginatingCallerIdName = originatingCallerIdName;
            Device.LogWithId(this.DeviceName, "ChannelResource::SetOriginatingCallerIdName() - Set: {0}", originatingCallerIdName);
            return;
        }

        /// <summary>
        /// Maps the SIP state reported by HmpElements onto ISDN-style states. Calling, incoming,
        /// trying, early, proceeding and cancelled all become ISDNDIALING, and failed becomes
        /// ISDNNULL. A state with no case stays ISDNNULL.
        /// </summary>
        public cti.ISDNState SipState()
        {
            HmpElements.Interface.MSipStatusInvoke sipStatusInvoke = new HmpElements.Interface.MSipStatusInvoke();
            sipStatusInvoke.Handle = this.HmpElementsHandle;
            HmpElements.Interface.MSipStatusReply sipStatusReply = (HmpElements.Interface.MSipStatusReply)HmpElements.Interface.ClientConnection.SendMessageAsync(sipStatusInvoke);

            cti.ISDNState oldState = cti.ISDNState.ISDNNULL;
            switch (sipStatusReply.HmpSipState)
            {
                case HmpElements.Interface.HmpSipState.HmpSipNull:
                    oldState = cti.ISDNState.ISDNNULL;
                    break;
                case HmpElements.Interface.HmpSipState.HmpSipCalling:
                    oldState = cti.ISDNState.ISDNDIALING;
                    break;
                case HmpElements.Interface.HmpSipState.HmpSipIncoming:
                    oldState = cti.ISDNState.ISDNDIALING;
                    break;
                case HmpElements.Interface.HmpSipState.HmpSipTrying:
                    oldState = cti.ISDNState.ISDNDIALING;
                    break;
                case HmpElements.Interface.HmpSipState.HmpSipEarly:
                    oldState = cti.ISDNState.ISDNDIALING;
                    break;
                case HmpElements.Interface.HmpSipState.HmpSipRinging:
                    oldState = cti.ISDNState.ISDNALERTING;
                    break;
                case HmpElements.Interface.HmpSipState.HmpSipProceeding:
                    oldState = cti.ISDNState.ISDNDIALING;
                    break;
                case HmpElements.Interface.HmpSipState.HmpSipConfirmed:
                    oldState = cti.ISDNState.ISDNCONNECTED;
                    break;
                case HmpElements.Interface.HmpSipState.HmpSipCancelled:
                    oldState = cti.ISDNState.ISDNDIALING;
                    break;
                case HmpElements.Interface.HmpSipState.HmpSipDisconnected:
                    oldState = cti.ISDNState.ISDNDISCONNECTED;
                    break;
                case HmpElements.Interface.HmpSipState.HmpSipFailed:
                    oldState = cti.ISDNState.ISDNNULL;
                    break;
                case HmpElements.Interface.HmpSipState.HmpSipAnswered:
                    oldState = cti.ISDNState.ISDNOFFERED;
                    break;
                case HmpElements.Interface.HmpSipState.HmpSipConnected:
                    oldState = cti.ISDNState.ISDNCONNECTED;
                    break;
            }
            return oldState;
        }

        /// <summary>
        /// Copies start, end and connect times from the reply. The three reserved outputs are set
        /// to DateTime.MinValue, and the method returns 0 once a reply arrives.
        /// </summary>
        public int GetCallTimers(out DateTime callStart, out DateTime callEnd, out DateTime callConnected, out DateTime reservedTimer1, out DateTime reservedTimer2, out DateTime reservedTimer3)
        {
            Device.LogWithId(this.DeviceName, "ChannelResource::GetCallTimers() Called");
            HmpElements.Interface.MSipGetCallTimersInvoke getCallTimeInvoke = new HmpElements.Interface.MSipGetCallTimersInvoke();
            getCallTimeInvoke.Handle = this.HmpElementsHandle;
            HmpElements.Interface.MSipGetCallTimersReply getCallTimeReply = (HmpElements.Interface.MSipGetCallTimersReply)HmpElements.Interface.ClientConnection.SendMessageAsync(getCallTimeInvoke);
            callStart = getCallTimeReply.CallStart;
            callEnd = getCallTimeReply.CallEnd;
            callConnected = getCallTimeReply.CallConnected;
            reservedTimer1 = DateTime.MinValue;
            reservedTimer2 = DateTime.MinValue;
            reservedTimer3 = DateTime.MinValue;
            return 0;
        }

        /// <summary>
        /// Sends an accept for the offered call and returns the reply's Ok value. Unlike SetHook's
        /// answer, it neither claims m_Busy nor starts the call timer.
        /// </summary>
        public int AcceptCall()
        {
            Device.LogWithId(this.DeviceName, "ChannelResource::AcceptCall() Called");
            HmpElements.Interface.MSipAcceptInvoke sipAcceptInvoke = new HmpElements.Interface.MSipAcceptInvoke();
            sipAcceptInvoke.Handle = this.HmpElementsHandle;
            HmpElements.Interface.MOkReply okReply = (HmpElements.Interface.MOkReply)HmpElements.Interface.ClientConnection.SendMessageAsync(sipAcceptInvoke);
            return okReply.Ok;
        }

    }
}
