/*
 * Drives one voice device by sending request messages over ClientConnection and blocking until a
 * completion event arrives. Each blocking operation takes the m_Busy flag, builds a message
 * addressed by HmpElementsHandle and calls SendAndWait. SendAndWait then waits for either the
 * shutdown handle or m_DspEvent, which PostEvent sets after storing the termination code, digits
 * and recognition result. Digit notifications reach the user callback one character at a time, by
 * one of two routes chosen by the DigitEventsSingleThreaded setting: a single static queue and
 * thread, or a queue and thread per instance. Number, character, date and time playback first
 * turns its input into comma-separated VapMap indices.
 */
using System;
using System.Collections.Generic;
using HmpElements.Interface;
using System.IO;
using System.Threading;
namespace CTI32NetLib
{
    /// <summary>
    /// Each instance owns one device opened in the constructor. At most one blocking operation runs
    /// on it at a time, enforced through m_Busy rather than locks.
    /// </summary>
    class VoiceResource : Device
    {
        /// <summary>
        /// Auto-reset signal raised by PostEvent when a completion arrives. It sits at index 1 of
        /// m_WaitHandles, and WaitAny resets it automatically when it releases SendAndWait.
        /// </summary>
        public AutoResetEvent m_DspEvent = new AutoResetEvent(false);
        /// <summary>
        /// Loaded per instance from the named file. Its MapNumber and MapEntries results are
        /// comma-separated index strings that the Play methods split and parse with int.Parse.
        /// </summary>
        public VapMap m_VapMap = new VapMap("EnglishVapMap.xml");
        /// <summary>
        /// Order matters: SendAndWait's switch treats the WaitAny result 0 as shutdown and any
        /// other value as a completed operation.
        /// </summary>
        WaitHandle[] m_WaitHandles;
        /// <summary>
        /// Zero when idle and one while a gated operation runs. Only CompareExchange(1, 0) sets it,
        /// and only the finally block of the operation that set it clears it.
        /// </summary>
        int m_Busy;
        /// <summary>
        /// Written by PostEvent under lock(this) and read by SendAndWait under the same lock, so
        /// the value returned matches the last event posted.
        /// </summary>
        public cti.TermCode TermCode;
        /// <summary>
        /// PostEvent replaces this only when an event carries a non-null buffer, so an event
        /// without digits keeps the previous text.
        /// </summary>
        public string DigitBuffer = "";
        /// <summary>
        /// Null means no comfort-noise file. The three values below are only stored here and are
        /// sent with the next SpeechRecognitionStartAsync.
        /// </summary>
        private string m_ComfortNoiseFilename = null;
        /// <summary>
        /// Default comfort-noise delay of 100 ms until SetComfortCSP changes it.
        /// </summary>
        private int m_ComfortNoiseDelay = 100;
        /// <summary>
        /// Default end-of-speech delay of 800 ms until SetEosDelay changes it.
        /// </summary>
        private int m_EndOfSpeechDelay = 800;
        /// <summary>
        /// The recognition word and score come from the last PostEvent and are copied out by
        /// SpeechRecognitionWaitForResult.
        /// </summary>
        private string m_RecognizedWord;
        private int m_Score;

        /// <summary>
        /// Wakes this instance's DigitThread early. Without a signal the thread still polls once a
        /// second.
        /// </summary>
        AutoResetEvent m_DigitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Digit strings posted for this instance, guarded by locking the queue itself. Used only
        /// when digit events are not single-threaded.
        /// </summary>
        Queue<string> m_DigitQueue = new Queue<string>();
        /// <summary>
        /// The user digit callback. It is swapped with Interlocked.Exchange and read with
        /// CompareExchange(ref x, null, null), which atomically returns the current value without
        /// changing it.
        /// </summary>
        OnDigitEvent m_OnDigitEvent;

        /// <summary>
        /// Runs once for the type. When the setting selects single-threaded digit events, one
        /// shared thread serves every instance's callback and no per-instance DigitThread is
        /// started.
        /// </summary>
        static VoiceResource()
        {
            if (CTI32NetLib.Properties.Settings.Default.DigitEventsSingleThreaded)
            {
                ThreadStart ts = new ThreadStart(StaticDigitHandler);
                Thread t = new Thread(ts);
                t.Name = "VoiceResource.StaticDigitHandler";
                t.Start();
            }
        }

        /// <summary>
        /// The as cast yields null when the device found for the handle is not a VoiceResource.
        /// </summary>
        public static VoiceResource FromHandle(int handle)
        {
            return Device.FromHandle(handle) as VoiceResource;
        }


        /// <summary>
        /// Opens the device synchronously by sending the base class's DeviceName and Handle. It
        /// keeps the returned HmpElementsHandle, which every later message on this device carries
        /// as its Handle.
        /// </summary>
        public VoiceResource(string deviceName)
            : base(deviceName)
        {
            MDspOpenInvoke mDspOpenInvoke = new MDspOpenInvoke();
            mDspOpenInvoke.ClientDeviceName = DeviceName;
            mDspOpenInvoke.ClientHandle = Handle;
            // A reply of another type makes this cast throw InvalidCastException out of the
            // constructor, so no half-opened object is returned.
            MDspOpenReply mDspOpenReply = (MDspOpenReply)ClientConnection.SendMessageAsync(mDspOpenInvoke);
            HmpElementsHandle = mDspOpenReply.HmpElementsHandle;

            Log("ChannelResource::VoiceResource - {0} Opened.  Our Handle: {1}  HmpElements Handle {2}",
                deviceName, Handle, HmpElementsHandle);
            // Index 0 is the shutdown handle so that SendAndWait can tell shutdown from an
            // operation's completion event.
            m_WaitHandles = new WaitHandle[2];
            m_WaitHandles[0] = HmpInterface.Shutdown;
            m_WaitHandles[1] = m_DspEvent;

        }

        /// <summary>
        /// Stores one completion's results and releases the waiting operation. The fields are
        /// written before m_DspEvent.Set, inside the same lock SendAndWait takes, so the woken
        /// thread reads this event's values and not a mix with older ones.
        /// </summary>
        public void PostEvent(MDspEventInvoke mDspEventInvoke)
        {
            lock (this)
            {
                LogWithId(DeviceName, "VoiceResource::PostEvent - {0}:{1}", mDspEventInvoke.DspEventType, mDspEventInvoke.DspTerminationCode);
                // A null buffer leaves DigitBuffer as it was. GetDigits empties it beforehand, so
                // in that case it returns an empty string.
                if (mDspEventInvoke.DigitBuffer != null)
                    DigitBuffer = mDspEventInvoke.DigitBuffer;                
                TermCode = mDspEventInvoke.DspTerminationCode;
                m_RecognizedWord = mDspEventInvoke.SpeechRecognitionRecognizedWord;
                m_Score = mDspEventInvoke.SpeechRecognitionScore;
                m_DspEvent.Set();
            }
        }

        /// <summary>
        /// Shared by every instance in single-threaded digit mode. Each queued event carries the
        /// client handle that StaticDigitHandler resolves back to an instance.
        /// </summary>
        private static AutoResetEvent static_digitEvent = new AutoResetEvent(false);
        private static Queue<MDspDigitEventInvoke> static_digitQueue = new Queue<MDspDigitEventInvoke>();

