/*
 * Exposes the static call-control, media, text-to-speech, conference and fax entry points of the
 * CTI layer and turns each into work for the HmpElements connection. Callers pass local integer
 * handles. Most methods resolve them through the Device, ChannelResource, VoiceResource or
 * FaxResource lookups, then either call the resource object or build a message that carries the
 * server-side HmpElementsHandle, send it with ClientConnection.SendMessageAsync and cast the reply
 * to the expected type. The static constructor gives the shared shutdown event to BaseConnection,
 * initializes ClientConnection and registers handlers that route incoming server events to the
 * owning resource; Start then connects, retrying. The shared static state is the open-file table
 * used by VAP playback, a call counter and the helper process for text to speech.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CTI32NetLib.Properties;
using HmpElements.Interface;
using SpeechLib;

namespace CTI32NetLib
{
    /// <summary>
    /// The constructor is private and every member is static, so all state here is process-wide and
    /// shared by every thread that calls in.
    /// </summary>
    internal class HmpInterface
    {
        /// <summary>
        /// Imports the high-resolution counter from Kernel32. SuppressUnmanagedCodeSecurity skips
        /// the runtime's permission stack walk on each call, which keeps per-call cost low. Elapsed
        /// time is a counter difference divided by the frequency; for example, 30000 counts at a
        /// frequency of 10000000 per second is 3 ms.
        /// </summary>
        [DllImport("Kernel32.dll")]
        [SuppressUnmanagedCodeSecurity]
        internal static extern bool QueryPerformanceCounter(out long perfcount);

        /// <summary>
        /// Gives counts per second for the counter above. The value is fixed while the system runs,
        /// so one read is enough for all later conversions.
        /// </summary>
        [DllImport("Kernel32.dll")]
        [SuppressUnmanagedCodeSecurity]
        internal static extern bool QueryPerformanceFrequency(out long perfcount);


        /// <summary>
        /// Start() sets this flag once it has connected, and refuses a second call while it is
        /// true.
        /// </summary>
        private static bool _Started = false;
        /// <summary>
        /// Only Stop sets this flag, and nothing here clears it. Start does not read it, so this
        /// flag does not refuse a Start after Stop.
        /// </summary>
        private static bool _Stopped = false;
        public static bool Stopped
        {
            get
            {
                return _Stopped;
            }
        }
        /// <summary>
        /// A manual-reset event, so once Stop sets it, every current and later waiter sees it
        /// signalled until something calls Reset; nothing in this class does. The static
        /// constructor hands this same object to BaseConnection._ShutdownEvent, which is how Stop
        /// reaches the connection layer.
        /// </summary>
        private static ManualResetEvent _Shutdown = new ManualResetEvent(false);
        /// <summary>
        /// Returns the same instance that BaseConnection holds, so a wait on it ends when Stop
        /// runs.
        /// </summary>
        public static ManualResetEvent Shutdown
        {
            get
            {
                return _Shutdown;
            }
        }

        /// <summary>
        /// Raised only through PerformHmpQosAlarm. Handlers run synchronously on the thread that
        /// calls that method.
        /// </summary>
        public static event HmpQosAlarm HmpQosAlarm;

        /// <summary>
        /// Does nothing when there are no subscribers; otherwise each handler gets the device, QoS
        /// type and alarm state unchanged. An exception from a handler propagates to whoever called
        /// this method.
        /// </summary>
        internal static void PerformHmpQosAlarm(int dev, int qosType, int alarmState)
        {
            // Get appropriate data and set off alarm.
            if (HmpQosAlarm != null)
            {
                HmpQosAlarm(dev, qosType, alarmState);
            }
        }


        /// <summary>
        /// Public and shared. GetCallNumber advances it with Interlocked, so the first number
        /// handed out is 1; a direct write from elsewhere restarts the sequence at that value plus
        /// one.
        /// </summary>
        public static int CallNumber = 0;

        /// <summary>
        /// Runs once, before the first use of any static member. The first outside call, usually
        /// Start, therefore already finds ClientConnection initialized and every message type
        /// registered. Event and invoke types get a handler method that returns MOkReply; reply
        /// types get a null handler.
        /// </summary>
        static HmpInterface()
        {
            // Assigned before ClientConnection.Initialize, so the connection layer already holds
            // the shutdown event while it is set up.
            BaseConnection._ShutdownEvent = _Shutdown;
            ClientConnection.Initialize();

            // The MessageDispatch instances are not kept in a field here; only their construction
            // with a type and a handler appears in this class.
            new MessageDispatch(typeof(MDisconnectedEvent), OnDisconnected);
            new MessageDispatch(typeof(MDspEventInvoke), OnDspEvent);
            new MessageDispatch(typeof(MSipEventInvoke), OnSipEvent);
            new MessageDispatch(typeof(MSipOfferInvoke), OnSipOffer);
            // Reply types get no handler. Several of them, such as MOkReply, MPortCount,
            // MConferenceReply and MFaxReply, are the types that the SendMessageAsync calls below
            // cast their replies to.
            new MessageDispatch(typeof(MConnectReply), null);
            new MessageDispatch(typeof(MSipOpenReply), null);
            new MessageDispatch(typeof(MDspOpenReply), null);
            new MessageDispatch(typeof(MSipDialReply), null);
            new MessageDispatch(typeof(MSipStatusReply), null);
            new MessageDispatch(typeof(MDspDigitBufferCountReply), null);
            new MessageDispatch(typeof(MOkReply), null);
            new MessageDispatch(typeof(MSipGetHeaderReply), null);
            new MessageDispatch(typeof(MSipGetStatsReply), null);
            new MessageDispatch(typeof(MSipGetDialogReply), null);
            new MessageDispatch(typeof(MDspDigitEventInvoke), OnDspDigitEvent);
            new MessageDispatch(typeof(MPortCount), null);
            new MessageDispatch(typeof(MConferenceReply), null);
            new MessageDispatch(typeof(MSipGetCallTimersReply), null);
            new MessageDispatch(typeof(MFaxEvent), OnFaxEvent);
            new MessageDispatch(typeof(MFaxReply), null);
            // Unlike the other reply types, transactional OPTIONS replies get a handler. It
            // forwards them to HmpOptionsTransaction, the class that SendSipOptionsRequest uses to
            // start such a request.
            new MessageDispatch(typeof(MTransactionalOptionsReply), OnTransactionalOptionsReply);
        }

        /// <summary>
        /// Only logs. The cast sits outside any try, so a message of the wrong type dispatched here
        /// throws InvalidCastException out of this handler.
        /// </summary>
        private static MOkReply OnDisconnected(Message msg)
        {
            MDisconnectedEvent ev = (MDisconnectedEvent)msg; // Don't actually need to do anything with this event.
            Log("OnDisconnected()");
            return new MOkReply();
        }

        /// <summary>
        /// Routes a DSP event to the VoiceResource that owns the handle. A lookup that yields no
        /// resource, or a PostEvent that throws, ends in the catch and is only logged. MOkReply is
        /// returned on every path, so the server gets an answer even when the event was lost.
        /// </summary>
        private static MOkReply OnDspEvent(Message msg)
        {
            try
            {
                MDspEventInvoke dspMsg = (MDspEventInvoke)msg;
                VoiceResource resource = VoiceResource.FromHandle(dspMsg.Handle);
                resource.PostEvent(dspMsg);
            }
            catch (Exception ex)
            {
                Log("HmpInterface::OnDspEvent - OnDspEvent\r\n\r\n" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return new MOkReply();
        }

        private static MOkReply OnDspDigitEvent(Message msg)
        {
            try
            {
                MDspDigitEventInvoke dspMsg = (MDspDigitEventInvoke)msg;
                // The setting is read on every digit event, not cached here. When it is true, all
                // digits go through one static path with no handle lookup; otherwise each digit
                // goes to its own VoiceResource.
                if (Settings.Default.DigitEventsSingleThreaded == true)
                {
                    VoiceResource.PostStaticDigitEvent(dspMsg);
                }
                else
                {
                    VoiceResource resource = VoiceResource.FromHandle(dspMsg.Handle);

                    resource.PostDigitEvent(dspMsg);
                }
            }
            catch (Exception ex)
            {
                Log("HmpInterface::OnDspEvent - OnDspEvent\r\n\r\n" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return new MOkReply();
        }

        /// <summary>
        /// Same pattern as OnDspEvent, but for SIP events: the handle is looked up as a
        /// ChannelResource. Any failure is logged and still answered with MOkReply.
        /// </summary>
        private static MOkReply OnSipEvent(Message msg)
        {
            try
            {
                MSipEventInvoke dspMsg = (MSipEventInvoke)msg;
                ChannelResource resource = ChannelResource.FromHandle(dspMsg.Handle);
                resource.PostEvent(dspMsg);
            }
            catch (Exception ex)
            {
                Log("HmpInterface::OnSipEvent - OnSipEvent\r\n\r\n" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return new MOkReply();
        }

        /// <summary>
        /// An incoming offer goes to the ChannelResource named by its handle through Offer rather
        /// than PostEvent. Failures are logged and still answered with MOkReply.
        /// </summary>
        private static MOkReply OnSipOffer(Message msg)
        {
            try
            {
                MSipOfferInvoke offerMsg = (MSipOfferInvoke)msg;
                ChannelResource resource = ChannelResource.FromHandle(offerMsg.Handle);
                resource.Offer(offerMsg);
            }
            catch (Exception ex)
            {
                Log("HmpInterface::OnSipOffer - OnSipOffer\r\n\r\n" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return new MOkReply();
        }

        /// <summary>
        /// Private, so no instance can be made; everything is reached through the static members.
        /// </summary>
        private HmpInterface()
        {
        }

        /// <summary>
        /// Forwards the format string and arguments unchanged to cti.LogMessage, so {0}-style
        /// placeholders are filled there.
        /// </summary>
        public static void Log(string s, params object[] args)
        {
            // New log without HmpInterface/cti prefixes on log messages
            cti.LogMessage(s, args);
        }

        /// <summary>
        /// Connects once and must run before any message is sent. A second call after a success
        /// throws. Up to 50 attempts are made with 5 seconds between them, so a server that never
        /// answers fails after about 50 × 5 = 250 seconds with ApplicationException. In that case
        /// _Started stays false and Start can be called again.
        /// </summary>
        public static void Start()
        {
            Log("HmpInterface::Start");
            try
            {
                if (_Started)
                    throw new Exception("HmpElements already started.");

                // Counts attempts down from 50. A successful Connect breaks out before any
                // decrement, so after three failures and a success retries is 47.
                int retries = 50;
                while (retries > 0)
                {
                    try
                    {
                        ClientConnection.Connect();
                        break;
                    }
                    catch (Exception)
                    {
                        // Any exception type counts as a failed attempt. Its message is not
                        // logged, only the fixed sleep notice.
                        retries--;
                        Log("Start Connection Exception... Sleeping 5 seconds.");
                        Thread.Sleep(5000);
                    }
                }

                // Reaches 0 only when all 50 attempts threw: the last failure decrements 1 to 0
                // and the loop ends.
                if (retries <= 0)
                {
                    throw new ApplicationException("Failed to connect to HMPElements.");

                }
                // Set only after a connection succeeded, so a Start that throws leaves the guard
                // open for a retry.
                _Started = true;
            }
            finally
            {
                // The finally logs completion on every exit, including the already-started
                // exception and the connection failure.
                Log("HmpInterface::Start - Completed");
            }
        }

        /// <summary>
        /// Does not touch _Started or ClientConnection directly. Its effect on the connection comes
        /// through the event that the static constructor shared with BaseConnection.
        /// </summary>
        public static void Stop()
        {
            _Stopped = true;

            // Signal the server to shut all of the sockets down.
            _Shutdown.Set();
        }

        /// <summary>
        /// Formats whatever ClientConnection reports as its version with ToString.
        /// </summary>
        public static string Version()
        {
            return ClientConnection.Version.ToString();
        }

        /// <summary>
        /// The protocol must equal "SIP" exactly, with case counting; anything else returns -1
        /// without opening anything. A nonzero board opens a ChannelBoard and zero opens a
        /// ChannelResource; either way the object's local Handle is returned, and later calls such
        /// as Dial, SetHook and CloseGCPort take it back.
        /// </summary>
        public static int OpenGCPort(string portname, int board, string protocol)
        {
            if (protocol != "SIP")
            {
                Log("HmpInterface::OpenGCPort - Protocol was not SIP!");
                return -1;
            }

            if (board != 0)
            {
                ChannelBoard c = new ChannelBoard(portname);
                Log("HmpInterface::OpenGCPort - Completed For Board {0} - Returning {1}", portname, c.Handle);
                return c.Handle;
            }
            else
            {
                ChannelResource c = new ChannelResource(portname);
                Log("HmpInterface::OpenGCPort - Completed For Port {0} - Returning {1}", portname, c.Handle);
                return c.Handle;
            }
        }

        /// <summary>
        /// Same board/port split as OpenGCPort, but with voice objects. Only the board branch logs
        /// its result. The returned Handle is what CloseVoicePort and the play and record methods
        /// expect.
        /// </summary>
        public static int OpenVoicePort(string portname, int board, int perfectcall)
        {
            // Ignores perfectcall i.e. doesn't control whether perfectcall stuff is enabled/disabled.
            if (board != 0)
            {
                VoiceBoard v = new VoiceBoard(portname);
                Log("HmpInterface::OpenVoicePort - Completed For Board {0} - Returning {1}", portname, v.Handle);
                return v.Handle;
            }
            else
            {
                VoiceResource v = new VoiceResource(portname);
                return v.Handle;
            }
        }

        /// <summary>
        /// Resolves both local handles, sending fax types through FaxResource.FindFax and all
        /// others through Device.FromHandle, then sends the server-side handles. It returns 0 on
        /// every path that gets that far. A lookup that gives null makes the HmpElementsHandle read
        /// throw NullReferenceException, and a reply that is not MOkReply throws
        /// InvalidCastException.
        /// </summary>
        public static int Route(cti.RouteEnum route, int dev1, cti.DevType type1, int dev2, cti.DevType type2)
        {
            Device d1 = null;
            Device d2 = null;

            if (type1 == cti.DevType.SC_FAX)
            {
                d1 = FaxResource.FindFax(dev1);
            }
            else
            {
                d1 = Device.FromHandle(dev1);
            }

            if (type2 == cti.DevType.SC_FAX)
            {
                d2 = FaxResource.FindFax(dev2);
            }
            else
            {
                d2 = Device.FromHandle(dev2);
            }

            // DOROUTE sends a full route between the two devices. Any other value of route
            // sends a single unroute that lists both server handles.
            if (route == cti.RouteEnum.DOROUTE)
            {
                MRouteInvoke routeMsg = new MRouteInvoke();

                routeMsg.Handle1 = d1.HmpElementsHandle;
                routeMsg.Handle2 = d2.HmpElementsHandle;
                routeMsg.RouteFull = true;

                // SendMessageAsync hands back the reply object, so this line has the server's
                // answer before Route returns. The cast enforces that the answer is an MOkReply.
                MOkReply ok = (MOkReply)ClientConnection.SendMessageAsync(routeMsg);
            }
            else
            {
                MUnrouteInvoke unrouteMsg = new MUnrouteInvoke();
                // An unroute carries a list of handles rather than a pair: two entries here, and
                // one in HalfRoute's unroute branch.
                unrouteMsg.Handles = new int[2];
                unrouteMsg.Handles[0] = d1.HmpElementsHandle;
                unrouteMsg.Handles[1] = d2.HmpElementsHandle;

                MOkReply ok = (MOkReply)ClientConnection.SendMessageAsync(unrouteMsg);
            }

            return 0;
        }

        /// <summary>
        /// DOROUTE sends a half route (RouteFull false) from dev1 toward timeslot; any other route
        /// value unroutes dev1 alone. Timeslot values 0 through 49999 are treated as local device
        /// handles and converted to server handles. Any other value, such as 50000 or -1, goes into
        /// Handle2 unchanged.
        /// </summary>
        public static int HalfRoute(cti.RouteEnum route, int dev1, cti.DevType type1, int timeslot)
        {
            if (route == cti.RouteEnum.DOROUTE)
            {
                Device d1 = null;
                if (type1 == cti.DevType.SC_FAX)
                {
                    d1 = FaxResource.FindFax(dev1);
                }
                else
                {
                    d1 = Device.FromHandle(dev1);
                }
                Device d2 = null;
                if ((timeslot >= 0) && (timeslot < 50000))
                {
                    d2 = Device.FromHandle(timeslot);
                }

                MRouteInvoke routeMsg = new MRouteInvoke();

                routeMsg.Handle1 = d1.HmpElementsHandle;
                // Repeats the range test, so d2 (still null outside the range) is only
                // dereferenced when it was looked up.
                if ((timeslot >= 0) && (timeslot < 50000))
                {
                    routeMsg.Handle2 = d2.HmpElementsHandle;
                }
                else
                {
                    routeMsg.Handle2 = timeslot;
                }
                routeMsg.RouteFull = false;

                MOkReply ok = (MOkReply)ClientConnection.SendMessageAsync(routeMsg);
            }
            else
            {
                Device d1 = null;
                if (type1 == cti.DevType.SC_FAX)
                {
                    d1 = FaxResource.FindFax(dev1);
                }
                else
                {
                    d1 = Device.FromHandle(dev1);
                }

                MUnrouteInvoke unrouteMsg = new MUnrouteInvoke();
                unrouteMsg.Handles = new int[1];
                unrouteMsg.Handles[0] = d1.HmpElementsHandle;

                MOkReply ok = (MOkReply)ClientConnection.SendMessageAsync(unrouteMsg);
            }

            return 0;
        }

        // For transparent routing
        public static int GetTimeSlot(int dev1, cti.DevType type1)
        {
            // The time slot handed out is the device handle itself. When HalfRoute later gets it
            // back and it lies in 0 through 49999, it is looked up again as a device.
            Device d1 = Device.FromHandle(dev1);
            return dev1;
        }

        /// <summary>
        /// Returns -1 and logs for an unknown channel handle. Otherwise it assigns the channel's
        /// CallBack, replacing whatever was set before, and returns 0.
        /// </summary>
        public static int SetCallBack(int dev, CallBack newcall)
        {
            ChannelResource cr = ChannelResource.FromHandle(dev);
            if (null == cr)
            {
                Log("HmpInterface::SetCallBack - Invalid device handle.");
                return -1;
            }

            cr.CallBack = newcall;
            return 0;
        }

        /// <summary>
        /// All three statistics callbacks are assigned together, each overwritten by the value
        /// passed, null included. An unknown handle changes nothing and returns -1.
        /// </summary>
        public static int SetStatsCallBacks(int dev, OnDial onDial, OnDialComplete onDialComplete, OnSetHook onSetHook)
        {
            ChannelResource cr = ChannelResource.FromHandle(dev);
            if (null == cr)
            {
                Log("HmpInterface::SetStatsCallBacks - Invalid device handle.");
                return -1;
            }

            cr.OnDial = onDial;
            cr.OnDialComplete = onDialComplete;
            cr.OnSetHook = onSetHook;
            return 0;
        }

        /// <summary>
        /// Same lookup and -1 rule as SetCallBack, for the hangup callback only.
        /// </summary>
        public static int SetHangupCallBack(int dev, HangUp hangup)
        {
            ChannelResource cr = ChannelResource.FromHandle(dev);

            if (null == cr)
            {
                Log("HmpInterface::SetHangupCallBack - Invalid device handle.");
                return -1;
            }

            cr.Hangup = hangup;
            return 0;
        }

        /// <summary>
        /// Shorthand for the overload below with cause code 0.
        /// </summary>
        public static int SetHook(int chdev, cti.HookState hook)
        {
            return SetHook(chdev, hook, 0);
        }

        /// <summary>
        /// Has no null check, so an unknown handle throws NullReferenceException instead of
        /// returning -1. The value returned is ChannelResource.SetHook's own code.
        /// </summary>
        public static int SetHook(int chdev, cti.HookState hook, int causeCode)
        {
            ChannelResource cr = ChannelResource.FromHandle(chdev);

            int ok = cr.SetHook(hook, causeCode);

            return ok;
        }

        public static int WaitForRing(int chdev, int NumRings, int Timeout)
        {
            // Shoudln't be required for SIP.
            return 0;
        }

        /// <summary>
        /// A handle may name either a port or a board, so the port lookup runs first and the board
        /// lookup only when it gives null. The method returns -1 only when both miss. Only the
        /// board path logs completion.
        /// </summary>
        public static int CloseVoicePort(int chdev)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);
            if (null == resource)
            {
                VoiceBoard board = VoiceBoard.FromHandle(chdev);
                if (null == board)
                {
                    Log("HmpInterface::CloseVoicePort - Invalid device handle.");
                    return -1;  // Failure
                }
                board.Close();
                Log("HmpInterface::CloseVoicePort Complete");
                return 0;
            }

            resource.Close();
            return 0;
        }

        /// <summary>
        /// Same port-then-board order as CloseVoicePort, using the channel-side types.
        /// </summary>
        public static int CloseGCPort(int chdev)
        {
            ChannelResource resource = ChannelResource.FromHandle(chdev);
            if (null == resource)
            {
                ChannelBoard board = ChannelBoard.FromHandle(chdev);
                if (null == board)
                {
                    Log("HmpInterface::CloseGCPort - Invalid device handle.");
                    return -1;  // Failure
                }
                board.Close();
                Log("HmpInterface::CloseGCPort Complete");
                return 0;
            }

            resource.Close();
            return 0;
        }

        /// <summary>
        /// Interlocked makes each concurrent caller get a distinct value. The sequence runs 1, 2, 3
        /// and so on, and wraps to int.MinValue after int.MaxValue.
        /// </summary>
        public static int GetCallNumber()
        {
            return Interlocked.Increment(ref CallNumber);
        }

        public static int GetCapResult(int chdev, string fieldp)
        {
            return 0;
        }
        /// <summary>
        /// Copies the channel's single last cause into both pairs: cause and gc get LastCauseCode,
        /// while causeMessage and gcMessage get LastCauseCodeText.
        /// </summary>
        public static int GetLastCauseCodes(int chdev, ref int cause, ref string causeMessage, ref int gc, ref string gcMessage, ref int dropError)
        {
            // Set before the lookup, so dropError is already 0 even when the lookup or a property
            // read then throws.
            dropError = 0;
            ChannelResource resource = ChannelResource.FromHandle(chdev);

            gc = cause = resource.LastCauseCode;
            gcMessage = causeMessage = resource.LastCauseCodeText;

            return 0;
        }

        /// <summary>
        /// Gives only the cause text. There is no null check, so an unknown handle throws.
        /// </summary>
        public static int GetLastCauseValue(int chdev, ref string message)
        {
            ChannelResource resource = ChannelResource.FromHandle(chdev);

            message = resource.LastCauseCodeText;
            return 0;
        }

        public static int SetStatistic(cti.StatCommand command, int chdev, string str)
        {
            return 0;
        }

        public static int SetDialOption(string dialoption)
        {
            return 0;
        }

        /// <summary>
        /// Maps handles from FileOpen to full paths. Every VAP branch of the play methods reads it
        /// under a lock on the dictionary itself. Because the field is internal, code elsewhere in
        /// the assembly that touches it needs the same lock to stay consistent with these readers.
        /// </summary>
        internal static Dictionary<int, string> _OpenFiles = new Dictionary<int, string>();
        /// <summary>
        /// Holds the last handle given out. Interlocked.Increment makes the first handle 1.
        /// </summary>
        private static int _NextFileHandle = 0;

        /// <summary>
        /// Opens nothing on disk. It records the full path and returns a new handle, so a missing
        /// file only shows up when something plays from it. A relative path is resolved against the
        /// current directory at the moment of this call.
        /// </summary>
        public static int FileOpen(string filep, cti.FileFlags flags)
        {
            // We don't actually do anything with the file flags.
            FileInfo fi = new FileInfo(filep);
            int handle = Interlocked.Increment(ref _NextFileHandle);
            lock (_OpenFiles)
            {
                _OpenFiles.Add(handle, fi.FullName);
            }
            Log("HmpInterface::FileOpen - {0} returns {1}", fi.FullName, handle);
            return handle;
        }

        /// <summary>
        /// Always returns 0. An unknown or already closed handle is simply not found by Remove.
        /// </summary>
        public static int FileClose(int handle)
        {
            Log("HmpInterface::FileClose - handle {0}", handle);
            lock (_OpenFiles)
            {
                try
                {
                    _OpenFiles.Remove(handle);
                }
                catch
                { }
            }
            return 0;
        }

        /// <summary>
        /// Chooses by the runtime type of the device: a ChannelResource dials with the originating
        /// number, and a VoiceResource dials without it. An unknown handle or any other device type
        /// logs and returns CR_ERROR.
        /// </summary>
        public static cti.DialResult Dial(int chdev, string dialstr, int call_progress, decimal maxtime, string originating_phone_number)
        {
            cti.DialResult result = cti.DialResult.CR_ERROR;

            Device device = Device.FromHandle(chdev);
            if (null == device)
            {
                Log("HmpInterface::Dial - Handle Lookup Failed.");
                return result;
            }

            ChannelResource channel = device as ChannelResource;
            if (null != channel)
            {
                result = channel.Dial(dialstr, call_progress, maxtime, originating_phone_number);
            }
            else
            {
                VoiceResource v = device as VoiceResource;
                if (null == v)
                {
                    Log("HmpInterface::Dial - Unknown Device Type for Command.");
                    return result;
                }
                result = v.Dial(dialstr, call_progress, maxtime);
            }

            return result;
        }

        /// <summary>
        /// Has no null check, so an unknown channel handle throws. The value returned is whatever
        /// the channel's IsHangUp gives.
        /// </summary>
        public static int IsHangUp(int chdev)
        {
            ChannelResource resource = ChannelResource.FromHandle(chdev);

            int ok = resource.IsHangUp();

            return ok;
        }

        /// <summary>
        /// Looks the handle up as a VoiceResource. There is no null check, so a channel or board
        /// handle throws here.
        /// </summary>
        public static int StopChannel(int dev)
        {
            VoiceResource resource = VoiceResource.FromHandle(dev);

            int ok = resource.StopChannel();

            return ok;
        }

        /// <summary>
        /// Maps each supported CTI voice format to a container and codec pair. The raw formats
        /// yield DataFormat.Raw and the wave formats DataFormat.Wave, with WAV leaving codec
        /// detection to Codec.Automatic. For example, Kbps64 gives Raw with 8 kHz 8-bit PCM, while
        /// Wave8 gives the same codec inside a Wave container. Any other format throws
        /// ApplicationException before anything is played or recorded.
        /// </summary>
        public static void ConvertVoiceFormat(cti.VoiceFormat voiceFormat, out DataFormat dataFormat, out Codec codec)
        {
            switch (voiceFormat)
            {
                case cti.VoiceFormat.WAV:
                    dataFormat = DataFormat.Wave;
                    codec = Codec.Automatic;
                    break;

                case cti.VoiceFormat.Kbps24:
                    dataFormat = DataFormat.Raw;
                    codec = Codec.DIALOGIC_ADPCM_6Khz_4Bit;
                    break;

                case cti.VoiceFormat.Kbps32:
                    dataFormat = DataFormat.Raw;
                    codec = Codec.DIALOGIC_ADPCM_8Khz_4Bit;
                    break;

                case cti.VoiceFormat.Kbps64:
                    dataFormat = DataFormat.Raw;
                    codec = Codec.PCM_8Khz_8Bit;
                    break;

                case cti.VoiceFormat.Vox8Mulaw:
                    dataFormat = DataFormat.Raw;
                    codec = Codec.MULAW_8Khz_8Bit;
                    break;

                case cti.VoiceFormat.Wave11:
                    dataFormat = DataFormat.Wave;
                    codec = Codec.PCM_11Khz_8Bit;
                    break;

                case cti.VoiceFormat.Wave8:
                    dataFormat = DataFormat.Wave;
                    codec = Codec.PCM_8Khz_8Bit;
                    break;

                case cti.VoiceFormat.Wave8Mulaw:
                    dataFormat = DataFormat.Wave;
                    codec = Codec.MULAW_8Khz_8Bit;
                    break;

                case cti.VoiceFormat.Wave8Alaw:
                    dataFormat = DataFormat.Wave;
                    codec = Codec.ALAW_8Khz_8Bit;
                    break;

                case cti.VoiceFormat.TrueSpeech:
                    dataFormat = DataFormat.Raw;
                    codec = Codec.TRUESPEECH_8Khz;
                    break;

                default:
                    throw new ApplicationException("HmpElements only supports WAV, Kbps24, Kbps32, Kbps64, Vox8Mulaw, Wave11, Wave8, Wave8Mulaw, Wave8ALaw and G729 voice formats.");
            }
        }

        /// <summary>
        /// Converts the format once and lets PlayEx do the work, so an unsupported format throws
        /// before the handle is even looked up.
        /// </summary>
        public static cti.TermCode Play(int chdev, cti.Source source, cti.VoiceFormat voice_format, string FileName, int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer, string error_file)
        {
            DataFormat dataFormat;
            Codec codec;

            ConvertVoiceFormat(voice_format, out dataFormat, out codec);

            return PlayEx(chdev, source, dataFormat, codec, FileName, Fhandle, prompt_to_play, digmask, ClearDigitBuffer);
        }

        /// <summary>
        /// VAP sources take their path from _OpenFiles by Fhandle and throw for an unknown handle.
        /// FILE and UIO both play FileName and differ only in the last flag passed to
        /// VoiceResource.Play: false for FILE, true for UIO. Every other source throws
        /// ApplicationException.
        /// </summary>
        public static cti.TermCode PlayEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, string FileName, int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer)
        {
            cti.TermCode result = cti.TermCode.TM_ERROR;
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            string realFilename = "";
            switch (source)
            {
                case cti.Source.CTI_VAP:
                    // The lock covers only the lookup. The path is copied out, so a FileClose
                    // during playback does not change which file is being played.
                    lock (_OpenFiles)
                    {
                        if (!_OpenFiles.TryGetValue(Fhandle, out realFilename))
                        {
                            throw new ApplicationException("Unable to use filehandle: " + Fhandle);
                        }
                    }
                    // The stored path is already a full name from FileOpen, so this yields the
                    // same path again.
                    FileInfo fi = new FileInfo(realFilename);
                    result = resource.PlayVap(dataFormat, codec, fi.FullName, prompt_to_play, digmask, ClearDigitBuffer);
                    break;

                case cti.Source.CTI_FILE:
                    result = resource.Play(dataFormat, codec, FileName, digmask, ClearDigitBuffer, false);
                    break;

                case cti.Source.CTI_UIO:
                    result = resource.Play(dataFormat, codec, FileName, digmask, ClearDigitBuffer, true);
                    break;

                default:
                    throw new ApplicationException("HmpInterface::PlayEx() only supports CTI_FILE, CTI_VAP and CTI_MEMORY sources.");
            }
            return result;
        }

        /// <summary>
        /// A buffer variant in which CTI_MEMORY hands the bytes straight to VoiceResource.Play
        /// without a temporary file. VAP works as in PlayEx; every other source throws.
        /// </summary>
        public static cti.TermCode PlayExOld(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, byte[] buffer, int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer)
        {
            cti.TermCode result = cti.TermCode.TM_ERROR;
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            string realFilename = "";
            switch (source)
            {
                case cti.Source.CTI_VAP:
                    lock (_OpenFiles)
                    {
                        if (!_OpenFiles.TryGetValue(Fhandle, out realFilename))
                        {
                            throw new ApplicationException("Unable to use filehandle: " + Fhandle);
                        }
                    }
                    FileInfo fi = new FileInfo(realFilename);
                    result = resource.PlayVap(dataFormat, codec, fi.FullName, prompt_to_play, digmask, ClearDigitBuffer);
                    break;

                case cti.Source.CTI_MEMORY:
                    result = resource.Play(dataFormat, codec, buffer, digmask, ClearDigitBuffer);
                    break;

                default:
                    throw new ApplicationException("HmpInterface::PlayEx() only supports CTI_FILE, CTI_VAP and CTI_MEMORY sources.");
            }
            return result;
        }

        /// <summary>
        /// Accepts only VAP sources. The converted format, the path for Fhandle, and the text in
        /// str with its spoken format all go to VoiceResource.PlayNumber. An unsupported voice
        /// format throws before the source is checked.
        /// </summary>
        public static cti.TermCode PlayNumber(int chdev, cti.Source source, cti.VoiceFormat voice_format, string MemPtr, int Fhandle, string str, string format_spoken, string TermDigits, int ClearDigitBuffer, string error_file)
        {
            cti.TermCode result = cti.TermCode.TM_ERROR;

            DataFormat dataFormat;
            Codec codec;
            ConvertVoiceFormat(voice_format, out dataFormat, out codec);

            VoiceResource resource = VoiceResource.FromHandle(chdev);

            string realFilename = "";
            switch (source)
            {
                case cti.Source.CTI_VAP:
                    lock (_OpenFiles)
                    {
                        if (!_OpenFiles.TryGetValue(Fhandle, out realFilename))
                        {
                            throw new ApplicationException("Unable to use filehandle: " + Fhandle);
                        }
                    }
                    result = resource.PlayNumber(dataFormat, codec, realFilename, str, format_spoken, TermDigits, ClearDigitBuffer);
                    break;

                default:
                    throw new ApplicationException("HmpInterface::PlayNumber() only supports CTI_VAP sources.");
            }

            return result;
        }

        /// <summary>
        /// Copies the called number, calling number and caller name that the channel holds into the
        /// ref arguments. There is no null check.
        /// </summary>
        public static int ISDN_DNIS_ANI_EX(int chdev, ref string dnis, ref string ani, ref string name)
        {
            // Called from WorkerThread Start for ChannelResource Workers
            ChannelResource resource = ChannelResource.FromHandle(chdev);

            dnis = resource.m_Dnis;
            ani = resource.m_Ani;
            name = resource.m_CallerIdName;

            return 0;
        }

        /// <summary>
        /// Hands the callback to the VoiceResource and always returns 0 when the lookup succeeds.
        /// </summary>
        public static int SetDigitCallBack(int dev, OnDigitEvent digitEvent)
        {
            VoiceResource resource = VoiceResource.FromHandle(dev);
            resource.SetDigitCallBack(digitEvent);
            return 0;

        }

        /// <summary>
        /// Passes every limit and flag unchanged to VoiceResource.GetDigits. Digits collected come
        /// back through buffer, and the termination reason comes back as the result.
        /// </summary>
        public static cti.TermCode GetDigits(int chdev, int MaxDigits, decimal MaxTime, decimal IDDTimeout, string TermDigits, ref string buffer, int ClearDigitBuffer, bool InterDigitTimeoutStartsAfterFirstDigit)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            cti.TermCode result = resource.GetDigits(MaxDigits, MaxTime, IDDTimeout, TermDigits, ref buffer, ClearDigitBuffer, InterDigitTimeoutStartsAfterFirstDigit);

            return result;
        }

        /// <summary>
        /// Uses a fixed overall limit of 300, in whatever units VoiceResource.GetSilence uses;
        /// GetSilenceEx lets the caller choose that limit.
        /// </summary>
        public static cti.TermCode GetSilence(int chdev, decimal timeout)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            cti.TermCode result = resource.GetSilence(timeout, new decimal(300)/*maxtime*/);

            return result;
        }
        public static cti.TermCode GetSilenceEx(int chdev, decimal timeout, decimal maxtime)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            cti.TermCode result = resource.GetSilence(timeout, maxtime);

            return result;
        }


        /// <summary>
        /// Converts the format, then rejects any codec outside the list the recorder accepts; the
        /// list covers each codec that ConvertVoiceFormat can return. The int MaxTime widens to
        /// decimal for RecordEx, so 30 becomes 30m.
        /// </summary>
        public static cti.TermCode Record(int chdev, cti.Source source, cti.VoiceFormat voice_format, string FileName, int Fhandle, int prompt, int MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, string error_file, ref int bytes_recorded, ref int talk_time)
        {
            DataFormat dataFormat;
            Codec codec;

            ConvertVoiceFormat(voice_format, out dataFormat, out codec);

            // A codec outside these cases throws ApplicationException before the recording device
            // is looked up.
            switch (codec)
            {
                case Codec.Automatic:
                case Codec.ALAW_8Khz_8Bit:
                case Codec.MULAW_8Khz_8Bit:
                case Codec.PCM_8Khz_8Bit:
                case Codec.PCM_8Khz_16Bit:
                case Codec.PCM_11Khz_8Bit:
                case Codec.DIALOGIC_ADPCM_6Khz_4Bit:
                case Codec.DIALOGIC_ADPCM_8Khz_4Bit:
                case Codec.TRUESPEECH_8Khz:
                    break;

                default:
                    throw new ApplicationException("HmpElements only supports WAV, Kbps24, Kbps32, Kbps64, Vox8Mulaw, Wave11, Wave8, Wave8Mulaw, Wave8ALaw and G729 voice formats.");
            }

            return RecordEx(chdev, source, dataFormat, codec, FileName, Fhandle, prompt, MaxTime, MaxSilence, digmask, ClearDigitBuffer, beep, ref bytes_recorded, ref talk_time);
        }

        /// <summary>
        /// Records only for CTI_FILE, writing to FileName; any other source throws. bytes_recorded
        /// and talk_time are filled in by VoiceResource.Record.
        /// </summary>
        public static cti.TermCode RecordEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, string FileName, int Fhandle, int prompt, decimal MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            cti.TermCode result = cti.TermCode.TM_ERROR;

            switch (source)
            {
                case cti.Source.CTI_FILE:
                    result = resource.Record(dataFormat, codec, FileName, MaxTime, MaxSilence, digmask, ClearDigitBuffer, beep, ref bytes_recorded, ref talk_time);
                    break;

                default:
                    throw new ApplicationException("HmpInterface::RecordEx() only supports CTI_FILE");
            }

            return result;
        }

        /// <summary>
        /// Passes both frequencies, both amplitudes and the duration unchanged. TermDigits and the
        /// clear flag decide early termination inside VoiceResource.PlayTone.
        /// </summary>
        public static cti.TermCode PlayTone(int chdev, int freq1, int freq2, int amp1, int amp2, int duration, string TermDigits, int ClearDigitsBuffer)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            cti.TermCode result = resource.PlayTone(freq1, freq2, amp1, amp2, duration, TermDigits, ClearDigitsBuffer);

            return result;
        }

        public static int ClearDigitBuffer(int chdev)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            return resource.ClearDigitBuffer();
        }

        /// <summary>
        /// Accepts only VAP sources: the characters in str are spoken from the VAP file mapped to
        /// Fhandle, and an unknown file handle throws.
        /// </summary>
        public static cti.TermCode PlayChars(int chdev, cti.Source source, cti.VoiceFormat voice_format, string MemPtr, int Fhandle, string str, string TermDigits, int ClearDigitBuffer, string error_file)
        {
            cti.TermCode result = cti.TermCode.TM_ERROR;

            DataFormat dataFormat;
            Codec codec;
            ConvertVoiceFormat(voice_format, out dataFormat, out codec);

            VoiceResource resource = VoiceResource.FromHandle(chdev);

            string realFilename = "";
            switch (source)
            {
                case cti.Source.CTI_VAP:
                    lock (_OpenFiles)
                    {
                        if (!_OpenFiles.TryGetValue(Fhandle, out realFilename))
                        {
                            throw new ApplicationException("Unable to use filehandle: " + Fhandle);
                        }
                    }
                    result = resource.PlayChars(dataFormat, codec, realFilename, str, TermDigits, ClearDigitBuffer);
                    break;

                default:
                    throw new ApplicationException("HmpInterface::PlayChars() only supports CTI_VAP sources.");
            }

            return result;
        }

        /// <summary>
        /// str must start with eight digits in year, month, day order: characters 0 to 3 are the
        /// year, 4 and 5 the month, and 6 and 7 the day. Anything after the eighth character is
        /// ignored. Fewer than eight characters throws ArgumentOutOfRangeException from Substring,
        /// non-digits throw FormatException from int.Parse, and an impossible month or day throws
        /// ArgumentOutOfRangeException from the DateTime constructor.
        /// </summary>
        public static cti.TermCode PlayDate(int chdev, cti.Source source, cti.VoiceFormat voice_format, string MemPtr, int Fhandle, string str, string TermDigits, int ClearDigitBuffer, string error_file)
        {
            cti.TermCode result = cti.TermCode.TM_ERROR;

            DataFormat dataFormat;
            Codec codec;
            ConvertVoiceFormat(voice_format, out dataFormat, out codec);

            VoiceResource resource = VoiceResource.FromHandle(chdev);

            string realFilename = "";
            switch (source)
            {
                case cti.Source.CTI_VAP:
                    lock (_OpenFiles)
                    {
                        if (!_OpenFiles.TryGetValue(Fhandle, out realFilename))
                        {
                            throw new ApplicationException("Unable to use filehandle: " + Fhandle);
                        }
                    }
                    // The date is taken apart by fixed positions, not by separators, so a string
                    // with dashes or slashes fails to parse.
                    string svalue = str.Substring(0, 4);
                    string mvalue = str.Substring(4, 2);
                    string dvalue = str.Substring(6, 2);
                    DateTime date = new DateTime(int.Parse(svalue), int.Parse(mvalue), int.Parse(dvalue));
                    result = resource.PlayDate(dataFormat, codec, realFilename, date, TermDigits, ClearDigitBuffer);
                    break;

                default:
                    throw new ApplicationException("HmpInterface::PlayDate() only supports CTI_VAP sources.");
            }

            return result;
        }

        /// <summary>
        /// This overload takes a Codec directly and always plays with DataFormat.Vap rather than a
        /// converted format. The date string is parsed exactly as in the overload above.
        /// </summary>
        public static cti.TermCode PlayDate(int chdev, cti.Source source, Codec codec, string MemPtr, int Fhandle, string str, string TermDigits, int ClearDigitBuffer, string error_file)
        {
            cti.TermCode result = cti.TermCode.TM_ERROR;
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            string realFilename = "";
            switch (source)
            {
                case cti.Source.CTI_VAP:
                    lock (_OpenFiles)
                    {
                        if (!_OpenFiles.TryGetValue(Fhandle, out realFilename))
                        {
                            throw new ApplicationException("Unable to use filehandle: " + Fhandle);
                        }
                    }
                    string svalue = str.Substring(0, 4);
                    string mvalue = str.Substring(4, 2);
                    string dvalue = str.Substring(6, 2);
                    DateTime date = new DateTime(int.Parse(svalue), int.Parse(mvalue), int.Parse(dvalue));
                    result = resource.PlayDate(DataFormat.Vap, codec, realFilename, date, TermDigits, ClearDigitBuffer);
                    break;

                default:
                    throw new ApplicationException("HmpInterface::PlayDate() only supports CTI_VAP sources.");
            }

            return result;
        }

        /// <summary>
        /// Accepts only VAP sources; str goes to VoiceResource.PlayOrdinal as it stands, with no
        /// parsing here.
        /// </summary>
        public static cti.TermCode PlayOrdinal(int chdev, cti.Source source, cti.VoiceFormat voice_format, string MemPtr, int Fhandle, string str, string TermDigits, int ClearDigitBuffer, string error_file)
        {
            cti.TermCode result = cti.TermCode.TM_ERROR;

            DataFormat dataFormat;
            Codec codec;
            ConvertVoiceFormat(voice_format, out dataFormat, out codec);

            VoiceResource resource = VoiceResource.FromHandle(chdev);

            string realFilename = "";
            switch (source)
            {
                case cti.Source.CTI_VAP:
                    lock (_OpenFiles)
                    {
                        if (!_OpenFiles.TryGetValue(Fhandle, out realFilename))
                        {
                            throw new ApplicationException("Unable to use filehandle: " + Fhandle);
                        }
                    }
                    result = resource.PlayOrdinal(dataFormat, codec, realFilename, str, TermDigits, ClearDigitBuffer);
                    break;

                default:
                    throw new ApplicationException("HmpInterface::PlayDate() only supports CTI_VAP sources.");
            }

            return result;
        }

        /// <summary>
        /// Accepts only VAP sources; str goes unparsed to VoiceResource.PlayTime, which decides how
        /// to read it.
        /// </summary>
        public static cti.TermCode PlayTime(int chdev, cti.Source source, cti.VoiceFormat voice_format, string MemPtr, int Fhandle, string str, string TermDigits, int ClearDigitBuffer, string error_file)
        {
            cti.TermCode result = cti.TermCode.TM_ERROR;

            DataFormat dataFormat;
            Codec codec;
            ConvertVoiceFormat(voice_format, out dataFormat, out codec);

            VoiceResource resource = VoiceResource.FromHandle(chdev);

            string realFilename = "";
            switch (source)
            {
                case cti.Source.CTI_VAP:
                    lock (_OpenFiles)
                    {
                        if (!_OpenFiles.TryGetValue(Fhandle, out realFilename))
                        {
                            throw new ApplicationException("Unable to use filehandle: " + Fhandle);
                        }
                    }
                    result = resource.PlayTime(dataFormat, codec, realFilename, str, TermDigits, ClearDigitBuffer);
                    break;

                default:
                    throw new ApplicationException("HmpInterface::PlayDate() only supports CTI_VAP sources.");
            }

            return result;
        }

        /// <summary>
        /// Has no null check. The count comes from VoiceResource.DigitBufferCount.
        /// </summary>
        public static int DigitBufferCount(int chdev)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            return resource.DigitBufferCount();
        }

        /// <summary>
        /// Returns 0 whenever WaveUtility.Append returns; if Append throws, the exception reaches
        /// the caller instead.
        /// </summary>
        public static int AppendToWave(string fileToAppendTo, string fileToAppend)
        {
            WaveUtility.Append(fileToAppendTo, fileToAppend);

            return 0;
        }

        /// <summary>
        /// Holds the shared helper process. It is set when a process is started or adopted, and
        /// cleared to null by TTSProcess_Exited when a process started here exits.
        /// </summary>
        public static Process TTSProcess;
        /// <summary>
        /// Serializes the check-and-start in CommandLineTTS, so concurrent callers cannot both
        /// decide to start a helper.
        /// </summary>
        private static object TTSSyncVar = new object();

        /// <summary>
        /// CommandLineTTS() will start up the HmpElementsTTS.exe process if it hasn't been already, and then send it a command to convert a particular string to speech and save it in a wave file.
        /// </summary>
        /// <param name="deviceName">The board/port this was called from.  Used for logging purposes.</param>
        /// <param name="fileName">The filename to save the output as.</param>
        /// <param name="text">The text to speak.</param>
        /// <param name="voice">The Voice to use.  Leave blank or null to use the system default.</param>
        /// <returns>Success or failure of this operation.</returns>
        static public bool CommandLineTTS(string deviceName, string fileName, string text, string voice)
        {
            
            Log("Calling Command LineTTS");
            // Only the process check and start are locked. The command is sent after the lock is
            // released, so several commands can be in flight at once.
            lock (TTSSyncVar)
            {
                if (TTSProcess == null || TTSProcess.HasExited)
                {
                    if (TTSProcess == null)
                    {
                        Log("TTS Process is null");
                    }
                    if (TTSProcess != null && TTSProcess.HasExited)
                    {
                        Log("TTS process has exited");
                    }
                    // need to start it.
                    Process[] processlist = Process.GetProcessesByName("HmpElementsTTS.exe");
                    foreach (Process item in processlist)
                    {
                        Log("Process ID: {0}", item.Id);
                    }

                    // A helper that is already running is reused rather than started a second
                    // time, and the first one in the list is taken.
                    if (processlist.Length > 0)
                    {
                        // Was already started and was allowed to continue.
                        Log("TTS Process exists in memory!");
                        // An adopted process gets no Exited handler, so nothing clears the field
                        // when it exits. The HasExited test above covers that case on the next
                        // call.
                        TTSProcess = processlist[0];
                    }
                    else
                    {
                        // The helper gets four arguments: the configured IP and port, then the
                        // same IP and the port plus one. A port of 7000 gives the IP, 7000, the IP
                        // again, and 7001.
                        string ipPort = string.Format("{0} {1} {2} {3}", Settings.Default.TTSIp, Settings.Default.TTSPort, Settings.Default.TTSIp, Settings.Default.TTSPort + 1);
                        ProcessStartInfo pi = new ProcessStartInfo("HmpElementsTTS.exe", ipPort);
                        pi.WindowStyle = ProcessWindowStyle.Hidden;
                        // With UseShellExecute false the executable is started directly rather
                        // than through the shell.
                        pi.UseShellExecute = false;
                        Log("Opening HmpElementsTTS: {0}", ipPort);
                        TTSProcess = Process.Start(pi);
                        // Process.Exited is raised only when EnableRaisingEvents is true.
                        TTSProcess.EnableRaisingEvents = true;
                        TTSProcess.Exited += new EventHandler(TTSProcess_Exited);
                        Log("Started HmpElementsTTS: {0}. ProcessID: {1}", ipPort, TTSProcess.Id);
                        // Gives a freshly started helper half a second before the first command is
                        // sent; an adopted helper gets no wait.
                        Thread.Sleep(500);
                    }
                }
            } // lock

            // The command carries the file, text and voice. SendCommand's result is what the
            // method returns, while ReturnCode is only logged.
            TTSCommand cmd = new TTSCommand();
            cmd.Filename = fileName;
            cmd.Text = text;
            cmd.Voice = voice;

            Log("Sending Command Filename: {0} Text: {1} Voice: {2}", fileName, text, voice);
            bool result = cmd.SendCommand();
            Log("Returning: {0}", cmd.ReturnCode);
            return result;
        }

        /// <summary>
        /// called when a process started here exits.   Can't tell right now if it is supposed to stop or not
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void TTSProcess_Exited(object sender, EventArgs e)
        {
            // Exited events arrive on a thread-pool thread, outside TTSSyncVar. Clearing the field
            // makes the next CommandLineTTS look for or start a helper again.
            TTSProcess = null;
            Log("TTS Process Exited");
        }

        /// <summary>
        /// Returns SAPI voice descriptions separated by CRLF. If CTI32MicrosoftTts.dll is beside the
        /// application, Microsoft server voices are appended. A failure while listing them is
        /// logged and the SAPI list is kept.
        /// </summary>
        public static int GetVoices(out string szVoices)
        {
            // Starts empty, so with no voices at all the method returns an empty string along with
            // 0.
            szVoices = "";
            SpVoice tts = new SpVoice();
            ISpeechObjectTokens speechObjectTokens = tts.GetVoices(null, null);
            bool first = true;
            // The first flag keeps the list from starting with a separator: descriptions A, B and
            // C become A, CRLF, B, CRLF, C.
            foreach (SpObjectToken speechObjectToken in speechObjectTokens)
            {
                if (first)
                {
                    szVoices = speechObjectToken.GetDescription(0);
                    first = false;
                }
                else
                {
                    szVoices = szVoices + "\r\n" + speechObjectToken.GetDescription(0);
                }
            }

            // File.Exists checks the application domain's base directory, not the current
            // directory that the TTS output folders are relative to.
            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CTI32MicrosoftTts.dll")))
            {
                try
                {
                    List<string> MSVoices = MicrosoftTTSHelper.GetVoices();

                    foreach (string item in MSVoices)
                    {
                        // When SAPI gave no voices, the first server voice starts the string; each
                        // later one is appended after CRLF.
                        if (string.IsNullOrEmpty(szVoices) && MSVoices.Count > 0)
                        {
                            szVoices = item;
                        }
                        else
                        {
                            szVoices = szVoices + "\r\n" + item;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log("Exception ex: {0} StackTrace: {1}", ex.Message, ex.StackTrace);
                }
            }

            return 0;
        }

        /// <summary>
        /// Caches the result of UseCommandLineTTS: 0 means not yet checked, 1 means the helper is
        /// available and -1 means it is not. The field is public, so setting it back to 0 forces a
        /// new check.
        /// </summary>
        public static int HasCommandLineTTS = 0;
        /// <summary>
        /// Tells us whether to use the new fast won't block situation or not.
        /// </summary>
        /// <returns></returns>
        static public bool UseCommandLineTTS()
        {
            // Decides once and then answers from the cache. The helper is used only when
            // HmpElementsTTS.exe exists in the current directory and both a TTS IP and a positive
            // port are configured. A negative outcome is cached too, so adding the file or the
            // settings later has no effect until HasCommandLineTTS is reset to 0.
            switch (HasCommandLineTTS)
            {
                case 0:
                    {
                        if (File.Exists("HmpElementsTTS.exe"))
                        {
                            if (!string.IsNullOrEmpty(Settings.Default.TTSIp) && Settings.Default.TTSPort > 0)
                            {
                                HasCommandLineTTS = 1;
                                return true;
                            }
                            else
                            {
                                // Don't have the ip/port number configured to make TTS items
                                HasCommandLineTTS = -1;
                                return false;
                            }
                        }
                        else
                        {
                            // Don't have the command line app to make TTS items
                            HasCommandLineTTS = -1;
                            return false;
                        }
                    }
                case 1:
                    {
                        return true;
                    }
                default:
                    return false;
            } // switch HasCommandLineTTS
        }

        /// <summary>
        /// Synthesizes the text into a temporary wave file under a TTS folder in the current
        /// directory, plays it on the voice port, then deletes it. There are three producers: the
        /// command-line helper when UseCommandLineTTS is true, otherwise the server-speech helper
        /// when the configured voice contains the phrase tested below, otherwise SAPI.
        /// </summary>
        public static cti.TermCode PlayTTSW(int chdev, string TTSstr, string TermDigits, int ClearDigitBuffer)
        {
            // Method for Play Text to Speech
            cti.TermCode result = cti.TermCode.TM_ERROR;

            VoiceResource resource = VoiceResource.FromHandle(chdev);

            // CreateDirectory runs only when the folder is missing; later calls reuse it.
            if (!Directory.Exists("TTS"))
            {
                Directory.CreateDirectory("TTS");
            }

            DateTime now = DateTime.Now;
            bool UseMSSpeech = false;
            // The name is the device name plus a timestamp down to milliseconds, in the pattern
            // DEVICE-yyyyMMdd.HH.mm.ss.fffTTS.WAV, which keeps files from different devices apart.
            string outputFile = string.Format(@"TTS\{0}-{1}TTS.WAV", resource.DeviceName, now.ToString("yyyyMMdd.HH.mm.ss.fff"));

            if (UseCommandLineTTS())
            {
                bool ok = CommandLineTTS(resource.DeviceName, outputFile, TTSstr, Settings.Default.TtsDefaultVoice);
                if (!ok)
                {
                    return cti.TermCode.TM_ERROR;
                }
            }
            else
            {
                SpVoice tts = new SpVoice();
                string voice = Settings.Default.TtsDefaultVoice;
                // If no voice is configured, the default voice is used.
                if (voice != null && voice.Length > 0)
                {
                    // ToUpper makes the test case-insensitive, so any casing of the phrase selects
                    // the server-speech helper and skips the SAPI voice search.
                    if (voice.ToUpper().Contains("MICROSOFT SERVER SPEECH"))
                    {
                        UseMSSpeech = true;
                    }

                    if (!UseMSSpeech)
                    {
                        ISpeechObjectTokens speechCollection = tts.GetVoices(null, null);
                        // A token is chosen only on an exact, case-sensitive description match.
                        // With several matches the last one wins; with none, the SAPI default
                        // voice stays.
                        foreach (SpObjectToken token in speechCollection)
                        {
                            if (token.GetDescription(0) == voice)
                                tts.Voice = token;
                        }
                    }
                } // default voice

                if (!UseMSSpeech)
                {
                    // The format is set to 8 kHz mono mu-law before Open, so the written file
                    // matches the Codec.MULAW_8Khz_8Bit wave that Play below is told to expect.
                    SpFileStream spfilestream = new SpFileStream();
                    SpAudioFormat spaf = spfilestream.Format;
                    if (spaf != null)
                    {
                        spaf.Type = SpeechAudioFormatType.SAFTCCITT_uLaw_8kHzMono;
                    }

                    // SSFMCreateForWrite creates or overwrites outputFile, and false turns off
                    // SAPI events on the stream.
                    spfilestream.Open(outputFile, SpeechStreamFileMode.SSFMCreateForWrite, false);
                    tts.AudioOutputStream = spfilestream;

                    try
                    {
                        // SVSFIsXML makes SAPI parse TTSstr as speech markup, so tags in the text
                        // change how it is spoken, and angle brackets in plain text are read as
                        // markup too. WaitUntilDone(-1) blocks with no time limit until speaking
                        // into the file ends.
                        tts.Speak(TTSstr, SpeechVoiceSpeakFlags.SVSFIsXML);
                        tts.WaitUntilDone(-1);
                    }
                    finally
                    {
                        // Runs even when Speak throws, so the file handle is closed before Play or
                        // a later delete, and the COM voice object is released.
                        spfilestream.Close();
                        if (Marshal.IsComObject(tts))
                            Marshal.ReleaseComObject(tts);
                    } // try
                }
                else
                {
                    // Use Microsoft Server Speech; nothing is played when synthesis failed.
                    if (!MicrosoftTTSHelper.TextToSpeech(TTSstr, outputFile, voice))
                    {
                        return cti.TermCode.TM_ERROR;
                    }
                }
            }
            // All three producers end here. The file is always played as a wave of 8 kHz mu-law,
            // whichever producer wrote it.
            result = resource.Play(DataFormat.Wave, Codec.MULAW_8Khz_8Bit, outputFile, TermDigits, ClearDigitBuffer, false);
            try
            {
                // The delete runs only after Play returns, so a Play that throws leaves the file
                // behind. A failed delete is ignored and the play result is returned anyway.
                File.Delete(outputFile);
            }
            catch
            { }
            return result;
        }

        /// <summary>
        /// Like the overload above, a null or unknown Voice speaks with the default voice.
        /// </summary>
        public static cti.TermCode PlayTTSW(int chdev, string TTSstr, string TermDigits, int ClearDigitBuffer, string Voice)
        {
            // Method for Play Text to Speech
            cti.TermCode result = cti.TermCode.TM_ERROR;
            // Same flow as the overload above, but the voice comes from the argument instead of
            // the settings. A null Voice skips the server-speech test, and SAPI then keeps its
            // default voice because no description equals null.
            VoiceResource resource = VoiceResource.FromHandle(chdev);
            bool UseMSSpeech = false;

            if (!Directory.Exists("TTS"))
            {
                Directory.CreateDirectory("TTS");
            }

            DateTime now = DateTime.Now;
            string outputFile = string.Format(@"TTS\{0}-{1}TTS.WAV", resource.DeviceName, now.ToString("yyyyMMdd.HH.mm.ss.fff"));

            if (UseCommandLineTTS())
            {
                bool ok = CommandLineTTS(resource.DeviceName, outputFile, TTSstr, Voice);
                if (!ok)
                {
                    return cti.TermCode.TM_ERROR;
                }
            }
            else
            {


                // The null check comes first, so ToUpper is never called on a null voice name.
                if (Voice != null && Voice.ToUpper().Contains("MICROSOFT SERVER SPEECH"))
                {
                    UseMSSpeech = true;
                }

                if (!UseMSSpeech)
                {
                    SpVoice tts = new SpVoice();

                    ISpeechObjectTokens speechCollection = tts.GetVoices(null, null);
                    foreach (SpObjectToken token in speechCollection)
                    {
                        if (token.GetDescription(0) == Voice)
                            tts.Voice = token;
                    }

                    SpFileStream spfilestream = new SpFileStream();
                    SpAudioFormat spaf = spfilestream.Format;
                    if (spaf != null)
                    {
                        spaf.Type = SpeechAudioFormatType.SAFTCCITT_uLaw_8kHzMono;
                    }

                    spfilestream.Open(outputFile, SpeechStreamFileMode.SSFMCreateForWrite, false);
                    tts.AudioOutputStream = spfilestream;
                    try
                    {
                        tts.Speak(TTSstr, SpeechVoiceSpeakFlags.SVSFIsXML);
                        tts.WaitUntilDone(-1);
                    }
                    finally
                    {
                        spfilestream.Close();
                        if (Marshal.IsComObject(tts))
                            Marshal.ReleaseComObject(tts);
                    } // try
                }
                else
                {
                    // Logs the helper's result before acting on it, then returns TM_ERROR without
                    // playing when synthesis failed.
                    bool ret = false;
                    // Use the MS Server Speech
                    ret = MicrosoftTTSHelper.TextToSpeech(TTSstr, outputFile, Voice);
                    // Nothing is played when synthesis failed.
                    Log("Returned from MSSpeech: {0}", ret);
                    if (!ret)
                    {
                        return cti.TermCode.TM_ERROR;
                    }

                }
            }

            result = resource.Play(DataFormat.Wave, Codec.MULAW_8Khz_8Bit, outputFile, TermDigits, ClearDigitBuffer, false);
            try
            {
                File.Delete(outputFile);
            }
            catch
            { }

            return result;
        }

        /// <summary>
        /// Writes speech to outputFile and keeps the file there; nothing here deletes it. Returns 0
        /// on success and -1 when the command-line or server-speech helper fails, while exceptions
        /// from the SAPI path reach the caller. Voice selection follows the same rules as the
        /// PlayTTSW overload that takes a voice.
        /// </summary>
        public static int FileTTSW(string TTSstr, string outputFile, string voice)
        {
            string filename = outputFile;

            bool UseMSSpeech = false;

            if (UseCommandLineTTS())
            {
                bool ok = CommandLineTTS("FileTTS", filename, TTSstr, voice);
                if (!ok)
                {
                    return -1;
                }
            }
            else
            {

                if (voice != null && voice.ToUpper().Contains("MICROSOFT SERVER SPEECH"))
                {
                    UseMSSpeech = true;
                }

                if (!UseMSSpeech)
                {
                    SpVoice tts = new SpVoice();
                    ISpeechObjectTokens speechCollection = tts.GetVoices(null, null);
                    foreach (SpObjectToken token in speechCollection)
                    {
                        if (token.GetDescription(0) == voice)
                            tts.Voice = token;
                    }

                    SpFileStream spfilestream = new SpFileStream();
                    SpAudioFormat spaf = spfilestream.Format;
                    if (spaf != null)
                    {
                        spaf.Type = SpeechAudioFormatType.SAFTCCITT_uLaw_8kHzMono;
                    }

                    spfilestream.Open(filename, SpeechStreamFileMode.SSFMCreateForWrite, false);
                    tts.AudioOutputStream = spfilestream;
                    try
                    {
                        tts.Speak(TTSstr, SpeechVoiceSpeakFlags.SVSFIsXML);
                        tts.WaitUntilDone(-1);
                    }
                    finally
                    {
                        spfilestream.Close();
                        if (Marshal.IsComObject(tts))
                            Marshal.ReleaseComObject(tts);
                    } // try
                }
                else
                {
                    bool ret = false;

                    ret = MicrosoftTTSHelper.TextToSpeech(TTSstr, outputFile, voice);
                    if (ret)
                    {
                        return 0;
                    }
                    else
                    {
                        return -1;
                    }


                }
            }

            return 0;
        }

        /// <summary>
        /// Applies the tone definition to each VoiceResource among the devices that
        /// Device.GetAllDevices returns at call time, skipping other device kinds. Returns 0 even
        /// when there are no voice devices.
        /// </summary>
        public static int SetGlobalTone(int toneId, int freq1, int freq1dev, int freq2, int freq2dev, int ontime, int ontimedev, int offtime, int offtimedev, int repeating, int trailEdge)
        {
            Device[] devices = Device.GetAllDevices();
            foreach (Device device in devices)
            {
                VoiceResource voiceDevice = device as VoiceResource;
                if (voiceDevice != null)
                {
                    voiceDevice.SetTone(toneId, freq1, freq1dev, freq2, freq2dev, ontime, ontimedev, offtime, offtimedev, repeating, trailEdge);
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the time in milliseconds that the call has been active.
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public static int CallTime(int dev)
        {
            ChannelResource channel = ChannelResource.FromHandle(dev);
            return channel.CallTime();
        }

        public static int StopDial(int dev)
        {
            ChannelResource resource = ChannelResource.FromHandle(dev);

            int ok = resource.StopDial();

            return ok;
        }

        public static int GetSipHeader(int dev, ref string szHeader)
        {
            ChannelResource channel = ChannelResource.FromHandle(dev);
            return channel.GetSipHeader(ref szHeader);
        }

        public static string GetSipDialog(int dev)
        {
            ChannelResource channel = ChannelResource.FromHandle(dev);
            return channel.GetSipDialog();
        }


        public static int GetSipStats(int dev1, ref string codec, ref string address, ref uint port, ref string sdp)
        {
            ChannelResource channel1 = ChannelResource.FromHandle(dev1);
            return channel1.GetSipStats(ref codec, ref address, ref port, ref sdp);
        }

        /// <summary>
        /// A dev2 of 0 or less passes a null second channel, so the refer relies on ipAddress and
        /// phoneNumber. A positive dev2 is looked up and its channel passed along.
        /// </summary>
        public static int SipRefer(int dev1, int dev2, string ipAddress, string phoneNumber)
        {
            ChannelResource channel1 = ChannelResource.FromHandle(dev1);
            ChannelResource channel2 = null;
            if (dev2 > 0)
            {
                channel2 = ChannelResource.FromHandle(dev2);
            }
            return channel1.SipRefer(channel2, ipAddress, phoneNumber);
        }

        public static int SipReinvite(int dev1, string newcodec, string address, uint port, int releaseMedia, string targetSDP)
        {
            ChannelResource channel1 = ChannelResource.FromHandle(dev1);
            return channel1.SipReinvite(newcodec, address, port, releaseMedia, targetSDP);
        }

        public static int SipChangeAudio(int dev1, string host, int port, int rtpType, int streamDuplex, int rfc2833, int packetTime)
        {
            ChannelResource channel1 = ChannelResource.FromHandle(dev1);
            return channel1.SipChangeAudio(host, port, rtpType, streamDuplex, rfc2833, packetTime);
        }


        /// <summary>
        /// Only milliseconds and FileName reach VoiceResource.SetComfortCSP, and the return is its
        /// code.
        /// </summary>
        public static int SetComfortCSP(int chdev, int milliseconds, cti.Source source, cti.VoiceFormat voice_format, string FileName, int Fhandle, string prompt_to_play)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            return resource.SetComfortCSP(milliseconds, FileName);
        }

        public static int SetEosDelay(int chdev, ulong milliseconds)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            return resource.SetEosDelay(milliseconds);
        }

        /// <summary>
        /// Starts recognition with the grammar file and the barge-in flag;
        /// SpeechRecognitionWaitForResult collects the outcome afterwards on the same handle.
        /// </summary>
        public static int SpeechRecognitionStartAsync(string GrammerFile, int chdev, int voice_format, int EnableBargeIn)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            return resource.SpeechRecognitionStartAsync(GrammerFile, EnableBargeIn);
        }

        public static int SpeechRecognitionWaitForResult(int chdev, int Timeout, ref string RecognizedWord, ref int Score)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            return resource.SpeechRecognitionWaitForResult(Timeout, ref RecognizedWord, ref Score);
        }

        /// <summary>
        /// Both conference members are resolved with Device.FromHandle whatever their DevType,
        /// unlike Route, which sends fax types through FindFax. Format, source and file arguments
        /// pass straight through.
        /// </summary>
        public static cti.TermCode RecordConversationEx(int chdev, int dev1, cti.DevType type1, int dev2, cti.DevType type2, cti.Source source, DataFormat dataFormat, Codec codec, string FileName, int Fhandle, int prompt, decimal MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);
            Device conf = Device.FromHandle(dev1);
            Device conf2 = Device.FromHandle(dev2);

            return resource.RecordConversation(conf, conf2, source, dataFormat, codec, FileName, Fhandle, prompt, MaxTime, MaxSilence, digmask, ClearDigitBuffer, beep, ref bytes_recorded, ref talk_time);
        }

        /// <summary>
        /// Converts the CTI voice format first, so an unsupported format throws before any
        /// recording starts. The rest matches RecordConversationEx.
        /// </summary>
        public static cti.TermCode RecordConversation(int chdev, int dev1, cti.DevType type1, int dev2, cti.DevType type2, cti.Source source, cti.VoiceFormat voice_format, string FileName, int Fhandle, int prompt, decimal MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, string error_file, ref int bytes_recorded, ref int talk_time)
        {
            VoiceResource resource = VoiceResource.FromHandle(chdev);
            Device conf = Device.FromHandle(dev1);
            Device conf2 = Device.FromHandle(dev2);

            DataFormat dataFormat;
            Codec codec;
            ConvertVoiceFormat(voice_format, out dataFormat, out codec);

            return resource.RecordConversation(conf, conf2, source, dataFormat, codec, FileName, Fhandle, prompt, MaxTime, MaxSilence, digmask, ClearDigitBuffer, beep, ref bytes_recorded, ref talk_time);
        }


        // Added for Direct Interface
        public static int SipHeadersClear(int dev)
        {
            ChannelResource channel = ChannelResource.FromHandle(dev);
            return channel.SipHeadersClear();
        }

        public static int SipHeadersAdd(int dev, string szHeader)
        {
            ChannelResource channel = ChannelResource.FromHandle(dev);
            return channel.SipHeadersAdd(szHeader);
        }

        /// <summary>
        /// Given a handle for a ChannelResource, gets the remote call control address.
        /// </summary>
        /// <param name="dev">The ChannelResource Handle in HmpInterface.</param>
        /// <returns>The remote Contact Header.</returns>
        public static string GetRemoteCallControlAddress(int dev)
        {
            ChannelResource channel = ChannelResource.FromHandle(dev);
            return channel.GetRemoteCallControlAddress();
        }

        /// <summary>
        /// Stores the Display Name for the Outbound Call Leg
        /// </summary>
        /// <param name="dev">Handle to the worker in HmpInterface</param>
        /// <param name="originatingCallerIdName">The Display Name.</param>
        public static void SetOriginatingCallerIdName(int dev, string originatingCallerIdName)
        {
            ChannelResource channel = ChannelResource.FromHandle(dev);
            
            channel.SetOriginatingCallerIdName(originatingCallerIdName);
        }

        public static void SetCallProgressTemplate(int dev, string template, object overrides)
        {
            VoiceResource resource = VoiceResource.FromHandle(dev);

            resource.SetCallProgressTemplate(template, overrides);
        }

        /// <summary>
        /// Passes every detection parameter through unchanged and in the same order. No range
        /// checks are made here, for example that the low frequency is below the high one.
        /// </summary>
        public static void BeepDetectionStart(int dev, float frequencyRangeLowHz, float frequencyRangeHighHz, float percentOfEnergy, float minimumRequiredEnergy, int timeOnToTriggerMs, int maximumTimeMs, int debouncerOn, int debouncerOff, float toneOnEnergyDeviationDb, float toneOnFrequencyDeviation, int shortToneMs, int shortToneSilenceTriggerMs, string metaData)
        {
            VoiceResource resource = VoiceResource.FromHandle(dev);

            resource.BeepDetectionStart(
                frequencyRangeLowHz,
                frequencyRangeHighHz,
                percentOfEnergy,
                minimumRequiredEnergy,
                timeOnToTriggerMs,
                maximumTimeMs,
                debouncerOn,
                debouncerOff,
                toneOnEnergyDeviationDb,
                toneOnFrequencyDeviation,
                shortToneMs,
                shortToneSilenceTriggerMs,
                metaData);
        }

        public static void BeepDetectionStop(int dev)
        {
            VoiceResource resource = VoiceResource.FromHandle(dev);

            resource.BeepDetectionStop();
        }

        public static void BeepDetectionRestart(int dev)
        {
            VoiceResource resource = VoiceResource.FromHandle(dev);

            resource.BeepDetectionRestart();
        }

        /// <summary>
        /// Get the number of ports configured in HMPE's sipserver.xml configuration.
        /// </summary>
        /// <returns>The count of ports.</returns>
        public static int GetHmpElementsPortCount()
        {
            // The port type strings are sent exactly as written, "basic" here and "Conference"
            // below, and the reply's PortCount is returned as it stands.
            MGetPortCount msg = new MGetPortCount();
            msg.PortType = "basic";
            MPortCount reply = (MPortCount)ClientConnection.SendMessageAsync(msg);
            return reply.PortCount;
        }
        /// <summary>
        /// Get the number of conference ports configured in HMPE's sipserver.xml configuration.
        /// </summary>
        /// <returns>The count of ports.</returns>
        public static int GetHmpElementsConferencePortCount()
        {
            MGetPortCount msg = new MGetPortCount();
            msg.PortType = "Conference";
            MPortCount reply = (MPortCount)ClientConnection.SendMessageAsync(msg);
            return reply.PortCount;
        }

        /// <summary>
        /// Accepts only the outbound_only capability, compared case-insensitively; any other field
        /// returns -1 without contacting the server. The option name is sent in the caller's
        /// original casing, with val as its integer value.
        /// </summary>
        public static int SetCap(int chdev, string fieldp, int val)
        {
            if (fieldp.ToLower() != "outbound_only")
            {
                return -1;
            }
            //This is only supported for opening a device by name so the handle is correct
            //for this to work.
            Device device = Device.FromHandle(chdev);
            MSetOption msg = new MSetOption();
            msg.Handle = device.HmpElementsHandle;
            msg.Option = fieldp;
            msg.IntValue = val;
            MOkReply reply = (MOkReply)ClientConnection.SendMessageAsync(msg);
            return reply.Ok;
        }

        /// <summary>
        /// Handle -1 sends the option with no device attached. The three numbers are joined with
        /// colons, so the arguments 1, 20 and 3 become "1:20:3".
        /// </summary>
        public static int SetSipOptionsRequestResponse(int nMaintResponse, int nBusyThreshold, int nBusyResponse)
        {
            MSetOption msg = new MSetOption();
            msg.Handle = -1;
            msg.Option = "SetSipOptionsRequestResponse";
            msg.StringValue = string.Format("{0}:{1}:{2}", nMaintResponse, nBusyThreshold, nBusyResponse);
            
            MOkReply reply = (MOkReply)ClientConnection.SendMessageAsync(msg);
            return reply.Ok;
        }

        public static cti.ISDNState GetState(int dev)
        {
            ChannelResource channel = ChannelResource.FromHandle(dev);
            return channel.SipState();
        }

        /// <summary>
        /// Compares names case-insensitively and returns fixed handles: 50000 for dcbb1, 50001 for
        /// dcbb1d1 and -1 for anything else. Both values lie outside the 0 to 49999 range that
        /// HalfRoute looks up, so when passed there as a timeslot, the number itself is sent as
        /// Handle2.
        /// </summary>
        public static int OpenDCB(string portname, int board)
        {
            if (portname.ToLower() == "dcbb1")
            {
                return 50000;
            }
            else if (portname.ToLower() == "dcbb1d1")
            {
                return 50001;
            }

            return -1;
        }

        public static int CloseDCB(int chdev)
        {
            return 0;
        }
        /// <summary>
        /// Start an event monitor session in the specified conference.
        /// </summary>
        /// <param name="msidev">The handle of the MSI Device performing the monitor.</param>
        /// <param name="confID">The Id of the Conference to monitor.</param>
        /// <returns>Returns a cti.ResultCode error value.</returns>
        public static int MonitorConf(int msidev, int confID)
        {
            // Only the action name and the conference id go into the message; the server's Result
            // is returned unchanged.
            MConferenceAction msg = new MConferenceAction();
            msg.Action = "MonitorConf";
            msg.ConferenceId = confID;
            MConferenceReply reply = (MConferenceReply)ClientConnection.SendMessageAsync(msg);
            return reply.Result;
        }
        /// <summary>
        /// Stop an event monitor session in specified conference.
        /// </summary>
        /// <param name="msidev">The handle of the MSI Device monitor.</param>
        /// <param name="confID">The Id of the Conference to stop monitoring.</param>
        /// <returns>Returns a cti.ResultCode error value.</returns>
        public static int UnmonitorConf(int msidev, int confID)
        {
            // Mirrors MonitorConf with the UnmonitorConf action.
            MConferenceAction msg = new MConferenceAction();
            msg.Action = "UnmonitorConf";
            msg.ConferenceId = confID;
            MConferenceReply reply = (MConferenceReply)ClientConnection.SendMessageAsync(msg);
            return reply.Result;
        }
        /// <summary>
        /// Create a conference and add up to 4 participants to the conference.
        /// </summary>
        /// <param name="msidev">Tthe handle of the MSI Device performing's the establish conference operation.</param>
        /// <param name="dev1">Handle of the first device to add to the conference.</param>
        /// <param name="dev2">Handle of the second device to add to the conference.</param>
        /// <param name="dev3">Handle of the third device to add to the conference.</param>
        /// <param name="dev4">Handle of the fourth device to add to the conference.</param>
        /// <param name="ConfAttrib">Conference attributes for the established conference.</param>
        /// <returns>Returns a implementation specific error code. There are no seperate return codes for DM3 and IP.
        /// values less than 0 are error conditions.
        /// values 0 or greater are handles to a device.</returns>
        public static int EstConf(int msidev, int dev1, int dev2, int dev3, int dev4, cti.ConfAttrib ConfAttrib)
        {
            // Only dev1 is converted here. The other members are passed to AddToConf as local
            // handles, and AddToConf converts each one itself.
            Device channel = Device.FromHandle(dev1);
            if (channel == null)
            {
                Log("HmpInterface::AddToConf() - Device Handle 1 Invalid.");
                return -1;
            }
            dev1 = channel.HmpElementsHandle;
            
            MConferenceAction msg = new MConferenceAction();
            msg.Action = "EstConf";
            msg.Handle = dev1;
            msg.ConfAttributes = ConfAttrib;
            MConferenceReply reply = (MConferenceReply)ClientConnection.SendMessageAsync(msg);
            // The other members (zero when unused) join the new conference one by one.
            foreach (int dev in new int[] { dev2, dev3, dev4 })
            {
                // Members are added only when the new conference id is positive, and zero entries
                // are skipped. With dev2 = 7, dev3 = 0 and dev4 = 9 and a reply of 3, conference 3
                // gets 7 and then 9. The first failed add returns -1, leaving members added so far
                // in the conference. A result of 0 or less adds nobody and is returned.
                if (reply.Result > 0 && dev != 0 && AddToConf(msidev, reply.Result, dev) != 0)
                {
                    return -1;
                }
            }
            return reply.Result;
        }
        /// <summary>
        /// Destroy the specified conference.
        /// </summary>
        /// <param name="msidev">The handle of the MSI device performing the destroy conference operation.</param>
        /// <param name="confID">The Id of the conference to destroy.</param>
        /// <returns>Returns a cti.ResultCode error value.</returns>
        public static int DelConf(int msidev, int confID)
        {
            // Only the conference id is sent, and the server's Result is returned unchanged.
            MConferenceAction msg = new MConferenceAction();
            msg.Action = "DelConf";
            msg.ConferenceId = confID;
            MConferenceReply reply = (MConferenceReply)ClientConnection.SendMessageAsync(msg);
            return reply.Result;
        }
        /// <summary>
        /// Add a participant to an existing conference.
        /// </summary>
        /// <param name="msidev">The handle of the MSI Device performing the operation.</param>
        /// <param name="confID">Id of conference channel MSI Device intends to join.</param>
        /// <param name="chdev">Handle of the device to be added to the group (conference).</param>
        /// <returns>If this function does not return 0, a call to cti_dev_err () will return the equivalent implementation specific error code.</returns>
        public static int AddToConf(int msidev, int confID, int chdev)
        {
            // Converts the local handle to the server handle before sending. An unknown handle
            // returns -1 without contacting the server.
            Device channel = Device.FromHandle(chdev);
            if (channel == null)
            {
                Log("HmpInterface::AddToConf() - Device Handle Invalid.");
                return -1;
            }
            chdev = channel.HmpElementsHandle;

            MConferenceAction msg = new MConferenceAction();
            msg.Action = "AddToConf";
            msg.ConferenceId = confID;
            msg.Handle = chdev;
            MConferenceReply reply = (MConferenceReply)ClientConnection.SendMessageAsync(msg);
            return reply.Result;
        }
        /// <summary>
        /// Remove a participant from an existing conference. Also, this function can be used to remove a 
        /// conference MSI Device from the conference.
        /// </summary>
        /// <param name="msidev">The handle of MSI Device performing the operation.</param>
        /// <param name="confID">Id of the source conference MSI Device intends to be removed from.</param>
        /// <param name="chdev">Handle of the device to be removed from the group.</param>
        /// <returns>If this function does not return 0, a call to cti_dev_err () shall return the equivalent implementation specific error code. </returns>
        public static int RemFromConf(int msidev, int confID, int chdev)
        {
            // Same conversion and -1 rule as AddToConf, with the RemFromConf action.
            Device channel = Device.FromHandle(chdev);
            if (channel == null)
            {
                Log("HmpInterface::RemFromConf() - Device Handle Invalid.");
                return -1;
            }
            chdev = channel.HmpElementsHandle;
            
            MConferenceAction msg = new MConferenceAction();
            msg.Action = "RemFromConf";
            msg.ConferenceId = confID;
            msg.Handle = chdev;
            MConferenceReply reply = (MConferenceReply)ClientConnection.SendMessageAsync(msg);
            return reply.Result;
        }
        /// <summary>
        /// Get a list of participants in a conference that talk loud enough to be heard by other conference participats.
        /// </summary>
        /// <param name="confID">Id of the conference to query for talkers.</param>
        /// <param name="devs">Upon return, holds the talkers in the conference.</param>
        /// <returns>If this function does not return 0, a call to cti_dev_err() shall return the equivalent implementation specific error code.</returns>
        public static int ConfGetTalkers(int msidev, int confID, out int[] devs)
        {

            // devs is the reply's array as the server sent it, with no conversion back to local
            // handles.
            MConferenceAction msg = new MConferenceAction();
            msg.Action = "ConfGetTalkers";
            msg.ConferenceId = confID;
            MConferenceReply reply = (MConferenceReply)ClientConnection.SendMessageAsync(msg);
            devs = reply.Devs;

            return reply.Result;
        }
        /// <summary>
        /// Set MSI Device configurable options and attributes of the MSI Device in an existing conference.
        /// </summary>
        /// <param name="chdev">Handle of the MSI Device to set the configurable options.</param>
        /// <param name="attr">Used to set configurable attributes for the specified MSI Device.</param>
        /// <returns>If this function does not return 0,a call to cti_dev_err () shall return the equivalent implementation specific error code.</returns>
        public static int SetConfAttributes(int chdev, cti.ConfChanAttr attr)
        {
            // Converts the local handle and sends the channel attributes; an unknown handle logs
            // and returns -1.
            Device channel = Device.FromHandle(chdev);
            if (channel == null)
            {
                Log("HmpInterface::RemFromConf() - Device Handle Invalid.");
                return -1;
            }
            chdev = channel.HmpElementsHandle;

            MConferenceAction msg = new MConferenceAction();
            msg.Action = "SetConfAttributes";
            msg.Handle = chdev;
            msg.ConfChanAttributes = attr;
            MConferenceReply reply = (MConferenceReply)ClientConnection.SendMessageAsync(msg);
            return reply.Result;
        }

        /// <summary>
        /// Delegates to FaxResource.InitializeFax and returns its code.
        /// </summary>
        public static int InitializeFax(int chanstart, int chanend)
        {
            return FaxResource.InitializeFax();
        }

        /// <summary>
        /// Given a faxdev, tell HMPE what to do with it.   0 is request all of them and -1 is free all of them.
        /// </summary>
        /// <param name="faxchan">The FaxResource Device.</param>
        /// <param name="mode">0 for allocate, -1 for free all.</param>
        public static int SetFaxMode(int faxchan, int mode)
        {
            // Uses FindFax, so faxchan is a local fax handle. An unknown one logs and returns -1;
            // otherwise the mode goes to FaxResource.SetFaxMode.
            FaxResource faxResource = FaxResource.FindFax(faxchan);
            if (faxResource == null)
            {
                Log("HmpInterface::GetFaxResourceInfo() - Fax Handle Invalid.");
                return -1;
            }

            return faxResource.SetFaxMode(mode);
        }

        /// <summary>
        /// Gets information about the fax resource and sets the appropriate out params.
        /// </summary>
        public static int GetFaxResourceInfo(int faxdev, out int dialogicDev, out string deviceName, out int devBusy, out int disabled)
        {
            // Every out parameter is assigned on the failure path too, since C# requires it before
            // returning; the device number is -1 and the flags are 0.
            FaxResource faxResource = FaxResource.FindFax(faxdev);
            if (faxResource == null)
            {
                Log("HmpInterface::GetFaxResourceInfo() - Fax Handle Invalid.");
                dialogicDev = -1;
                deviceName = null;
                devBusy = 0;
                disabled = 0;
                return -1;
            }

            MFaxAction msg = new MFaxAction();
            msg.Action = "GetFaxResourceInfo";
            msg.FaxHandle = faxResource.HmpElementsHandle;
            MFaxReply reply = (MFaxReply)ClientConnection.SendMessageAsync(msg);
            Log("HmpInterface::GetFaxResourceInfo() - Fax Ports Info: {0} - {1} - {2} - {3}", reply.Result, reply.InternalHandle, reply.DeviceName, reply.Busy);

            dialogicDev = reply.InternalHandle;
            deviceName = reply.DeviceName;
            // Busy arrives as a bool and leaves as 1 or 0. disabled is reported as 0 on both
            // paths.
            devBusy = reply.Busy ? 1 : 0;
            disabled = 0;

            return reply.Result;
        }

        /// <summary>
        /// faxdev must be -1, which asks the server to choose a free fax resource; any other value
        /// returns -1. The server's answer is a server-side id, which is mapped back to a local
        /// FaxResource and returned as its IndexHandle.
        /// </summary>
        public static int GetFaxResource(int faxdev, int dev)
        {
            if (faxdev != -1)
            {
                Log("HmpInterface::GetFaxResource() - faxdev must be -1 for HMPE");
                return -1;
            }

            MFaxAction msg = new MFaxAction();
            msg.Action = "GetFaxResource";
            msg.FaxHandle = -1;
            MFaxReply reply = (MFaxReply)ClientConnection.SendMessageAsync(msg);
            Log("HmpInterface::GetFaxResource() - Reply: {0}", reply.Result);

            if (reply.Result < 0)
            {
                return -1;
            }

            FaxResource res = null;
            // The map is shared, so the lookup runs under a lock on the dictionary itself. An id
            // with no local FaxResource returns -1.
            lock (FaxResource.FaxResourceByHmpId)
            {
                FaxResource.FaxResourceByHmpId.TryGetValue(reply.Result, out res);
            }
            if (res == null)
            {
                return -1;
            }

            return res.IndexHandle;
        }

        /// <summary>
        /// Converts the local fax handle and returns the server's result. An unknown handle returns
        /// -1 without logging.
        /// </summary>
        public static int FreeFaxResource(int faxdev, int dev)
        {
            FaxResource faxResource = FaxResource.FindFax(faxdev);
            if (faxResource == null)
            {
                return -1;
            }

            MFaxAction msg = new MFaxAction();
            msg.Action = "FreeFaxResource";
            msg.FaxHandle = faxResource.HmpElementsHandle;
            MFaxReply reply = (MFaxReply)ClientConnection.SendMessageAsync(msg);
            Log("HmpInterface::FreeFaxResource() - Reply: {0}", reply.Result);

            return reply.Result;
        }

        /// <summary>
        /// Same shape as FreeFaxResource, with the FaxCancel action.
        /// </summary>
        public static int FaxCancel(int faxdev)
        {
            FaxResource faxResource = FaxResource.FindFax(faxdev);
            if (faxResource == null)
            {
                return -1;
            }

            MFaxAction msg = new MFaxAction();
            msg.Action = "FaxCancel";
            msg.FaxHandle = faxResource.HmpElementsHandle;
            MFaxReply reply = (MFaxReply)ClientConnection.SendMessageAsync(msg);
            Log("HmpInterface::FaxCancel() - Reply: {0}", reply.Result);

            return reply.Result;
        }

        /// <summary>
        /// An unknown fax handle returns -1. Otherwise parm is answered by
        /// FaxResource.GetFaxResult.
        /// </summary>
        public static int GetFaxResult(int faxdev, string parm)
        {
            FaxResource faxResource = FaxResource.FindFax(faxdev);
            if (faxResource == null)
            {
                return -1;
            }

            return faxResource.GetFaxResult(parm);
        }

        /// <summary>
        /// Only the fax handle is checked here. An unknown handle returns -1, and everything else
        /// passes unchanged to FaxResource.SendFax, which fills received_csid and items_sent.
        /// </summary>
        public static int SendFax(int faxchan, string filepath, string cover, string send_csid, int time_to_answer, ref string received_csid, ref int items_sent, int chdev_to_watch, string header_text)
        {
            FaxResource faxResource = FaxResource.FindFax(faxchan);
            if (faxResource == null)
            {
                return -1;
            }

            return faxResource.SendFax(filepath, cover, send_csid, time_to_answer, ref received_csid, ref items_sent, chdev_to_watch, header_text);
        }

        /// <summary>
        /// Same handle check as SendFax; FaxResource.ReceiveFax fills received_csid and
        /// items_received.
        /// </summary>
        public static int ReceiveFax(int faxchan, string filepath, ref string received_csid, ref int items_received, int chdev_to_watch)
        {
            FaxResource faxResource = FaxResource.FindFax(faxchan);
            if (faxResource == null)
            {
                return -1;
            }

            return faxResource.ReceiveFax(filepath, ref received_csid, ref items_received, chdev_to_watch);
        }

        /// <summary>
        /// Same handle check as SendFax; the page-break callback is stored by
        /// FaxResource.SetFaxCallBack.
        /// </summary>
        public static int SetFaxCallBack(int faxdev, FaxCallBack faxPageBreak)
        {
            FaxResource faxResource = FaxResource.FindFax(faxdev);
            if (faxResource == null)
            {
                return -1;
            }

            return faxResource.SetFaxCallBack(faxPageBreak);
        }

        /// <summary>
        /// Looks the resource up with FaxResource.FromHandle on the handle inside the event, not
        /// with FindFax. Failures are logged and still answered with MOkReply.
        /// </summary>
        private static MOkReply OnFaxEvent(Message msg)
        {
            try
            {
                MFaxEvent faxMsg = (MFaxEvent)msg;

                FaxResource resource = FaxResource.FromHandle(faxMsg.FaxHandle);
                resource.PostFaxEvent(faxMsg);
            }
            catch (Exception ex)
            {
                Log("HmpInterface::OnFaxEvent - OnFaxEvent\r\n\r\n" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return new MOkReply();
        }

        /// <summary>
        /// Hands the reply to the static HmpOptionsTransaction.OptionsReply. Any exception there is
        /// logged, and the server still gets MOkReply.
        /// </summary>
        private static MOkReply OnTransactionalOptionsReply(Message msg)
        {
            Log("HmpInterface::OnTransactionalOptionsReply");
            try
            {
                MTransactionalOptionsReply sipMsg = (MTransactionalOptionsReply)msg;

                HmpOptionsTransaction.OptionsReply(sipMsg);

            }
            catch (Exception ex)
            {
                Log("HmpInterface::OnTransactionalOptionsReply - OnTransactionalOptionsReply\r\n\r\n" + ex.Message + "\r\n" + ex.StackTrace);
            }
            return new MOkReply();
        }

        /// <summary>
        /// Each request gets its own transaction object, whose Options call supplies the return
        /// code, headers and SDP.
        /// </summary>
        public static int SendSipOptionsRequest(HmpUri destinationUri, HmpUri sourceUri, string acceptHeaderValue, out string[] headers, out string[] sdp)
        {
            Log("HmpInterface::SendSipOptionsRequest");
            headers = null;
            sdp = null;
            HmpOptionsTransaction transaction = new HmpOptionsTransaction();
            return transaction.Options(destinationUri, sourceUri, acceptHeaderValue, out headers, out sdp);
        }

        /// <summary>
        /// Every out value is set to DateTime.MinValue first, because C# requires them to be
        /// assigned before the -1 return. MinValue therefore reads as not set.
        /// </summary>
        public static int SipGetCallTimers(int dev, out DateTime callStart, out DateTime callEnd, out DateTime callConnected, out DateTime reservedTimer1, out DateTime reservedTimer2, out DateTime reservedTimer3)
        {
            callStart = DateTime.MinValue;
            callEnd = DateTime.MinValue;
            callConnected = DateTime.MinValue;
            reservedTimer1 = DateTime.MinValue;
            reservedTimer2 = DateTime.MinValue;
            reservedTimer3 = DateTime.MinValue;
            ChannelResource channel = ChannelResource.FromHandle(dev);
            if (channel == null)
            {
                Log("HmpInterface::SipGetCallTimers - Invalid device handle.");
                return -1;
            }
            return channel.GetCallTimers(out callStart, out callEnd, out callConnected, out reservedTimer1, out reservedTimer2, out reservedTimer3);
        }

        /// <summary>
        /// Returns -1 for an unknown handle, otherwise ChannelResource.AcceptCall's code.
        /// </summary>
        public static int AcceptCall(int dev)
        {
            ChannelResource channel = ChannelResource.FromHandle(dev);
            if (channel == null)
            {
                Log("HmpInterface::SipGetCallTimers - Invalid device handle.");
                return -1;
            }
            return channel.AcceptCall();
        }

        /// <summary>
        /// Writes the bytes to a new file and returns its path, or null when no name could be built
        /// or the write failed. FileMode.CreateNew throws if the file already exists; that
        /// exception lands in the catch, so a name clash yields null rather than overwriting.
        /// </summary>
        private static string ByteArrayToFile(byte[] input, VoiceResource voiceResource)
        {
            try
            {
                string fileName = GetUniqueTempFileName(voiceResource);
                if (fileName == null)
                {
                    Log("ByteArrayToFile() - Unable to get Unique Filename");
                    return null;
                }

                using (FileStream fileStream = new FileStream(fileName, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                {
                    fileStream.Write(input, 0, input.Length);
                }
                return fileName;
            }
            catch (Exception ex)
            {
                Log("ByteArrayToFile Exception: " + ex.Message + "\r\n" + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// The name is distinct only down to the millisecond per device: the TempFiles folder under
        /// the current directory, the device name and a timestamp. It returns null only when
        /// creating the folder or formatting throws, such as with a null voiceResource.
        /// </summary>
        private static string GetUniqueTempFileName(VoiceResource voiceResource)
        {
            string outputFile = null;

            try
            {
                if (!Directory.Exists("TempFiles"))
                {
                    Directory.CreateDirectory("TempFiles");
                }

                DateTime now = DateTime.Now;
                outputFile = string.Format(@"TempFiles\{0}-{1}TEMP.WAV", voiceResource.DeviceName, now.ToString("yyyyMMdd.HH.mm.ss.fff"));
            }
            catch (Exception ex)
            {
                Log("FileToByteArray Exception: " + ex.Message + "\r\n" + ex.StackTrace);
            }

            return outputFile;
        }

        /// <summary>
        /// Copies up to buffer.Length bytes from the file with a single Read and returns the count
        /// read, or 0 after logging any exception. FileShare.ReadWrite lets the open succeed while
        /// another handle still has the file open for writing.
        /// </summary>
        private static int FileToByteArray(string filename, byte[] buffer)
        {
            try
            {
                using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return fileStream.Read(buffer, 0, buffer.Length);
                }
            }
            catch (Exception ex)
            {
                Log("FileToByteArray Exception: " + ex.Message + "\r\n" + ex.StackTrace);
                return 0;
            }
        }

        //////////////////////////////////////
        // Byte array variants
        public static cti.TermCode Play(int chdev, cti.Source source, cti.VoiceFormat voice_format, byte[] buffer, int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer, string error_file)
        {
            // This buffer overload converts the CTI format first, then checks the codec against
            // the same list as Record; an unsupported format throws before anything is looked up.
            DataFormat dataFormat;
            Codec codec;

            ConvertVoiceFormat(voice_format, out dataFormat, out codec);

            switch (codec)
            {
                case Codec.Automatic:
                case Codec.ALAW_8Khz_8Bit:
                case Codec.MULAW_8Khz_8Bit:
                case Codec.PCM_8Khz_8Bit:
                case Codec.PCM_8Khz_16Bit:
                case Codec.PCM_11Khz_8Bit:
                case Codec.DIALOGIC_ADPCM_6Khz_4Bit:
                case Codec.DIALOGIC_ADPCM_8Khz_4Bit:
                case Codec.TRUESPEECH_8Khz:
                    break;

                default:
                    throw new ApplicationException("HmpElements only supports WAV, Kbps24, Kbps32, Kbps64, Vox8Mulaw, Wave11, Wave8, Wave8Mulaw, Wave8ALaw and G729 voice formats.");
            }

            cti.TermCode result = cti.TermCode.TM_ERROR;
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            string realFilename = "";
            switch (source)
            {
                case cti.Source.CTI_VAP:
                    lock (_OpenFiles)
                    {
                        if (!_OpenFiles.TryGetValue(Fhandle, out realFilename))
                        {
                            throw new ApplicationException("Unable to use filehandle: " + Fhandle);
                        }
                    }
                    FileInfo fi = new FileInfo(realFilename);
                    result = resource.PlayVap(dataFormat, codec, fi.FullName, prompt_to_play, digmask, ClearDigitBuffer);
                    break;

                case cti.Source.CTI_MEMORY:
                    // Memory playback goes through a temporary file: the bytes are written out,
                    // played like a file and deleted in the finally, even when Play throws. A
                    // failed write returns TM_ERROR without playing.
                    string outputFile = ByteArrayToFile(buffer, resource);
                    if (outputFile == null)
                    {
                        return cti.TermCode.TM_ERROR;
                    }
                    try
                    {
                        result = resource.Play(dataFormat, codec, outputFile, digmask, ClearDigitBuffer, false);
                    }
                    finally
                    {
                        try
                        {
                            File.Delete(outputFile);
                        }
                        catch
                        { }
                    }
                    break;

                default:
                    throw new ApplicationException("HmpInterface::PlayEx() only supports CTI_FILE, CTI_VAP and CTI_MEMORY sources.");
            }

            return result;
        }

        /// <summary>
        /// This buffer overload and the next several like it only log and return TM_ERROR.
        /// </summary>
        public static cti.TermCode Record(int chdev, cti.Source source, cti.VoiceFormat voice_format, byte[] buffer, int Fhandle, int prompt, int MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, string error_file, ref int bytes_recorded, ref int talk_time)
        {
            Log("Method Not Implemented in HmpElements - Returning Error");
            return cti.TermCode.TM_ERROR;
        }

        public static cti.TermCode PlayNumber(int chdev, cti.Source source, cti.VoiceFormat voice_format, byte[] buffer, int Fhandle, string str, string format_spoken, string TermDigits, int ClearDigitBuffer, string error_file)
        {
            Log("Method Not Implemented in HmpElements - Returning Error");
            return cti.TermCode.TM_ERROR;
        }

        public static cti.TermCode PlayOrdinal(int chdev, cti.Source source, cti.VoiceFormat voice_format, byte[] buffer, int Fhandle, string str, string TermDigits, int ClearDigitBuffer, string error_file)
        {
            Log("Method Not Implemented in HmpElements - Returning Error");
            return cti.TermCode.TM_ERROR;
        }

        public static cti.TermCode PlayDate(int chdev, cti.Source source, cti.VoiceFormat voice_format, byte[] buffer, int Fhandle, string str, string TermDigits, int ClearDigitBuffer, string error_file)
        {
            Log("Method Not Implemented in HmpElements - Returning Error");
            return cti.TermCode.TM_ERROR;
        }

        public static cti.TermCode PlayTime(int chdev, cti.Source source, cti.VoiceFormat voice_format, byte[] buffer, int Fhandle, string str, string TermDigits, int ClearDigitBuffer, string error_file)
        {
            Log("Method Not Implemented in HmpElements - Returning Error");
            return cti.TermCode.TM_ERROR;
        }

        public static cti.TermCode PlayChars(int chdev, cti.Source source, cti.VoiceFormat voice_format, byte[] buffer, int Fhandle, string str, string TermDigits, int ClearDigitBuffer, string error_file)
        {
            Log("Method Not Implemented in HmpElements - Returning Error");
            return cti.TermCode.TM_ERROR;
        }

        /// <summary>
        /// Same as the buffer Play above, but it takes the data format and codec directly, with no
        /// conversion and no codec check.
        /// </summary>
        public static cti.TermCode PlayEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, byte[] buffer, int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer)
        {
            cti.TermCode result = cti.TermCode.TM_ERROR;
            VoiceResource resource = VoiceResource.FromHandle(chdev);

            string realFilename = "";
            switch (source)
            {
                case cti.Source.CTI_VAP:
                    lock (_OpenFiles)
                    {
                        if (!_OpenFiles.TryGetValue(Fhandle, out realFilename))
                        {
                            throw new ApplicationException("Unable to use filehandle: " + Fhandle);
                        }
                    }
                    FileInfo fi = new FileInfo(realFilename);
                    result = resource.PlayVap(dataFormat, codec, fi.FullName, prompt_to_play, digmask, ClearDigitBuffer);
                    break;

                case cti.Source.CTI_MEMORY:
                    string outputFile = ByteArrayToFile(buffer, resource);
                    if (outputFile == null)
                    {
                        return cti.TermCode.TM_ERROR;
                    }
                    try
                    {
                        result = resource.Play(dataFormat, codec, outputFile, digmask, ClearDigitBuffer, false);
                    }
                    finally
                    {
                        try
                        {
                            File.Delete(outputFile);
                        }
                        catch
                        { }
                    }
                    break;

                default:
                    throw new ApplicationException("HmpInterface::PlayEx() only supports CTI_FILE, CTI_VAP and CTI_MEMORY sources.");
            }

            return result;
        }

        public static cti.TermCode RecordConversation(int chdev, int dev1, cti.DevType type1, int dev2, cti.DevType type2, cti.Source source, cti.VoiceFormat voice_format, byte[] buffer, int Fhandle, int prompt, int MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, string error_file, ref int bytes_recorded, ref int talk_time)
        {
            Log("Method Not Implemented in HmpElements - Returning Error");
            return cti.TermCode.TM_ERROR;
        }

        public static cti.TermCode PlayAndRecognizeWord(string GrammerFile, int chdev, cti.Source source, cti.VoiceFormat voice_format, byte[] buffer, int Fhandle, string prompt, string digmask, int ClearDigitBuffer, int EnableBargeIn, int Timeout, string error_file, ref string RecognizedWord, ref int Score)
        {
            Log("Method Not Implemented in HmpElements - Returning Error");
            return cti.TermCode.TM_ERROR;
        }

        public static cti.TermCode PlayToPotentialMachineEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, byte[] buffer, int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer, int bargeInKillTime)
        {
            Log("Method Not Implemented in HmpElements - Returning Error");
            return cti.TermCode.TM_ERROR;
        }

        public static cti.TermCode RecordEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, byte[] buffer, int Fhandle, int prompt, int MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time)
        {
            Log("Method Not Implemented in HmpElements - Returning Error");
            return cti.TermCode.TM_ERROR;
        }

        /// <summary>
        /// Records into a temporary file, then copies it into the caller's buffer and deletes it.
        /// At most buffer.Length bytes are copied with one Read, so anything past that is not
        /// copied, and a shorter recording leaves the rest of the buffer unchanged.
        /// </summary>
        public static cti.TermCode RecordConversationEx(int chdev, int dev1, cti.DevType type1, int dev2, cti.DevType type2, cti.Source source, DataFormat dataFormat, Codec codec, byte[] buffer, int Fhandle, int prompt, decimal MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time)
        {
            cti.TermCode result = cti.TermCode.TM_ERROR;
            VoiceResource resource = VoiceResource.FromHandle(chdev);
            Device devconf = Device.FromHandle(dev1);
            Device devconf2 = Device.FromHandle(dev2);

            // A null name, from a failed folder creation, returns TM_ERROR before recording
            // starts.
            string outputFile = GetUniqueTempFileName(resource);
            if (outputFile == null)
            {
                return cti.TermCode.TM_ERROR;
            }

            try
            {
                result = resource.RecordConversation(devconf, devconf2, source, dataFormat, codec, outputFile, Fhandle, prompt, MaxTime, MaxSilence, digmask, ClearDigitBuffer, beep, ref bytes_recorded, ref talk_time);
            }
            finally
            {
                // The copy and the delete run in the finally, so even after an exception from
                // RecordConversation any partial file is copied and then removed.
                if (File.Exists(outputFile))
                {
                    FileToByteArray(outputFile, buffer);
                }
                try
                {
                    File.Delete(outputFile);
                }
                catch
                { }
            }

            return result;
        }
    }
}
