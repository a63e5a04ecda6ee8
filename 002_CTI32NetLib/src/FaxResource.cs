/*
 * Wraps each fax port of the HmpElements service as a device. InitializeFax asks the service for
 * the port count once and constructs one FaxResource per port; each constructor opens its port and
 * registers itself in a 1-based list and in a map keyed by the service handle. SendFax and
 * ReceiveFax claim the port with a non-blocking busy flag, build an MFaxAction and pass it to
 * SendAndWait. SendAndWait sends the action and blocks until PostFaxEvent signals completion or
 * the shared shutdown handle fires. PostFaxEvent records the latest event and its termination code
 * under a lock on the instance, and hands page breaks to a thread-pool callback. Afterwards
 * GetFaxResult turns the stored event's statistics into integer codes chosen by a parameter name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace CTI32NetLib
{
    internal class FaxResource : Device
    {
        /// <summary>
        /// Every constructed port, in creation order. A port's position plus one is its
        /// IndexHandle, which FindFax takes as input. All access locks on the list itself.
        /// </summary>
        public static List<FaxResource> FaxResources = new List<FaxResource>();
        /// <summary>
        /// 1-based position of this port in FaxResources. It is set once in the constructor and
        /// passed as the first argument of the page-break callback.
        /// </summary>
        public int IndexHandle;
        /// <summary>
        /// Signalled by PostFaxEvent when a fax finishes or fails. Because it auto-resets, the
        /// WaitAny in SendAndWait consumes the signal, so one completion releases at most one wait.
        /// </summary>
        public AutoResetEvent m_FaxEvent = new AutoResetEvent(false);

        //
        // Is this device already waitsing/performing an operation
        //
        private int m_Busy;

        //
        // WaitHandle for Threads to wait on...
        //
        private WaitHandle[] m_WaitHandles;
        /// <summary>
        /// Start time of the current send or receive. PostFaxEventWCB measures elapsed seconds from
        /// it.
        /// </summary>
        private DateTime m_FaxStart = DateTime.Now;

        /// <summary>
        /// Guards InitializeFax so the ports are created once per process.
        /// </summary>
        public static bool _Initialized = false;
        public static int _FaxPortCount = 0;
        /// <summary>
        /// Last number used in a fax device name. It is incremented atomically, so the first port
        /// gets 1.
        /// </summary>
        public static int _NextFaxId = 0;

        /// <summary>
        /// Maps the handle returned by the service's OpenFax reply to the port that opened it; it
        /// is written in the constructor under a lock on the dictionary.
        /// </summary>
        public static Dictionary<int, FaxResource> FaxResourceByHmpId =
            new Dictionary<int, FaxResource>();

        /// <summary>
        /// Outcome of the last finished fax: 0 for normal or hangup completion, -1 for an error. It
        /// is written inside lock(this) in PostFaxEvent and read inside lock(this) in SendAndWait.
        /// </summary>
        private int TermCode;
        /// <summary>
        /// Current operation. SendFax and ReceiveFax set it, their finally blocks reset it to Idle,
        /// and ATFX_STATE and PostFaxEventWCB read it.
        /// </summary>
        private FaxState m_FaxState;
        /// <summary>
        /// Page-break callback. It is replaced atomically by SetFaxCallBack and read with an atomic
        /// CompareExchange before each use.
        /// </summary>
        private FaxCallBack m_FaxCallBack;

        private enum FaxPhaseResult : int
        {
            T30_DIS = 128,           /* (rx) Digital Identificataion Signal          */
            T30_CSI = 64,            /* (rx) Called Station Identification           */
            T30_NSF = 32,            /* (rx) Non Standard Facilities                 */
            T30_DTC = 129,           /* (tx) Digital Transmit Command                */
            T30_CIG = 65,            /* (tx) Calling Subscriber Identification       */
            T30_NSC = 33,            /* (tx) Non Standard Facilities Command         */
            T30_PWD = 193,           /*      Password                                */
            T30_SEP = 161,           /*      Selective Polling Address               */
            T30_PSA = 97,            /*      Polled Subaddress                       */
            T30_CIA = 225,           /*      Calling Subscriber Internet Address     */
            T30_ISP = 17,            /*      Internet Selective Polling Address      */
            T30_DCS = 130,           /* (tx) Digital Command Signal                  */
            T30_TSI = 66,            /* (rx) Transmit Station ID                     */
            T30_NSS = 34,            /* (tx) Non Standard Facilities Set-up          */
            T30_SUB = 194,           /* (tx) Subaddress                              */
            T30_SID = 162,           /* (tx) Sender Identification                   */
            T30_CTC = 18,            /* (tx) Continue To Correct                     */
            T30_TSA = 98,            /*      Transmitting Subscriber Subaddress      */
            T30_IRA = 226,           /*      Internet Routing Address                */
            T30_CFR = 132,           /* (rx) Confirmation to Receive                 */
            T30_FTT = 68,            /* (tx) Failure To Train                        */
            T30_CTR = 196,           /* (rx) Response for Continue to Correct        */
            T30_CSA = 36,            /*      Called Subscriber Subaddress            */
            T30_EOM = 142,           /* (tx) End Of Message (cont to follow)         */
            T30_MPS = 78,            /* (tx) Multi-Page Signal                       */
            T30_EOP = 46,            /* (tx) End Of Procedure                        */
            T30_PRI_EOM = 158,       /* (tx) Pri Interrupt - End Of Message          */
            T30_PRI_MPS = 94,        /* (tx) Pri Interrupt - Multi-Page Signal       */
            T30_PRI_EOP = 62,        /* (tx) Pri Interrupt - End Of Procedure        */
            T30_EOS = 30,            /* (tx) Erase-Operation-Selected                */
            T30_PPS = 190,           /* T30_PPS (Partial Page Signal)               */
            T30_EOR = 206,           /* (tx) End Of Retransmission                 */
            T30_RR = 110,            /*      Receive Ready                           */
            T30_MCF = 140,           /* (rx) Message Confirmation                    */
            T30_RTP = 204,           /* (rx) Retrain Positive                        */
            T30_RTN = 76,            /* (rx) Retrain Negative                        */
            T30_PIP = 172,           /* (rx) Procedure Interrupt Positive            */
            T30_PIN = 44,            /* (rx) Procedure Interrupt Negative            */
            T30_PPR = 188,           /* (rx) Partial Page Request                    */
            T30_RNR = 236,           /* (tx) Receive Not Ready                       */
            T30_ERR = 28,            /* (rx) Response for EOR                        */
            T30_FDM = 252,           /*      File Diagnositcs Message                */
            T30_DCN = 250,           /* (tx) Disconnect                              */
            T30_CRP = 26,            /* (rx) Cannot Receive Or Perform Command       */
            T30_FNV = 202,           /*      Field Not Valid                         */
            T30_TNR = 234,           /*      Transmit Not Ready                      */
            T30_TR = 106,            /* (tx) Training Check                          */
            T30_TK = 75,             /* 0x4b                                         */
            T30_RK = 74,             /* 0x4a                                         */
            T30_PSS = 31,            /* (tx) Partial Page Signal                     */
            T30_DES = 160,           /* (RX)	Delayed Exchange Signal					*/
            T30_DEC = 147,           /* (RX)  Delayed Exchange Command			*/
            T30_DER = 83,            /* (TX) Delayed Exchange Response				*/
            T30_DTR = 17,            /* (rx) Digital Transmit Response               */
            T30_DNK = 154,
            T30_PID = 108,
            T30_SPI = 16,
            T30_SPT = 128,
            T30_NULL = 0x00,
            T4_FCD = 6,              /*      Facsimile Coded Data                    */
            T4_RCP = 134             /*      Return to Control for Partial page      */
        }

        /// <summary>
        /// Operation a port is running. GetFaxResult maps it for ATFX_STATE: Idle to 1, SendingFax
        /// to 8, ReceivingFax to 2's counterpart 9.
        /// </summary>
        private enum FaxState : int
        {
            Idle = 0,
            SendingFax = 1,
            ReceivingFax = 2
        }

        //
        // Initialize API
        //
        public static int InitializeFax()
        {
            // A repeat call creates no more ports and returns the count stored by the first call.
            if (_Initialized)
            {
                Device.Log("FaxResource::InitializeFax() - Faxing Already Initialized.");
                return _FaxPortCount;
            }

            // The flag is set before the port-count request, so the ports are never built twice
            // even when a later call comes in.
            _Initialized = true;

            HmpElements.Interface.MFaxAction fxAction =
                new HmpElements.Interface.MFaxAction();

            fxAction.Action = "GetPortCount";

            HmpElements.Interface.MFaxReply fxReply =
                (HmpElements.Interface.MFaxReply)
                HmpElements.Interface.ClientConnection.SendMessageAsync(fxAction);

            // The reply's Result is the number of ports, or a negative value if the request
            // failed.
            _FaxPortCount = fxReply.Result;

            if (_FaxPortCount<0)
            {
                Device.Log("FaxResource::InitializeFax() - Call to GetPortCount failed: -1");

                // A failed request is treated as zero ports, so the loop below creates nothing and
                // the method returns 0.
                _FaxPortCount = 0;
            }

            Device.Log("FaxResource::InitializeFax() - Fax Ports Available: {0}",
                _FaxPortCount);

            if (_FaxPortCount > 0)
            {
                //
                // Create our faxresources
                //
                for(int i=0; i<_FaxPortCount; i++)
                {
                    // The atomic increment keeps names unique. With _NextFaxId at 0, the first
                    // pass gets 1 and name "faxB1C1", the second gets 2 and "faxB1C2".
                    int faxId = Interlocked.Increment(ref _NextFaxId);

                    string deviceName = "faxB1C" + faxId;

                    // The constructor registers the new port in FaxResources and
                    // FaxResourceByHmpId, so the reference is not kept here.
                    new FaxResource(deviceName);
                }
            }

            return _FaxPortCount;
        }

        //
        // Handle lookup
        //
        public static FaxResource FindFax(int faxdev)
        {
            // Validate
            lock (FaxResources)
            {
                // faxdev is 1-based, matching IndexHandle. With three ports, 1 to 3 are valid and
                // 0 or 4 give null.
                if (faxdev < 1 || faxdev > FaxResources.Count)
                {
                    Log("FaxResource::FindFax() - Unable to locate faxresource.");
                    return null;
                }
                return FaxResources[faxdev - 1];
            }
        }

        public static FaxResource FromHandle(int handle)
        {
            // Looks up by the base Device handle, not IndexHandle. The 'as' cast returns null when
            // the handle belongs to a device of another type.
            return Device.FromHandle(handle) as FaxResource;
        }

        /// <summary>
        /// Opens the named port on the service, stores the service's handle, and registers the port
        /// in both lookup tables.
        /// </summary>
        public FaxResource(string deviceName)
            : base(deviceName)
        {
            HmpElements.Interface.MFaxAction fxAction =
                new HmpElements.Interface.MFaxAction();
            fxAction.Action = "OpenFax";
            fxAction.Parm = deviceName;
            // Our own Device handle goes out with the open request; the service's handle for the
            // port comes back in the reply.
            fxAction.FaxHandle = Handle;

            HmpElements.Interface.MFaxReply fxReply =
                (HmpElements.Interface.MFaxReply)
                HmpElements.Interface.ClientConnection.SendMessageAsync(fxAction);

            // Later actions on this port (SendFax, ReceiveFax, SetFaxMode) address it through this
            // handle.
            HmpElementsHandle = fxReply.Result;

            //
            // Add to lookup table
            //
            lock (FaxResourceByHmpId)
            {
                // Set rather than added, so two opens that fail with the same error result do not
                // throw; the later port takes the entry.
                FaxResourceByHmpId[HmpElementsHandle] = this;
            }

            //
            // Complete
            //
            lock (FaxResources)
            {
                // Adding and reading Count under the same lock gives each port its own 1-based
                // position even when ports are built concurrently.
                FaxResources.Add(this);
                IndexHandle = FaxResources.Count;
            }

            Log("FaxResource::FaxResource - {0} Opened.  Our Handle: {1}  HmpElements Handle: {2}  IndexHandle: {3}",
                deviceName, Handle, HmpElementsHandle, IndexHandle);

            // Order matters: WaitAny reports the lowest signalled index, so index 0 (shutdown)
            // wins over index 1 (fax completion) when both are set.
            m_WaitHandles = new WaitHandle[] { HmpInterface.Shutdown, m_FaxEvent };
        }

        /// <summary>
        /// Last event posted by PostFaxEvent. SendAndWait clears it before each action, and
        /// SendFax, ReceiveFax and GetFaxResult read it atomically for the page counts and
        /// identifiers.
        /// </summary>
        private HmpElements.Interface.MFaxEvent m_LastMFaxEvent =
            new HmpElements.Interface.MFaxEvent();

        //
        // We have a per resource lock on this
        //
        public int ReceiveFax(string filepath, ref string received_csid, ref int items_received,
                      int chdev_to_watch)
        {
            // Get a device.
            Device chDevice = Device.FromHandle(chdev_to_watch);

            if (chDevice == null)
            {
                Device.Log("FaxResource::ReceiveFax() - Device Handle Invalid.");
                return -1;
            }

            //
            // Basccally a try lock.   We don't want a poorly written multi-threaded 
            // app to tie us up
            //
            int oh = Interlocked.CompareExchange(ref m_Busy,
                                                        1, 0);

            if (oh != 0)
            {
                LogWithId(DeviceName, "FaxResource::ReceiveFax - Device Is Currently Busy...");
                // This return sits outside the try, so the finally below does not clear a flag
                // that another call still holds.
                return -1;
            }

            m_FaxState = FaxState.ReceivingFax;
            m_FaxStart = DateTime.Now;

            try
            {
                LogWithId(DeviceName, "FaxResource::ReceiveFax - {0}:{1}:{2}:{3}:",
                        filepath, received_csid, items_received, chDevice.DeviceName);

                // FileInfo is used only to turn a relative path into a full one for the service;
                // the file need not exist yet.
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(filepath);

                HmpElements.Interface.MFaxAction fxAction =
                    new HmpElements.Interface.MFaxAction();
                fxAction.Action = "ReceiveFax";
                fxAction.FaxHandle = HmpElementsHandle;
                fxAction.Filenames = new string[] { fileInfo.FullName };
                fxAction.DeviceHandle = chDevice.HmpElementsHandle;
                // The caller's received_csid is passed in as the local station identifier; on
                // success it is overwritten with the remote sender's identifier.
                fxAction.Csid = received_csid;

                // Returns 0 when the fax completes normally or on hangup, and -1 on error,
                // rejection or shutdown.
                int result = SendAndWait(fxAction);

                // CompareExchange with null for both values never changes the field; it only
                // performs an atomic read of the current reference.
                HmpElements.Interface.MFaxEvent lastEvent =
                    Interlocked.CompareExchange(ref m_LastMFaxEvent,
                                                null,
                                                null);

                // The field was cleared in SendAndWait, so it is null when the action was rejected
                // and no event came. In that case the caller's ref values stay unchanged.
                if (lastEvent != null)
                {
                    HmpElements.Interface.FaxEventStats fxStats =
                        lastEvent.FaxEventStats;

                    if (fxStats != null)
                    {
                        // The count adds received and transmitted pages, so it is right in either
                        // direction, e.g. 3 received plus 0 transmitted gives 3.
                        items_received = fxStats.PagesReceived + fxStats.PagesTransmitted;
                        received_csid = fxStats.RxSenderIdent;
                    }
                }

                return result;
            }
            catch (HmpElements.Interface.HangupException)
            {
                // A hangup is reported as a plain failure with no log entry.
                return -1;
            }
            catch (Exception e)
            {
                cti.LogMessage("Exception in FaxResource::ReceiveFax(): " + e.Message + "\r\n" +
                    e.StackTrace);

                // Logging the inner-exception chain is itself wrapped so a logging failure cannot
                // replace the -1 result.
                try
                {
                    Exception eInner;

                    for (eInner = e.InnerException; eInner != null; eInner = eInner.InnerException)
                    {
                        cti.LogMessage("Inner Exception: " + eInner.Message + "\r\n" + eInner.StackTrace);
                    }
                }
                catch (Exception)
                {
                }

                return -1;
            }
            finally
            {
                //
                // Set us free
                //
                m_FaxState = FaxState.Idle;
                // Runs on every exit from the try, including the exception paths, so the port
                // becomes available again.
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }

        /// <summary>
        /// Sends one or more files over the call on chdev_to_watch. Files are '|'-separated in
        /// filepath and an optional cover page goes first; the method returns SendAndWait's result
        /// or -1.
        /// </summary>
        public int SendFax(string filepath, string cover, string send_csid, int time_to_answer,
                            ref string received_csid, ref int items_sent, int chdev_to_watch,
                            string header_text)
        {
            // Get a device.
            Device chDevice = Device.FromHandle(chdev_to_watch);

            if (null == chDevice)
            {
                Device.Log("HmpInterface::SendFax() - Device Handle Invalid.");
                return -1;
            }

            //
            // Basccally a try lock.   We don't want a poorly written multi-threaded 
            // app to tie us up
            //
            int oh = Interlocked.CompareExchange(ref m_Busy,
                                                        1, 0);

            if (oh != 0)
            {
                LogWithId(DeviceName, "FaxResource::SendFax - Device Is Currently Busy...");
                return -1;
            }

            m_FaxState = FaxState.SendingFax;
            m_FaxStart = DateTime.Now;

            try
            {
                LogWithId(DeviceName, "FaxResource::SendFax - {0}:{1}:{2}:{3}:{4}:{5}:{6}:{7}",
                    filepath, cover, send_csid, time_to_answer, received_csid, items_sent,
                    chDevice.DeviceName, header_text);

                string[] filenames;

                if (filepath == null)
                {
                    LogWithId(DeviceName, "A valid filename must be specified!");
                    return -1;
                }

                // For example "a.tif|b.tif" gives two names. An empty string gives one empty name,
                // which the FileInfo below rejects by throwing, so the general catch returns -1.
                filenames = filepath.Split('|');

                if (filenames.Length == 0)
                {
                    LogWithId(DeviceName, "A valid filename must be specified!");
                    return -1;
                }

                // With cover "c.tif" the list becomes ["c.tif", "a.tif", "b.tif"], so the cover is
                // sent first.
                if (cover != null && cover.Length > 0)
                {
                    string[] fn2 = new string[filenames.Length + 1];

                    fn2[0] = cover;

                    Array.Copy(filenames, 0, fn2, 1, filenames.Length);

                    filenames = fn2;
                }

                for (int i = 0; i < filenames.Length; i++)
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(filenames[i]);

                    // Every file, cover included, must exist before anything is sent; the first
                    // missing one ends the call with -1 and the finally frees the port.
                    if (!fileInfo.Exists)
                    {
                        LogWithId(DeviceName, "FaxResource::SendFax - File does not exist: {0}",
                            filenames[i]);
                        return -1;
                    }

                    // Names are replaced by full paths in place, so the service receives absolute
                    // paths.
                    filenames[i] = fileInfo.FullName;
                }

                HmpElements.Interface.MFaxAction fxAction =
                    new HmpElements.Interface.MFaxAction();
                fxAction.Action = "SendFax";
                fxAction.FaxHandle = HmpElementsHandle;
                fxAction.Filenames = filenames;
                // The cover is passed both as the first entry in Filenames and separately here.
                fxAction.Cover = cover;
                fxAction.Csid = send_csid;
                fxAction.DeviceHandle = chDevice.HmpElementsHandle;
                fxAction.HeaderText = header_text;

                int result = SendAndWait(fxAction);

                HmpElements.Interface.MFaxEvent lastEvent =
                    Interlocked.CompareExchange(ref m_LastMFaxEvent,
                                                null,
                                                null);

                if (lastEvent != null)
                {
                    HmpElements.Interface.FaxEventStats fxStats =
                        lastEvent.FaxEventStats;

                    if (fxStats != null)
                    {
                        items_sent = fxStats.PagesReceived + fxStats.PagesTransmitted;
                        // For a send, the identifier returned to the caller is the TxSenderIdent
                        // from the final event's statistics.
                        received_csid = fxStats.TxSenderIdent;
                    }
                }

                return result;
            }
            catch (HmpElements.Interface.HangupException)
            {
                return -1;
            }
            catch (Exception e)
            {
                cti.LogMessage("Exception in FaxResource::SendFax(): " + e.Message + "\r\n" +
                    e.StackTrace);

                try
                {
                    Exception eInner;

                    for (eInner = e.InnerException; eInner != null; eInner = eInner.InnerException)
                    {
                        cti.LogMessage("Inner Exception: " + eInner.Message + "\r\n" + eInner.StackTrace);
                    }
                }
                catch (Exception)
                {
                }

                return -1;
            }
            finally
            {
                //
                // Set us free
                //
                m_FaxState = FaxState.Idle;
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }

        /// <summary>
        /// Sends an action and blocks the calling thread until PostFaxEvent sets m_FaxEvent or
        /// shutdown is signalled; it does not time out.
        /// </summary>
        private int SendAndWait(HmpElements.Interface.Message message)
        {
            // Reset before sending so that a completion signal, or the stats, left over from an
            // earlier fax cannot reach this one; the outcome comes only from PostFaxEvent.
            m_FaxEvent.Reset();
            Interlocked.Exchange(ref m_LastMFaxEvent, null);

            HmpElements.Interface.MFaxReply fxReply =
                (HmpElements.Interface.MFaxReply)
                HmpElements.Interface.ClientConnection.SendMessageAsync(message);

            // A rejected action sends no fax event, so there is nothing to wait for.
            if (fxReply.Result < 0)
            {
                LogWithId(DeviceName, "FaxResource::SendAndWait - Rejected: {0}.   Returning -1", fxReply.Result);
                return -1;
            }

            // Index 0 is shutdown and index 1 is the fax event, following the order built in the
            // constructor.
            switch (WaitHandle.WaitAny(m_WaitHandles))
            {
                //
                // System Shutdown
                //
                case 0:
                    LogWithId(DeviceName, "FaxResource::SendAndWait - System Shutdown.   Returning -1");
                    return -1;
                default:
                    // Taking the same lock PostFaxEvent holds while it writes TermCode makes this
                    // read see the value written before the event was set.
                    lock (this)
                    {
                        LogWithId(DeviceName, "FaxResource::SendAndWait - Event or Timeout.   Returning {0}",
                            TermCode);
                        return TermCode;
                    }
            }
        }

        /// <summary>
        /// The Event Dispatch For Fax Event.    This is *not* a thread in 
        /// the context of the Socket Receiving Loop
        /// </summary>
        /// <param name="mFaxEvent"></param>
        public void PostFaxEvent(HmpElements.Interface.MFaxEvent mFaxEvent)
        {
            if (mFaxEvent.FaxEventStats != null)
            {
                LogWithId(DeviceName, "FaxResource::PostFaxEvent - {0}:{1}:{2}:{3}",
                            mFaxEvent.FaxEventType.ToString(),
                            mFaxEvent.FaxEventStats.TxSenderIdent,
                            mFaxEvent.FaxEventStats.RxSenderIdent,
                            mFaxEvent.FaxEventStats.PagesReceived +
                                mFaxEvent.FaxEventStats.PagesTransmitted);
            }
            else
            {
                LogWithId(DeviceName, "FaxResource::PostFaxEvent - {0} - No Event Stats Supplied",
                    mFaxEvent.FaxEventType.ToString());
            }

            lock (this)
            {
                // Stored before the switch, so even a page-break event replaces the stats that
                // GetFaxResult and the ref outputs will read.
                Interlocked.Exchange(ref m_LastMFaxEvent, mFaxEvent);

                switch (mFaxEvent.FaxEventType)
                {
                    case HmpElements.Interface.FaxEventType.FaxCompletedNormally:
                        // Completion and hangup both give 0, so a caller cannot tell them apart
                        // from the return value.
                        TermCode = 0;
                        // TermCode is written before Set, so the released waiter reads the final
                        // code.
                        m_FaxEvent.Set();
                        break;
                    case HmpElements.Interface.FaxEventType.FaxCompletedOnHangup:
                        TermCode = 0;
                        m_FaxEvent.Set();
                        break;
                    case HmpElements.Interface.FaxEventType.FaxPageBreak:
                        // Page breaks do not set m_FaxEvent, so SendAndWait keeps waiting for the
                        // final event.
                        FaxCallBack localFaxCallBack =
                            Interlocked.CompareExchange(ref m_FaxCallBack,
                                                        null, null);

                        if (localFaxCallBack != null)
                        {
                            WaitCallback wcb = new WaitCallback(PostFaxEventWCB);
                            // Queuing to the pool keeps the user callback from running inside
                            // lock(this) or on the dispatching thread. A slow callback therefore
                            // cannot hold up completion signalling.
                            ThreadPool.QueueUserWorkItem(wcb, mFaxEvent);
                        }

                        break;
                    case HmpElements.Interface.FaxEventType.FaxError:
                        TermCode = -1;
                        m_FaxEvent.Set();
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the page-break callback arguments from the event and calls the callback on a
        /// thread-pool thread.
        /// </summary>
        private void PostFaxEventWCB(object obj)
        {
            HmpElements.Interface.MFaxEvent mFaxEvent =
                (HmpElements.Interface.MFaxEvent)obj;

            int pageMaybe = 0;
            // Whole seconds since the operation began, truncated by the cast; for example 12.9
            // seconds gives 12.
            int elapsed = (int)((DateTime.Now - m_FaxStart).TotalSeconds);
            string stationId = "";

            // Read again here because SetFaxCallBack may have changed or cleared the callback
            // after the work item was queued.
            FaxCallBack localFaxCallBack =
                Interlocked.CompareExchange(ref m_FaxCallBack,
                                            null, null);

            if (mFaxEvent.FaxEventStats != null)
            {
                pageMaybe = mFaxEvent.FaxEventStats.PagesReceived +
                    mFaxEvent.FaxEventStats.PagesTransmitted;

                // While sending, the transmitting identifier is reported; in any other state, the
                // receiving one. A null identifier leaves the empty string.
                if (m_FaxState == FaxState.SendingFax)
                {
                    if (mFaxEvent.FaxEventStats.TxSenderIdent != null)
                    {
                        stationId = mFaxEvent.FaxEventStats.TxSenderIdent;
                    }
                }
                else if (mFaxEvent.FaxEventStats.RxSenderIdent != null)
                {
                    stationId = mFaxEvent.FaxEventStats.RxSenderIdent;
                }
            }

            if (localFaxCallBack != null)
            {
                // The callback receives IndexHandle, the 1-based position used by FindFax, not the
                // Device handle.
                localFaxCallBack(IndexHandle, pageMaybe, elapsed,
                        stationId);
            }
        }

        /// <summary>
        /// Installs the page-break callback atomically, replacing any earlier one; null turns
        /// callbacks off. It always returns 0.
        /// </summary>
        public int SetFaxCallBack(FaxCallBack faxPageBreak)
        {

            Interlocked.Exchange(ref m_FaxCallBack,
                                 faxPageBreak);

            return 0;
        }

        /// <summary>
        /// Passes mode to the service unchanged and returns the service's reply code as is.
        /// </summary>
        public int SetFaxMode(int mode)
        {
            HmpElements.Interface.MFaxAction fxAction =
                new HmpElements.Interface.MFaxAction();
            fxAction.Action = "SetFaxMode";
            fxAction.FaxHandle = HmpElementsHandle;
            fxAction.ParmInt = mode;

            HmpElements.Interface.MFaxReply fxReply =
                (HmpElements.Interface.MFaxReply)
                HmpElements.Interface.ClientConnection.SendMessageAsync(fxAction);

            Log("HmpInterface::SetFaxMode() - Reply: {0}",
                fxReply.Result);

            return fxReply.Result;
        }


        /// <summary>
        /// Maps a T.30 message code to an integer for ATFX_PHDCMD and ATFX_PHDRPY. Values overlap:
        /// MPS and MCF both give 1, EOM and RTN both give 2. Unlisted codes give -1.
        /// </summary>
        private int MapMessageCode(HmpElements.Interface.FaxMessageCode faxMessageCode)
        {
        	switch(faxMessageCode)
        	{
                case HmpElements.Interface.FaxMessageCode.T30_PIN: return 5;		// Fax: Procedure Interrupt Negative
				case    HmpElements.Interface.FaxMessageCode.T30_EOP: return 0;		// Fax: End Of Procedure
				case    HmpElements.Interface.FaxMessageCode.T30_MPS: return 1;		// Fax: Multi-Page Signal
				case    HmpElements.Interface.FaxMessageCode.T30_EOM: return 2;		// Fax: End Of Message
        		case	HmpElements.Interface.FaxMessageCode.T30_PRI_EOP: return 16;	// Fax: Pri Interrupt - End Of Procedure
        		case	HmpElements.Interface.FaxMessageCode.T30_PRI_MPS: return 17;	// Fax: Pri Interrupt - Multi-Page Signal
        		case	HmpElements.Interface.FaxMessageCode.T30_PRI_EOM: return 18;	// Fax: Pri Interrupt - End Of Message
            	case	HmpElements.Interface.FaxMessageCode.T30_MCF: return 1;			// Fax: ATFXMSG:MessageConfirmation
            	case	HmpElements.Interface.FaxMessageCode.T30_RTN: return 2;			// Fax: ATFXMSG:RetrainNegative
            	case	HmpElements.Interface.FaxMessageCode.T30_PIP: return 4;			// Fax: ATFXMSG:ProcedureInterruptPositive
				default: 								return -1;		// indicete failure
			}
    	}

        /// <summary>
        /// Answers a query about the last fax from the stored event's statistics, chosen by the
        /// parm string. It returns -1 when there is no event or no statistics, and for unknown
        /// parms.
        /// </summary>
        public int GetFaxResult(string parm)
        {
            HmpElements.Interface.MFaxEvent lastEvent =
                Interlocked.CompareExchange(ref m_LastMFaxEvent,
                                            null,
                                            null);

            if (lastEvent == null)
            {
                LogWithId(DeviceName, "HmpFax::GetFaxResult() No Event Data Available.");
                return -1;
            }

            if (lastEvent.FaxEventStats == null)
            {
                LogWithId(DeviceName, "HmpFax::GetFaxResult() No Event Stats Available.");
                return -1;
            }

            HmpElements.Interface.FaxEventStats fxStats = lastEvent.FaxEventStats;

            switch (parm)
            {
                case "ATFX_CODING":
                    // Encodings 1, 2 and 3 become 0, 1 and 2; any other value is logged and gives
                    // -1.
                    switch(fxStats.Encoding)
                    {
                        case 1: return 0;
                        case 2: return 1;
                        case 3: return 2;
                        default:
                            LogWithId(DeviceName, "HmpFax::GetFaxResult() Unknown Coding Mapping for ATFX_CODING.");
                            return -1;
                    }


                // Both the command and the reply queries read the same FaxMessageCode field, so
                // they return the same value.
                case "ATFX_PHDCMD": return MapMessageCode(fxStats.FaxMessageCode);
                case "ATFX_PHDRPY": return MapMessageCode(fxStats.FaxMessageCode);
                case "ATFX_WIDTH": return fxStats.Width;
                case "ATFX_RESLN":
                    // The vertical resolution is reduced to two values: for example 7700 gives
                    // 196, while 3850 or exactly 5787 gives 98.
                    if (fxStats.YRresolution > 5787)
                        return 196;
                    else
                        return 98;

                case "ATFX_SCANLINES": return -1;
                // This query returns the error-correcting-mode retry count.
                case "ATFX_BADSCANLINES": return fxStats.ErrorCorrectingModeRetries;
                case "ATFX_SPEED": return fxStats.BitRate;
                case "ATFX_STATE":
                    // Reports the port's current state, not the state during the stored event.
                    // After SendFax or ReceiveFax has returned, the finally has already set Idle,
                    // so this gives 1.
                    switch(m_FaxState)
                    {
                        case FaxState.Idle: return 1;
                        case FaxState.ReceivingFax: return 9;
                        case FaxState.SendingFax: return 8;
                        default: return -1;
                    }

                case "ATFX_TRCOUNT": return fxStats.ImageSize;
                // A fixed value, independent of the statistics.
                case "ATFX_BSTAT": return 0x0f00;
                case "ATFX_RTNPAGES": return -1; // not supported
                case "ATFX_ESTAT":
                    // Translates the service's error code into a numeric status. Codes with no
                    // counterpart, and any code not listed, give -999.
                    switch(fxStats.FaxErrorCode)
                    {
                        case HmpElements.Interface.FaxErrorCode.FM_Complete: return 0;
                        case HmpElements.Interface.FaxErrorCode.FM_ProtoerrTTCSent: return 201;
                        case HmpElements.Interface.FaxErrorCode.FM_ReceiveCSInvalid: return -999;
                        case HmpElements.Interface.FaxErrorCode.FM_ReceiveCSTimeout: return 100;
                        case HmpElements.Interface.FaxErrorCode.FM_ReceiveCSTooManyRetries: return -999;
                        case HmpElements.Interface.FaxErrorCode.FM_ReceiveNoPage: return 204;
                        case HmpElements.Interface.FaxErrorCode.FM_ReceivePageInvalid: return -999;
                        case HmpElements.Interface.FaxErrorCode.FM_ReceivePageTruncated: return 203;
                        case HmpElements.Interface.FaxErrorCode.FM_ReceiveTooManyRetryAttempts: return -999;
                        case HmpElements.Interface.FaxErrorCode.FM_RxAbortedByUser: return 109;
                        case HmpElements.Interface.FaxErrorCode.FM_RxAbortPRI_RTN: return 108;
                        case HmpElements.Interface.FaxErrorCode.FM_RxAbormal: return 111;
                        case HmpElements.Interface.FaxErrorCode.FM_RxInvalidMessageTypeReceived: return 202;
                        case HmpElements.Interface.FaxErrorCode.FM_RxMPS_NoNMF_Error: return -999;
                        case HmpElements.Interface.FaxErrorCode.FM_RxMPS_Error: return 103;
                        case HmpElements.Interface.FaxErrorCode.FM_RxNoCompatibility: return 106;
                        case HmpElements.Interface.FaxErrorCode.FM_RxNoDIS_DTC_DSR: return 211;
                        case HmpElements.Interface.FaxErrorCode.FM_RxPageError: return 102;
                        case HmpElements.Interface.FaxErrorCode.FM_RxPage_And_PRI_Error: return 110;
                        case HmpElements.Interface.FaxErrorCode.FM_RxPage_And_Session_Error: return 101;
                        case HmpElements.Interface.FaxErrorCode.FM_RxPartial: return 104;
                        case HmpElements.Interface.FaxErrorCode.FM_RxUserRejection: return 107;
                        case HmpElements.Interface.FaxErrorCode.FM_TxNoDIS_DTC_DSR: return 210;
                        case HmpElements.Interface.FaxErrorCode.FM_TxNoDCS_CSI_Received: return 212;
                        case HmpElements.Interface.FaxErrorCode.FM_TFFd_PageNotFound: return 121;
                        case HmpElements.Interface.FaxErrorCode.FM_TFFd_ZeroByteFile: return -999;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitATI: return 195;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitCLS_ProtoError: return 194;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitCLS_Rejected: return 193;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitMPS_EOPError: return 114;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitMPS_ProtoError: return 115;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitMPS_RTN_CFR: return 117;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitMPS_RTP_CFR: return 116;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitMPS_RTX_ProtoError: return 118;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitMPS_Timeout1: return 112;
                        case HmpElements.Interface.FaxErrorCode.FM_TxMPS_Timeout2: return 127;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitPartialPage: return 128;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitPartialPageBadMCF: return 129;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitPartialPageCTC_FTT_CFR: return 130;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitPartialPageRTN: return 132;
                        case HmpElements.Interface.FaxErrorCode.FM_TransmitPartialPageRTP: return 131;
                        default: return -999;
                    }
                // The same received-plus-transmitted page sum that SendFax and ReceiveFax return
                // through their ref parameters.
                case "ATFX_PGXFER": return fxStats.PagesReceived + fxStats.PagesTransmitted;
                case "ATFX_BADPAGE": return -1;     // Not supported
                case "ATFX_TERMMSK": return 1;          // NULL event mask
                case "ATFX_TFBADTAG": return -1;    // Not supported
                case "ATFX_TFPGBASE": return 0;     // Not supported
                case "ATFX_TFNOTAG":  return -1;    // Not supported
                case "ATFX_ECM":
                    // Returned straight from the statistics without mapping.
                    return fxStats.ErrorCorrectingMode;
                default:
                    LogWithId(DeviceName, "HmpFax::GetFaxResult() - Invalid parm supplied.");
                    return -1;
            }
        }
    }
}