        /// <summary>
        /// Events whose DigitBuffer is null are dropped and never queued. Enqueue and Set happen
        /// under the queue lock, so the handler cannot miss an item between the two steps.
        /// </summary>
        public static void PostStaticDigitEvent(MDspDigitEventInvoke mDspDigitEventInvoke)
        {
            if (mDspDigitEventInvoke.DigitBuffer != null)
            {
                lock (static_digitQueue)
                {
                    static_digitQueue.Enqueue(mDspDigitEventInvoke);
                    static_digitEvent.Set();
                }
            }
        }
        
        /// <summary>
        /// Serves every instance's digit events on one thread until HmpInterface.Stopped is set.
        /// Each pass dequeues at most one event and then waits. Several events posted together can
        /// leave only one signal pending, but the one-second timeout still lets the remaining items
        /// through on later passes.
        /// </summary>
        private static void StaticDigitHandler()
        {
            cti.LogMessage("VoiceResource::StaticDigitHandler Start.");

            while (!HmpInterface.Stopped)
            {
                try
                {
                    bool gotDigit = false;
                    MDspDigitEventInvoke ev = null;

                    // The lock covers only the dequeue, so posters are never blocked while user
                    // callbacks run.
                    lock (static_digitQueue)
                    {
                        if (static_digitQueue.Count > 0)
                        {
                            ev = static_digitQueue.Dequeue();
                            gotDigit = true;
                        }
                    }

                    if (gotDigit)
                    {
                        VoiceResource voiceResource = VoiceResource.FromHandle(ev.Handle);
                        LogWithId(voiceResource.DeviceName, "VoiceResource::PostStaticDigitEvent - {0}", ev.DigitBuffer);
                        // Atomic snapshot of the callback. A callback cleared after this read
                        // still receives the digits of this event.
                        OnDigitEvent threadDigitEvent = Interlocked.CompareExchange(ref voiceResource.m_OnDigitEvent, null, null);

                        if (threadDigitEvent != null)
                        {
                            string s = ev.DigitBuffer;
                            // Each character of the buffer is a separate callback with the same
                            // handle. For example, "12#" produces three calls with '1', '2' and
                            // '#'.
                            for (int i = 0; i < s.Length; ++i)
                            {
                                char c = s[i];
                                if (threadDigitEvent != null)
                                {
                                    threadDigitEvent(voiceResource.Handle, c);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    cti.LogMessage("Digit Thread Exception: " + ex.Message);
                }
                // Returns as soon as a new event is signalled, or after 1000 ms so the Stopped
                // flag is rechecked.
                static_digitEvent.WaitOne(1000, false);
            }
            cti.LogMessage("VoiceResource::StaticDigitHandler Exit.");
        }

        /// <summary>
        /// Per-instance route for digit events, drained by DigitThread. The buffer is logged before
        /// the null check, so null events still appear in the log but are not queued.
        /// </summary>
        public void PostDigitEvent(MDspDigitEventInvoke mDspDigitEventInvoke)
        {
            LogWithId(DeviceName, "VoiceResource::PostDigitEvent - {0}", mDspDigitEventInvoke.DigitBuffer);
            if (mDspDigitEventInvoke.DigitBuffer != null)
            {
                lock (m_DigitQueue)
                {
                    m_DigitQueue.Enqueue(mDspDigitEventInvoke.DigitBuffer);
                    m_DigitEvent.Set();
                }
            }
        }

        /// <summary>
        /// Runs one request to completion. The caller must hold m_Busy. The synchronous reply only
        /// acknowledges the request, and the result comes later through PostEvent. The returned
        /// TermCode is the one stored by the event that released the wait.
        /// </summary>
        cti.TermCode SendAndWait(Message message)
        {

            // Clears any signal left by an earlier event, so a stale completion cannot release
            // this wait before the new request has finished.
            m_DspEvent.Reset();
            MOkReply mOkReply = (MOkReply)ClientConnection.SendMessageAsync(message);
            // No timeout is passed, so the call returns only when shutdown is signalled or
            // PostEvent fires. Time limits travel inside the message itself.
            switch (WaitHandle.WaitAny(m_WaitHandles))
            {
                // If both handles are signalled, WaitAny returns the lowest index, so shutdown
                // takes precedence over a pending completion.
                case 0:
                    LogWithId(DeviceName, "VoiceResource::SendAndWait - System Shutdown.   Returning TM_ERROR");
                    return cti.TermCode.TM_ERROR;
                default:
                    {
                        lock (this)
                        {
                            LogWithId(DeviceName, "VoiceResource::SendAndWait - Event or Timeout.   Returning {0}", TermCode);
                            return TermCode;
                        }
                    }
            }
        }

        /// <summary>
        /// Plays a file and returns its termination code. A busy device or a missing file gives
        /// TM_ERROR, and a HangupException gives TM_LCOFF. Any other exception is logged with its
        /// inner-exception chain and also gives TM_ERROR. Early returns inside try still pass
        /// through finally, so m_Busy is always released.
        /// </summary>
        public cti.TermCode Play(DataFormat dataFormat, Codec codec, string FileName, string digmask, int ClearDigitBuffer, bool fileIsStreaming)
        {
            // CompareExchange returns the old value: 0 means this call now owns the device, and 1
            // means another operation is running.
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            // The busy return sits outside try on purpose, so the finally block cannot clear a
            // flag owned by the operation that is still running.
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::Play - Device Is Currently Busy...");
                return cti.TermCode.TM_ERROR;
            }

            try
            {
                LogWithId(DeviceName, "VoiceResource::Play - {0}:{1}:{2}", FileName, digmask, ClearDigitBuffer);
                // A relative name is resolved against the current directory, and the full path is
                // what the message carries.
                FileInfo fileInfo = new FileInfo(FileName);
                if (!fileInfo.Exists)
                {
                    LogWithId(DeviceName, "VoiceResource::Play - File does not exist");
                    return cti.TermCode.TM_ERROR;
                }
                MDspPlayInvoke mDspPlayInvoke = new MDspPlayInvoke();
                mDspPlayInvoke.Handle = HmpElementsHandle;
                mDspPlayInvoke.DataFormat = dataFormat;
                mDspPlayInvoke.Codec = codec;
                mDspPlayInvoke.Filename = fileInfo.FullName;
                mDspPlayInvoke.TerminationDigits = digmask;
                // Any nonzero int counts as true, so 2 behaves like 1.
                mDspPlayInvoke.ClearDigitBuffer = ClearDigitBuffer == 0 ? false : true;
                mDspPlayInvoke.FileIsStreaming = fileIsStreaming;
                return SendAndWait(mDspPlayInvoke);
            }
            catch (HangupException)
            {
                return cti.TermCode.TM_LCOFF;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::Play(): " + ex.Message + "\r\n" + ex.StackTrace);
                // Exceptions raised while logging the inner chain are swallowed, so the method
                // still returns TM_ERROR rather than throwing.
                try
                {
                    for (Exception e = ex.InnerException; e != null; e = e.InnerException)
                    {
                        cti.LogMessage("Inner Exception: " + e.Message + "\r\n" + e.StackTrace);
                    }
                }
                catch (Exception)
                {
                }
                return cti.TermCode.TM_ERROR;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }

        /// <summary>
        /// Plays audio from memory. It uses the same busy gate and error mapping as the file
        /// overload, but has no file check and logs only the top-level exception message.
        /// </summary>
        public cti.TermCode Play(DataFormat dataFormat, Codec codec, byte[] buffer, string digmask, int ClearDigitBuffer)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::Play - Device Is Currently Busy...");
                return cti.TermCode.TM_ERROR;
            }

            try
            {
                LogWithId(DeviceName, "VoiceResource::Play - {0}:{1}:{2}", "Memory Buffer Play", digmask, ClearDigitBuffer);
                MDspPlayInvoke mDspPlayInvoke = new MDspPlayInvoke();
                mDspPlayInvoke.Handle = HmpElementsHandle;
                mDspPlayInvoke.DataFormat = dataFormat;
                mDspPlayInvoke.Codec = codec;
                // With no filename, the audio comes from the buffer argument instead of a path.
                mDspPlayInvoke.Filename = null;
                mDspPlayInvoke.Buffer = buffer;
                mDspPlayInvoke.TerminationDigits = digmask;
                mDspPlayInvoke.ClearDigitBuffer = ClearDigitBuffer == 0 ? false : true;
                return SendAndWait(mDspPlayInvoke);
            }
            catch (HangupException)
            {
                return cti.TermCode.TM_LCOFF;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::Play(): " + ex.Message);
                return cti.TermCode.TM_ERROR;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }


        /// <summary>
        /// Speaks a number using the index list VapMap builds from a prompt file. It uses the same
        /// busy, existence and error handling as Play.
        /// </summary>
        public cti.TermCode PlayNumber(DataFormat dataFormat, Codec codec, string FileName, string numberString,
            string format_spoken, string TermDigits, int ClearDigitBuffer)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::PlayNumber - Device Is Currently Busy...");
                return cti.TermCode.TM_ERROR;
            }
            try
            {
                LogWithId(DeviceName, "VoiceResource::PlayNumber - {0}:{1}:{2}:{3}", FileName, numberString, TermDigits, ClearDigitBuffer);
                FileInfo fileInfo = new FileInfo(FileName);
                if (!fileInfo.Exists)
                {
                    LogWithId(DeviceName, "VoiceResource::PlayNumber - File does not exist");
                    return cti.TermCode.TM_ERROR;
                }

                FormatSpoken formatSpoken = FormatSpoken.Standard;
                // "1" selects Intelligently and "2" selects Currency. Any other value, including
                // null, leaves Standard, since there is no default case.
                switch (format_spoken)
                {
                    case "1": formatSpoken = FormatSpoken.Intelligently; break;
                    case "2": formatSpoken = FormatSpoken.Currency; break;
                }
                string vapIndices = m_VapMap.MapNumber(numberString, formatSpoken);
                LogWithId(DeviceName, "PlayNumber: {0}", vapIndices);
                // The mapped string is split on commas and each piece is parsed. For example,
                // "4,17" becomes indices {4, 17}. A piece that is not an integer throws
                // FormatException, which returns TM_ERROR.
                string[] indices = vapIndices.Split(',');
                MDspPlayVapInvoke mDspPlayInvoke = new MDspPlayVapInvoke();
                mDspPlayInvoke.Handle = HmpElementsHandle;
                mDspPlayInvoke.DataFormat = dataFormat;
                mDspPlayInvoke.Codec = codec;
                mDspPlayInvoke.Filename = fileInfo.FullName;
                mDspPlayInvoke.Indices = new int[indices.Length];
                for (int i = 0; i < indices.Length; ++i)
                {
                    mDspPlayInvoke.Indices[i] = int.Parse(indices[i]);
                }
                mDspPlayInvoke.ClearDigitBuffer = ClearDigitBuffer == 0 ? false : true;
                mDspPlayInvoke.TerminationDigits = TermDigits;
                return SendAndWait(mDspPlayInvoke);
            }
            catch (HangupException)
            {
                return cti.TermCode.TM_LCOFF;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::PlayNumber(): " + ex.Message);
                return cti.TermCode.TM_ERROR;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }

        /// <summary>
        /// Plays caller-supplied indices from a prompt file. For example, "1,5,9" becomes {1, 5,
        /// 9}. int.Parse accepts surrounding spaces, so "1, 5" also works. An empty string or a
        /// trailing comma yields an empty piece that fails to parse, and a null string throws; all
        /// of these return TM_ERROR.
        /// </summary>
        public cti.TermCode PlayVap(DataFormat dataFormat, Codec codec, string filename, string indicesToPlay, string TermDigits, int ClearDigitBuffer)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::PlayVap - Device Is Currently Busy...");
                return cti.TermCode.TM_ERROR;
            }
            try
            {
                LogWithId(DeviceName, "VoiceResource::PlayVap - {0}:{1}:{2}:{3}", filename, indicesToPlay, TermDigits, ClearDigitBuffer);
                FileInfo fileInfo = new FileInfo(filename);
                if (!fileInfo.Exists)
                {
                    LogWithId(DeviceName, "VoiceResource::Play - File does not exist");
                    return cti.TermCode.TM_ERROR;
                }
                string[] indices = indicesToPlay.Split(',');
                MDspPlayVapInvoke mDspPlayInvoke = new MDspPlayVapInvoke();
                mDspPlayInvoke.Handle = HmpElementsHandle;
                mDspPlayInvoke.DataFormat = dataFormat;
                mDspPlayInvoke.Codec = codec;
                mDspPlayInvoke.Filename = fileInfo.FullName;
                mDspPlayInvoke.Indices = new int[indices.Length];
                for (int i = 0; i < indices.Length; ++i)
                {
                    mDspPlayInvoke.Indices[i] = int.Parse(indices[i]);
                }
                mDspPlayInvoke.ClearDigitBuffer = ClearDigitBuffer == 0 ? false : true;
                mDspPlayInvoke.TerminationDigits = TermDigits;
                return SendAndWait(mDspPlayInvoke);
            }
            catch (HangupException)
            {
                return cti.TermCode.TM_LCOFF;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::PlayVap(): " + ex.Message);
                return cti.TermCode.TM_ERROR;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }

        /// <summary>
        /// Collects digits and reports them through buffer. Times are given in seconds and sent as
        /// milliseconds using Convert.ToInt32, which rounds half to even. For example, 2.5 gives
        /// 2500, and 1.2345 gives 1234.5, which rounds to 1234.
        /// </summary>
        public cti.TermCode GetDigits(int MaxDigits, decimal MaxTime, decimal IDDTimeout, string TermDigits, ref string buffer, int ClearDigitBuffer, bool InterDigitTimeoutStartsAfterFirstDigit)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::GetDigits - Device Is Currently Busy...");
                return cti.TermCode.TM_ERROR;
            }
            try
            {
                LogWithId(DeviceName, "VoiceResource::GetDigits - {0} {1} {2} {3} {4} {5}", MaxDigits, MaxTime, IDDTimeout, TermDigits, ClearDigitBuffer, InterDigitTimeoutStartsAfterFirstDigit);
                MDspGetDigitsInvoke mDspGetDigitsInvoke = new MDspGetDigitsInvoke();
                mDspGetDigitsInvoke.Handle = HmpElementsHandle;
                mDspGetDigitsInvoke.MaximumDigits = MaxDigits;
                mDspGetDigitsInvoke.MaximumTimeMs = Convert.ToInt32(MaxTime * 1000);
                mDspGetDigitsInvoke.InterDigitTimeoutMs = Convert.ToInt32(IDDTimeout * 1000);
                mDspGetDigitsInvoke.ClearDigitBuffer = ClearDigitBuffer == 0 ? false : true;
                mDspGetDigitsInvoke.TerminationDigits = TermDigits;
                mDspGetDigitsInvoke.InterDigitTimeoutStartsAfterFirstDigit = InterDigitTimeoutStartsAfterFirstDigit;
                // Emptied before sending, so the buffer returned holds only what this operation's
                // completion event reports.
                DigitBuffer = "";
                return SendAndWait(mDspGetDigitsInvoke);

            }
            catch (HangupException)
            {
                return cti.TermCode.TM_LCOFF;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::GetDigits(): " + ex.Message);
                return cti.TermCode.TM_ERROR;
            }
            finally
            {
                // Assigned in finally, so the caller also gets the current buffer after a hangup
                // or an exception. A busy return happens before try and leaves buffer untouched.
                buffer = DigitBuffer;
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }
        /// <summary>
        /// Waits for silence with two limits in seconds, each converted to milliseconds like
        /// GetDigits. It uses the same busy gate and error mapping as the other operations.
        /// </summary>
        public cti.TermCode GetSilence(decimal timeout, decimal maxtime)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::GetSilence - Device Is Currently Busy...");
                return cti.TermCode.TM_ERROR;
            }
            try
            {
                LogWithId(DeviceName, "VoiceResource::GetSilence");
                MDspGetSilenceInvoke mDspGetSilenceInvoke = new MDspGetSilenceInvoke();
                mDspGetSilenceInvoke.Handle = HmpElementsHandle;
                // Seconds are turned into milliseconds. For example, 5 becomes 5000.
                mDspGetSilenceInvoke.MaximumSilenceMs = Convert.ToInt32(timeout * 1000);
                mDspGetSilenceInvoke.MaximumTimeMs = Convert.ToInt32(maxtime * 1000);
                return SendAndWait(mDspGetSilenceInvoke);
            }
            catch (HangupException)
            {
                return cti.TermCode.TM_LCOFF;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::GetSilence(): " + ex.Message);
                return cti.TermCode.TM_ERROR;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }
        /// <summary>
        /// Sent with the synchronous SendMessage and without the m_Busy gate, so it can be issued
        /// while another thread is blocked in an operation on this device. It returns 0 unless the
        /// send or the cast throws.
        /// </summary>
        public int StopChannel()
        {
            MDspStopInvoke mDspStopInvoke = new MDspStopInvoke();
            mDspStopInvoke.Handle = HmpElementsHandle;
            MOkReply mOkReply = (MOkReply)ClientConnection.SendMessage(mDspStopInvoke);
            return 0;
        }
        /// <summary>
        /// Raises or clears one QoS alarm type through HmpInterface. Only the exact, case-sensitive
        /// string "On" gives 1, and anything else, including null, gives 0.
        /// </summary>
        public void QosRtpTimeout(string state)
        {
            cti.LogMessage("DevAssignment::QosRtpTimeout() New State: " + state);
            int type = 6;
            int On_Off = 0;
            if (state == "On") On_Off = 1;
            HmpInterface.PerformHmpQosAlarm(Handle, type, On_Off);
        }
        /// <summary>
        /// Same on/off rule as QosRtpTimeout, passing a different alarm type code.
        /// </summary>
        public void QosLostPackets(string state)
        {
            cti.LogMessage("DevAssignment::QosLostPackets() New State: " + state);
            int type = 2;
            int On_Off = 0;
            if (state == "On") On_Off = 1;
            HmpInterface.PerformHmpQosAlarm(Handle, type, On_Off);
        }
        /// <summary>
        /// Same on/off rule as QosRtpTimeout, passing a different alarm type code.
        /// </summary>
        public void QosJitter(string state)
        {
            cti.LogMessage("DevAssignment::QosJitter() New State: " + state);
            int type = 3;
            int On_Off = 0;
            if (state == "On") On_Off = 1;
            HmpInterface.PerformHmpQosAlarm(Handle, type, On_Off);
        }
        /// <summary>
        /// Records to a file and reports the time spent and the resulting file size. The file need
        /// not exist beforehand, so there is no existence check. Errors map as in Play.
        /// </summary>
        public cti.TermCode Record(DataFormat dataFormat, Codec codec, string FileName, decimal MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::Record - Device Is Currently Busy...");
                return cti.TermCode.TM_ERROR;
            }

            try
            {
                LogWithId(DeviceName, "VoiceResource::Record - {0}:{1}:{2}", FileName, digmask, ClearDigitBuffer);
                FileInfo fileInfo = new FileInfo(FileName);
                MDspRecordInvoke mDspRecordInvoke = new MDspRecordInvoke();
                mDspRecordInvoke.Handle = HmpElementsHandle;
                mDspRecordInvoke.DataFormat = dataFormat;
                mDspRecordInvoke.Codec = codec;
                mDspRecordInvoke.Filename = fileInfo.FullName;
                mDspRecordInvoke.MaximumTimeMs = Convert.ToInt32(MaxTime * 1000);
                mDspRecordInvoke.MaximumSilenceMs = Convert.ToInt32(MaxSilence * 1000);
                mDspRecordInvoke.TerminationDigits = digmask;
                mDspRecordInvoke.ClearDigitBuffer = ClearDigitBuffer == 0 ? false : true;
                mDspRecordInvoke.Beep = beep == 0 ? false : true;
                // talk_time is wall-clock time around SendAndWait, including messaging, truncated
                // to whole seconds. For example, 12.9 s gives 12.
                DateTime timer = System.DateTime.Now;
                cti.TermCode retvalue = SendAndWait(mDspRecordInvoke);
                TimeSpan elapsed = System.DateTime.Now - timer;
                talk_time = (int)elapsed.TotalSeconds;
                // Refresh makes Length read the file as it stands after recording. If the file is
                // missing, Length throws and TM_ERROR is returned, with talk_time already set.
                fileInfo.Refresh();
                bytes_recorded = (int)fileInfo.Length;
                return retvalue;
            }
            catch (HangupException)
            {
                return cti.TermCode.TM_LCOFF;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::Record(): " + ex.Message);
                return cti.TermCode.TM_ERROR;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }

        /// <summary>
        /// Dials through the device. A busy device or any exception gives CR_ERROR, and a
        /// HangupException gives CR_STOPD.
        /// </summary>
        public cti.DialResult Dial(string dialstr, int call_progress, decimal maxtime)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::Dial - Device Is Currently Busy...");
                return cti.DialResult.CR_ERROR;
            }

            try
            {
                LogWithId(DeviceName, "VoiceResource::Dial");
                MDspDialInvoke mDspDialInvoke = new MDspDialInvoke();
                mDspDialInvoke.Handle = HmpElementsHandle;
                mDspDialInvoke.DialString = dialstr;
                // Only the three cti call-progress constants are accepted. Any other value throws
                // here, is caught below, and returns CR_ERROR without sending anything.
                switch (call_progress)
                {
                    case cti.CT_CPNONE: mDspDialInvoke.CallProgress = CallProgress.DspCallProgressNone; break;
                    case cti.CT_CPDIAL: mDspDialInvoke.CallProgress = CallProgress.DspCallProgressDXX; break;
                    case cti.CT_CPRXR: mDspDialInvoke.CallProgress = CallProgress.DspCallProgressRXX; break;
                    default: throw new ApplicationException("Invalid Call Progress Value");
                }
                mDspDialInvoke.MaximumTimeMs = Convert.ToInt32(maxtime * 1000);
                cti.TermCode rMessage = SendAndWait(mDspDialInvoke);
                return cti.DialResult.CR_SUCCESS;
            }
            catch (HangupException)
            {
                return cti.DialResult.CR_STOPD;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::Dial(): " + ex.Message);
                return cti.DialResult.CR_ERROR;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }
        /// <summary>
        /// Plays a dual tone with the two frequencies and amplitudes as given. The duration is in
        /// units of 10 ms, so 50 gives 500 ms.
        /// </summary>
        public cti.TermCode PlayTone(int freq1, int freq2, int amp1, int amp2, int duration, string TermDigits, int ClearDigitsBuffer)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::PlayTone - Device Is Currently Busy...");
                return cti.TermCode.TM_ERROR;
            }

            try
            {
                LogWithId(DeviceName, "VoiceResource::PlayTone");
                MDspPlayToneInvoke mDspPlayToneInvoke = new MDspPlayToneInvoke();
                mDspPlayToneInvoke.Handle = HmpElementsHandle;
                mDspPlayToneInvoke.Frequency1 = freq1;
                mDspPlayToneInvoke.Frequency2 = freq2;
                mDspPlayToneInvoke.Amplitude1 = amp1;
                mDspPlayToneInvoke.Amplitude2 = amp2;
                mDspPlayToneInvoke.DurationMs = duration * 10;
                return SendAndWait(mDspPlayToneInvoke);
            }
            catch (HangupException)
            {
                return cti.TermCode.TM_LCOFF;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::PlayTone(): " + ex.Message);
                return cti.TermCode.TM_ERROR;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }

        /// <summary>
        /// Sent without the busy gate and without waiting for a completion event. It returns 0
        /// unless the send or the cast throws.
        /// </summary>
        public int ClearDigitBuffer()
        {
            MDspClearDigitBufferInvoke mDspClearDigitBufferInvoke = new MDspClearDigitBufferInvoke();
            mDspClearDigitBufferInvoke.Handle = HmpElementsHandle;
            MOkReply mOkReply = (MOkReply)ClientConnection.SendMessageAsync(mDspClearDigitBufferInvoke);
            return 0;
        }
        /// <summary>
        /// Asks the device how many digits it holds and returns the reply's Count. It does not use
        /// the busy gate.
        /// </summary>
        public int DigitBufferCount()
        {
            MDspDigitBufferCountInvoke mDspDigitBufferCountInvoke = new MDspDigitBufferCountInvoke();
            mDspDigitBufferCountInvoke.Handle = HmpElementsHandle;
            MDspDigitBufferCountReply mDspDigitBufferCountReply = (MDspDigitBufferCountReply)ClientConnection.SendMessageAsync(mDspDigitBufferCountInvoke);
            return mDspDigitBufferCountReply.Count;
        }
        /// <summary>
        /// Speaks a string character by character. Each character becomes its own VapMap entry, so
        /// "AB1" is looked up as "A", "B" and "1", and the comma-separated indices returned are
        /// played in order.
        /// </summary>
        public cti.TermCode PlayChars(DataFormat dataFormat, Codec codec, string FileName, string charString, string TermDigits, int ClearDigitBuffer)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::PlayChars - Device Is Currently Busy...");
                return cti.TermCode.TM_ERROR;
            }
            try
            {
                LogWithId(DeviceName, "VoiceResource::PlayChars - {0}:{1}:{2}:{3}", FileName, charString, TermDigits, ClearDigitBuffer);
                FileInfo fileInfo = new FileInfo(FileName);
                if (!fileInfo.Exists)
                {
                    LogWithId(DeviceName, "VoiceResource::PlayChars - File does not exist");
                    return cti.TermCode.TM_ERROR;
                }
                string[] arInput = new string[charString.Length];
                for (int i = 0; i < charString.Length; ++i)
                {
                    arInput[i] = charString[i].ToString();
                }
                string vapIndices = m_VapMap.MapEntries(arInput);
                LogWithId(DeviceName, "PlayChars: {0}", vapIndices);
                string[] indices = vapIndices.Split(',');
                MDspPlayVapInvoke mDspPlayInvoke = new MDspPlayVapInvoke();
                mDspPlayInvoke.Handle = HmpElementsHandle;
                mDspPlayInvoke.DataFormat = dataFormat;
                mDspPlayInvoke.Codec = codec;
                mDspPlayInvoke.Filename = fileInfo.FullName;
                mDspPlayInvoke.Indices = new int[indices.Length];
                for (int i = 0; i < indices.Length; ++i)
                {
                    mDspPlayInvoke.Indices[i] = int.Parse(indices[i]);
                }
                mDspPlayInvoke.ClearDigitBuffer = ClearDigitBuffer == 0 ? false : true;
                mDspPlayInvoke.TerminationDigits = TermDigits;
                return SendAndWait(mDspPlayInvoke);
            }
            catch (HangupException)
            {
                return cti.TermCode.TM_LCOFF;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::PlayChars(): " + ex.Message);
                return cti.TermCode.TM_ERROR;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }
        /// <summary>
        /// Speaks a date as month, day and year from a prompt file. Month and day indices are built
        /// directly from the date, while the year goes through MapNumber in Intelligently mode.
        /// </summary>
        public cti.TermCode PlayDate(DataFormat dataFormat, Codec codec, string FileName, System.DateTime date, string TermDigits, int ClearDigitBuffer)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::PlayDate - Device Is Currently Busy...");
                return cti.TermCode.TM_ERROR;
            }
            try
            {
                LogWithId(DeviceName, "VoiceResource::PlayDate - {0}:{1}:{2}:{3}", FileName, date, TermDigits, ClearDigitBuffer);
                FileInfo fileInfo = new FileInfo(FileName);
                if (!fileInfo.Exists)
                {
                    LogWithId(DeviceName, "VoiceResource::PlayDate - File does not exist");
                    return cti.TermCode.TM_ERROR;
                }
                string year = date.ToString("yyyy");
                // The month index is "2" followed by the two-digit month and the day index is "3"
                // followed by the two-digit day. For example, month 3 gives 203 and day 7 gives
                // 307. Day indices share the form PlayOrdinal builds, so day 21 and ordinal "21"
                // both give 321.
                string month = "2" + date.ToString("MM");
                string day = "3" + date.ToString("dd");
                string yearVapIndex = m_VapMap.MapNumber(year, FormatSpoken.Intelligently);
                string dateIndices = month + "," + day + "," + yearVapIndex;
                LogWithId(DeviceName, "PlayDate: {0}", dateIndices);
                string[] indices = dateIndices.Split(',');
                MDspPlayVapInvoke mDspPlayInvoke = new MDspPlayVapInvoke();
                mDspPlayInvoke.Handle = HmpElementsHandle;
                mDspPlayInvoke.DataFormat = dataFormat;
                mDspPlayInvoke.Codec = codec;
                mDspPlayInvoke.Filename = fileInfo.FullName;
                mDspPlayInvoke.Indices = new int[indices.Length];
                for (int i = 0; i < indices.Length; ++i)
                {
                    mDspPlayInvoke.Indices[i] = int.Parse(indices[i]);
                }
                mDspPlayInvoke.ClearDigitBuffer = ClearDigitBuffer == 0 ? false : true;
                mDspPlayInvoke.TerminationDigits = TermDigits;
                return SendAndWait(mDspPlayInvoke);
            }
            catch (HangupException)
            {
                return cti.TermCode.TM_LCOFF;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::PlayDate(): " + ex.Message);
                return cti.TermCode.TM_ERROR;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }
        /// <summary>
        /// Plays a single index derived from charString. PadLeft never truncates, so "123" becomes
        /// "3123", and a null string throws and returns TM_ERROR.
        /// </summary>
        public cti.TermCode PlayOrdinal(DataFormat dataFormat, Codec codec, string FileName, string charString, string TermDigits, int ClearDigitBuffer)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::PlayOrdinal - Device Is Currently Busy...");
                return cti.TermCode.TM_ERROR;
            }
            try
            {
                LogWithId(DeviceName, "VoiceResource::PlayOrdinal - {0}:{1}:{2}:{3}", FileName, charString, TermDigits, ClearDigitBuffer);
                FileInfo fileInfo = new FileInfo(FileName);
                if (!fileInfo.Exists)
                {
                    LogWithId(DeviceName, "VoiceResource::PlayOrdinal - File does not exist");
                    return cti.TermCode.TM_ERROR;
                }
                // The index is "3" followed by the number in two digits. For example, "3" gives 303
                // and "21" gives 321. Non-digit text throws and returns TM_ERROR.
                string index = "3" + charString.PadLeft(2, '0');
                LogWithId(DeviceName, "PlayOrdinal: {0}", index);
                MDspPlayVapInvoke mDspPlayInvoke = new MDspPlayVapInvoke();
                mDspPlayInvoke.Handle = HmpElementsHandle;
                mDspPlayInvoke.DataFormat = dataFormat;
                mDspPlayInvoke.Codec = codec;
                mDspPlayInvoke.Filename = fileInfo.FullName;
                mDspPlayInvoke.Indices = new int[1];
                mDspPlayInvoke.Indices[0] = int.Parse(index);
                mDspPlayInvoke.ClearDigitBuffer = ClearDigitBuffer == 0 ? false : true;
                mDspPlayInvoke.TerminationDigits = TermDigits;
                return SendAndWait(mDspPlayInvoke);
            }
            catch (HangupException)
            {
                return cti.TermCode.TM_LCOFF;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::PlayOrdinal(): " + ex.Message);
                return cti.TermCode.TM_ERROR;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }
        /// <summary>
        /// Speaks "hours:minutes" as hour, minutes and am or pm. Text without a colon fails on
        /// lines[1] and returns TM_ERROR. Any part after a second colon is ignored. Minutes go to
        /// MapNumber exactly as written, so "05" keeps its leading zero.
        /// </summary>
        public cti.TermCode PlayTime(DataFormat dataFormat, Codec codec, string FileName, string charString, string TermDigits, int ClearDigitBuffer)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::PlayTime - Device Is Currently Busy...");
                return cti.TermCode.TM_ERROR;
            }
            try
            {
                LogWithId(DeviceName, "VoiceResource::PlayTime - {0}:{1}:{2}:{3}", FileName, charString, TermDigits, ClearDigitBuffer);
                FileInfo fileInfo = new FileInfo(FileName);
                if (!fileInfo.Exists)
                {
                    LogWithId(DeviceName, "VoiceResource::PlayTime - File does not exist");
                    return cti.TermCode.TM_ERROR;
                }
                string timeFile = "";
                string[] lines = charString.Split(':');
                int hour = int.Parse(lines[0]);
                // pm is decided before the hour is adjusted, so 12 stays 12 and counts as pm.
                bool pm = hour >= 12;
                // Hours 12 to 23 take "pm", with 13 to 23 spoken as 1 to 11; hour 0 is spoken as 12
                // "am". For example, "14:05" gives the indices for 2, for 05 and for "pm".
                if (hour > 12)
                {
                    hour -= 12;
                }
                else if (hour == 0)
                {
                    hour = 12;
                }

                string hourIndex = m_VapMap.MapNumber(hour.ToString(), FormatSpoken.Intelligently);
                string minutesIndex = m_VapMap.MapNumber(lines[1], FormatSpoken.Intelligently);
                if (pm)
                {
                    // The am or pm index comes from MapEntries and is appended after the hour and
                    // minute indices.
                    timeFile = hourIndex + "," + minutesIndex + "," + m_VapMap.MapEntries(new string[] { "pm" });
                }
                else
                {
                    timeFile = hourIndex + "," + minutesIndex + "," + m_VapMap.MapEntries(new string[] { "am" });

                }
                LogWithId(DeviceName, "PlayDate: {0}", timeFile);
                string[] indices = timeFile.Split(',');
                MDspPlayVapInvoke mDspPlayInvoke = new MDspPlayVapInvoke();
                mDspPlayInvoke.Handle = HmpElementsHandle;
                mDspPlayInvoke.DataFormat = dataFormat;
                mDspPlayInvoke.Codec = codec;
                mDspPlayInvoke.Filename = fileInfo.FullName;
                mDspPlayInvoke.Indices = new int[indices.Length];
                for (int i = 0; i < indices.Length; ++i)
                {
                    mDspPlayInvoke.Indices[i] = int.Parse(indices[i]);
                }
                mDspPlayInvoke.ClearDigitBuffer = ClearDigitBuffer == 0 ? false : true;
                mDspPlayInvoke.TerminationDigits = TermDigits;
                return SendAndWait(mDspPlayInvoke);
            }
            catch (HangupException)
            {
                return cti.TermCode.TM_LCOFF;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::PlayTime(): " + ex.Message);
                return cti.TermCode.TM_ERROR;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }

        /// <summary>
        /// Defines a tone on the device under a one-character id made from toneId. For example, 65
        /// gives "A". It returns 0 on success, or -1 when busy or on an exception.
        /// </summary>
        public int SetTone(int toneId, int freq1, int freq1dev, int freq2, int freq2dev, int ontime, int ontimedev, int offtime, int offtimedev, int repeating, int trailEdge)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::SetGlobalTone - Device Is Currently Busy...  Tones were not set.");
                return -1;
            }
            try
            {
                MDspSetToneInvoke mDspSetTone = new MDspSetToneInvoke();
                mDspSetTone.Handle = HmpElementsHandle;
                mDspSetTone.ToneId = Convert.ToChar(toneId).ToString();
                mDspSetTone.Frequency1 = freq1;
                mDspSetTone.Frequency2 = freq2;
                mDspSetTone.DebounceOn = ontime;
                mDspSetTone.DebounceOff = 4;
                MOkReply mOkReply = (MOkReply)ClientConnection.SendMessageAsync(mDspSetTone);

                // A deviation above 50 adds two more definitions under the same id at freq1 plus
                // and minus 50. For example, freq1 1000 with freq1dev 60 defines 1000, 1050 and
                // 950. A deviation of exactly 50 defines only 1000.
                if (freq1dev > 50)
                {
                    mDspSetTone = new MDspSetToneInvoke();
                    mDspSetTone.Handle = HmpElementsHandle;
                    mDspSetTone.ToneId = Convert.ToChar(toneId).ToString();
                    mDspSetTone.Frequency1 = freq1 + 50;
                    mDspSetTone.Frequency2 = freq2;
                    mDspSetTone.DebounceOn = ontime;
                    mDspSetTone.DebounceOff = 4;
                    mOkReply = (MOkReply)ClientConnection.SendMessageAsync(mDspSetTone);

                    mDspSetTone = new MDspSetToneInvoke();
                    mDspSetTone.Handle = HmpElementsHandle;
                    mDspSetTone.ToneId = Convert.ToChar(toneId).ToString();
                    mDspSetTone.Frequency1 = freq1 - 50;
                    mDspSetTone.Frequency2 = freq2;
                    mDspSetTone.DebounceOn = ontime;
                    mDspSetTone.DebounceOff = 4;
                    mOkReply = (MOkReply)ClientConnection.SendMessageAsync(mDspSetTone);
                }
                return 0;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::SetGlobalTone(): " + ex.Message);
                return -1;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }
        /// <summary>
        /// Stores comfort-noise settings for later speech recognition. Null or empty FileName
        /// clears the file. A named file that does not exist returns -1 before the delay is stored,
        /// so both the previous file and the previous delay remain.
        /// </summary>
        public int SetComfortCSP(int milliseconds, string FileName)
        {
            if ((FileName != null) && (FileName != ""))
            {
                FileInfo fileInfo = new FileInfo(FileName);
                if (!fileInfo.Exists)
                {
                    LogWithId(DeviceName, "VoiceResource::SetComfortCSP - File does not exist");
                    return -1;
                }
                m_ComfortNoiseFilename = fileInfo.FullName;
            }
            else
            {
                m_ComfortNoiseFilename = null;
            }
            m_ComfortNoiseDelay = milliseconds;
            return 0;
        }

        /// <summary>
        /// Stores the delay for the next SpeechRecognitionStartAsync. Unless the build enables
        /// overflow checking, a value above int.MaxValue wraps, so 4294967301 becomes 5.
        /// </summary>
        public int SetEosDelay(UInt64 milliseconds)
        {
            m_EndOfSpeechDelay = (int)milliseconds;
            return 0;
        }
        /// <summary>
        /// Starts recognition without the busy gate and without waiting for a result. It returns
        /// the reply's Ok value, or -1 without sending when the grammar file is missing. The
        /// comfort-noise and end-of-speech settings are read at this moment, so they must be set
        /// before this call.
        /// </summary>
        public int SpeechRecognitionStartAsync(string GrammerFile, int EnableBargeIn)
        {
            MDspSpeechRecognitionStartInvoke op = new MDspSpeechRecognitionStartInvoke();
            op.Handle = HmpElementsHandle;
            FileInfo fileInfo = new FileInfo(GrammerFile);
            if (!fileInfo.Exists)
            {
                LogWithId(DeviceName, "VoiceResource::SpeechRecognitionStartAsync - File does not exist");
                return -1;
            }
            op.GrammarFile = fileInfo.FullName;
            // Values 0 to 3 select the barge-in modes in order. Any other value falls back to
            // BargeInNone.
            switch (EnableBargeIn)
            {
                case 0: op.BargeInMode = BargeInMode.BargeInNone; break;
                case 1: op.BargeInMode = BargeInMode.UponRecognition; break;
                case 2: op.BargeInMode = BargeInMode.UponVad; break;
                case 3: op.BargeInMode = BargeInMode.UponRecognitionRequiresVad; break;
                default: op.BargeInMode = BargeInMode.BargeInNone; break;
            }
            op.ComfortNoiseFilename = m_ComfortNoiseFilename;
            op.ComfortNoiseDelayMs = m_ComfortNoiseDelay;
            op.EndOfSpeechDelayMs = m_EndOfSpeechDelay;
            MOkReply r = (MOkReply)ClientConnection.SendMessageAsync(op);
            return r.Ok;
        }
        /// <summary>
        /// Waits for the recognition started by SpeechRecognitionStartAsync, with Timeout in
        /// seconds converted to milliseconds. On completion it returns the termination code as an
        /// int and copies out the word and score that PostEvent stored. Any exception, including a
        /// hangup, returns -1 and leaves both ref arguments unchanged.
        /// </summary>
        public int SpeechRecognitionWaitForResult(decimal Timeout, ref string RecognizedWord, ref int Score)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::SpeechRecognitionWaitForResult - Device Is Currently Busy...");
                return 524288;
            }
            try
            {
                MDspSpeechRecognitionWaitForResultInvoke mDspSpeechRecognitionWaitForResultInvoke = new MDspSpeechRecognitionWaitForResultInvoke();
                mDspSpeechRecognitionWaitForResultInvoke.Handle = HmpElementsHandle;
                mDspSpeechRecognitionWaitForResultInvoke.MaximumTimeMs = Convert.ToInt32(Timeout * 1000);
                int retcode = (int)SendAndWait(mDspSpeechRecognitionWaitForResultInvoke);
                RecognizedWord = m_RecognizedWord;
                Score = m_Score;
                return retcode;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::SpeechRecognitionWaitForResult(): " + ex.Message);
                return -1;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }
        /// <summary>
        /// Per-instance digit delivery loop. It re-reads the callback on every pass, so a
        /// replacement is used from the next pass on. Setting the callback to null, or stopping
        /// HmpInterface, ends the loop at the next check.
        /// </summary>
        private void DigitThread()
        {
            cti.LogMessage("HmpVoice::DigitThread Start.");
            for (
                OnDigitEvent threadDigitEvent = Interlocked.CompareExchange(ref m_OnDigitEvent, null, null);
                threadDigitEvent != null && !HmpInterface.Stopped;
                threadDigitEvent = Interlocked.CompareExchange(ref m_OnDigitEvent, null, null)
                )
            {
                try
                {
                    bool gotDigit = false;
                    string digit = null;
                    // Only the dequeue is under the lock, so PostDigitEvent never waits for a
                    // callback to finish.
                    lock (m_DigitQueue)
                    {
                        if (m_DigitQueue.Count > 0)
                        {
                            digit = m_DigitQueue.Dequeue();
                            gotDigit = true;
                        }
                    }

                    if (gotDigit)
                    {
                        string s = digit;
                        for (int i = 0; i < s.Length; ++i)
                        {
                            char c = s[i];
                            if (threadDigitEvent != null)
                            {
                                threadDigitEvent(Handle, c);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    cti.LogMessage("Digit Thread Exception: " + ex.Message);
                }
                // Woken by PostDigitEvent or SetDigitCallBack, otherwise after 1000 ms, so a null
                // callback or a stop is noticed within about a second.
                m_DigitEvent.WaitOne(1000, false);
            }
            cti.LogMessage("HmpVoice::DigitThread Exit.");
        }
        /// <summary>
        /// Installs or removes the digit callback and tells the device whether to send digit
        /// events. It always returns 0 unless a send or cast throws.
        /// </summary>
        public int SetDigitCallBack(OnDigitEvent digitEvent)
        {
            // In single-threaded mode the shared static thread started by the static constructor
            // does all delivery, so this branch only swaps the callback and updates the device.
            if (CTI32NetLib.Properties.Settings.Default.DigitEventsSingleThreaded)
            {
                Interlocked.Exchange<OnDigitEvent>(ref m_OnDigitEvent, digitEvent);
                MDspEnableDigitEventsInvoke enableDigitEvents = new MDspEnableDigitEventsInvoke();
                enableDigitEvents.Handle = HmpElementsHandle;
                if (digitEvent == null)
                {
                    enableDigitEvents.Value = false;
                }
                else
                {
                    enableDigitEvents.Value = true;
                }
                MOkReply mOkReply = (MOkReply)ClientConnection.SendMessageAsync(enableDigitEvents);
            }
            else
            {
                // previous tells whether a DigitThread is already running for this instance.
                OnDigitEvent previous = Interlocked.Exchange<OnDigitEvent>(ref m_OnDigitEvent, digitEvent);
                // Wakes a running DigitThread at once so it picks up the new callback, or sees
                // null and exits.
                m_DigitEvent.Set();
                MDspEnableDigitEventsInvoke enableDigitEvents = new MDspEnableDigitEventsInvoke();
                enableDigitEvents.Handle = HmpElementsHandle;
                if (digitEvent == null)
                {
                    enableDigitEvents.Value = false;
                }
                else
                {
                    enableDigitEvents.Value = true;
                }
                MOkReply mOkReply = (MOkReply)ClientConnection.SendMessageAsync(enableDigitEvents);

                // A thread is started only when none runs: a callback set again over another one
                // is taken up by the running thread.
                if (digitEvent != null && previous == null)
                {
                    ThreadStart ts = new ThreadStart(DigitThread);
                    Thread t = new Thread(ts);
                    t.Name = "HmpVoice.DigitThread." + DeviceName;
                    t.Start();
                }
                // Discards digit strings queued under the earlier callback, so they are not handed
                // to the one just installed.
                lock (m_DigitQueue)
                {
                    m_DigitQueue.Clear();
                }
            }
            return 0;
        }
        /// <summary>
        /// Records two devices into one file. It follows the same steps and ref outputs as Record
        /// and sends dev1 and dev2 by their HmpElementsHandle. A null device throws and returns
        /// TM_ERROR.
        /// </summary>
        public cti.TermCode RecordConversation(Device dev1, Device dev2, cti.Source source, DataFormat dataFormat, Codec codec, string FileName,
            int Fhandle, int prompt,
            decimal MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time)
        {
            int rvalue = Interlocked.CompareExchange(ref m_Busy, 1, 0);
            if (rvalue != 0)
            {
                LogWithId(DeviceName, "VoiceResource::RecordConversation - Device Is Currently Busy...");
                return cti.TermCode.TM_ERROR;
            }

            try
            {
                LogWithId(DeviceName, "VoiceResource::RecordConversation - {0}:{1}:{2}", FileName, digmask, ClearDigitBuffer);
                FileInfo fileInfo = new FileInfo(FileName);
                MDspRecordConversationInvoke mDspRecordInvoke = new MDspRecordConversationInvoke();
                mDspRecordInvoke.Handle = HmpElementsHandle;
                mDspRecordInvoke.Device1 = dev1.HmpElementsHandle;
                mDspRecordInvoke.Device2 = dev2.HmpElementsHandle;
                mDspRecordInvoke.DataFormat = dataFormat;
                mDspRecordInvoke.Codec = codec;
                mDspRecordInvoke.Filename = fileInfo.FullName;
                mDspRecordInvoke.MaximumTimeMs = Convert.ToInt32(MaxTime * 1000);
                mDspRecordInvoke.MaximumSilenceMs = Convert.ToInt32(MaxSilence * 1000);
                mDspRecordInvoke.TerminationDigits = digmask;
                mDspRecordInvoke.ClearDigitBuffer = ClearDigitBuffer == 0 ? false : true;
                mDspRecordInvoke.Beep = beep == 0 ? false : true;
                DateTime timer = System.DateTime.Now;
                cti.TermCode retvalue = SendAndWait(mDspRecordInvoke);
                TimeSpan elapsed = System.DateTime.Now - timer;
                talk_time = (int)elapsed.TotalSeconds;
                fileInfo.Refresh();
                bytes_recorded = (int)fileInfo.Length;
                return retvalue;
            }
            catch (HangupException)
            {
                return cti.TermCode.TM_LCOFF;
            }
            catch (Exception ex)
            {
                cti.LogMessage("Exception in VoiceResource::RecordConversation(): " + ex.Message);
                return cti.TermCode.TM_ERROR;
            }
            finally
            {
                Interlocked.Exchange(ref m_Busy, 0);
            }
        }
        /// <summary>
        /// Selects a named call-progress template with optional string overrides. It uses no busy
        /// gate and no try block, so a wrong override type throws ApplicationException to the
        /// caller before anything is sent.
        /// </summary>
        public void SetCallProgressTemplate(string template, Object overrides)
        {
            if (overrides != null && !(overrides is Dictionary<string, string>)) throw new ApplicationException("The override value must be a dictionary<string, string>!");
            MDspSetCallProgressTemplateInvoke mDspSetCallProgressTemplateInvoke = new MDspSetCallProgressTemplateInvoke();
            mDspSetCallProgressTemplateInvoke.Handle = HmpElementsHandle;
            mDspSetCallProgressTemplateInvoke.TemplateName = template;
            // The cast succeeds for null as well, so a call without overrides sends a null
            // dictionary.
            mDspSetCallProgressTemplateInvoke.Overrides = (Dictionary<string, string>)overrides;
            MOkReply mOkReply = (MOkReply)ClientConnection.SendMessageAsync(mDspSetCallProgressTemplateInvoke);
            if (overrides == null)
            {
                LogWithId(DeviceName, "VoiceResource::SetCallProgressTemplate() - Set (no overrides): {0}", template);
            }
            else
            {
                LogWithId(DeviceName, "VoiceResource::SetCallProgressTemplate() - Set (with overrides): {0}", template);
            }

        }

        /// <summary>
        /// Forwards every detection parameter unchanged and returns once the request is
        /// acknowledged. It does not wait for a beep and does not use the busy gate.
        /// </summary>
        public void BeepDetectionStart(float frequencyRangeLowHz, float frequencyRangeHighHz, float percentOfEnergy, float minimumRequiredDb, int timeOnToTriggerMs, int maximumTimeMs, int debouncerOn, int debouncerOff, 
            float toneOnEnergyDeviationDb, float toneOnFrequencyDeviation, int shortToneMs, int shortToneSilenceTriggerMs, string metaData)
        {
            {
                MDspBeepDetectionStartInvoke mDspBeepDetectionStartInvoke = new MDspBeepDetectionStartInvoke();
                mDspBeepDetectionStartInvoke.Handle = HmpElementsHandle;
                mDspBeepDetectionStartInvoke.FrequencyRangeLowHz = frequencyRangeLowHz;
                mDspBeepDetectionStartInvoke.FrequencyRangeHighHz = frequencyRangeHighHz;
                mDspBeepDetectionStartInvoke.PercentOfEnergy = percentOfEnergy;
                mDspBeepDetectionStartInvoke.MinimumRequiredDb = minimumRequiredDb;
                mDspBeepDetectionStartInvoke.TimeOnToTriggerMs = timeOnToTriggerMs;
                mDspBeepDetectionStartInvoke.MaximumTimeMs = maximumTimeMs;
                mDspBeepDetectionStartInvoke.DebouncerOn = debouncerOn;
                mDspBeepDetectionStartInvoke.DebouncerOff = debouncerOff;
                mDspBeepDetectionStartInvoke.ToneOnEnergyDeviationDb = toneOnEnergyDeviationDb;
                mDspBeepDetectionStartInvoke.ToneOnFrequencyDeviation = toneOnFrequencyDeviation;
                mDspBeepDetectionStartInvoke.ShortToneMs = shortToneMs;
                mDspBeepDetectionStartInvoke.ShortToneSilenceTriggerMs = shortToneSilenceTriggerMs;
                mDspBeepDetectionStartInvoke.MetaData = metaData;
                MOkReply mOkReply = (MOkReply)ClientConnection.SendMessageAsync(mDspBeepDetectionStartInvoke);
            }
        }

        /// <summary>
        /// Sends only the device handle and returns after the acknowledgement. It does not use the
        /// busy gate.
        /// </summary>
        public void BeepDetectionStop()
        {
            {
                MDspBeepDetectionStopInvoke mDspBeepDetectionStopInvoke = new MDspBeepDetectionStopInvoke();
                mDspBeepDetectionStopInvoke.Handle = HmpElementsHandle;
                MOkReply mOkReply = (MOkReply)ClientConnection.SendMessageAsync(mDspBeepDetectionStopInvoke);
            }
        }

        /// <summary>
        /// Like BeepDetectionStop, this sends only the device handle and does not use the busy
        /// gate.
        /// </summary>
        public void BeepDetectionRestart()
        {
            {
                MDspBeepDetectionRestartInvoke mDspBeepDetectionRestartInvoke = new MDspBeepDetectionRestartInvoke();
                mDspBeepDetectionRestartInvoke.Handle = HmpElementsHandle;
                MOkReply mOkReply = (MOkReply)ClientConnection.SendMessageAsync(mDspBeepDetectionRestartInvoke);
            }
        }
    }
}
