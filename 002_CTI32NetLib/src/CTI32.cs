/*
 * Routes telephony operations on channel devices to one of two backends. When cti.Library is
 * HmpElements the call goes to HmpInterface; otherwise it goes through P/Invoke to StdCall exports
 * of Cti32.dll and Cti32Hp.dll. TermCode results from the play, record, TTS and silence calls pass
 * through one check: TM_ERROR raises CTIException when the shared throwExceptions flag is on,
 * TM_LCOFF raises HangupException when throwHangUp is on, and anything else is returned. Native
 * text comes back through fixed-capacity StringBuilder buffers, and byte-array overloads pin the
 * array only for the length of the native call. Features a backend lacks are logged through
 * LogMessage and answered with a fixed value such as -1, 0, TM_NORMTERM or a placeholder string.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Security;

namespace CTI32NetLib
{
    /// <summary>
    /// Uses CTI32 as a dll.  The CTI32 dll must have been registered using the regsvr32 command.
    /// See Dialogic's Voice API Library Reference Documentation for more usage detail.
    /// </summary>
    public partial class cti
    {
        /// <summary>
        /// Binds to the "PlayTTSW" export of Cti32Hp.dll with StdCall. No CharSet is given, so the
        /// string arguments are marshalled with the default ANSI conversion.
        /// </summary>
        [DllImport("Cti32Hp.dll", EntryPoint = "PlayTTSW" /*This is for speed - avoid marshalling strings*/, CallingConvention = CallingConvention.StdCall)]
        private static extern cti.TermCode CTIPlayTTSW(int chdev, string TTSstr, string TermDigits, int ClearDigitBuffer, string error_file);

        /// <summary>
        /// Plays a string of Text-To-Speech using the default voice.
        /// </summary>
        /// <param name="chdev"></param>
        /// <param name="TTSstr"></param>
        /// <param name="TermDigits"></param>
        /// <param name="ClearDigitBuffer"></param>
        /// <param name="error_file"></param>
        /// <returns></returns>
        public static cti.TermCode PlayTTSW(int chdev, string TTSstr, string TermDigits, int ClearDigitBuffer, string error_file)
        {
            // Both branches below overwrite this value, so TM_ERROR here only satisfies definite
            // assignment and is never returned as is.
            cti.TermCode TTSret = cti.TermCode.TM_ERROR;

            // The HMP overload takes four arguments, so error_file is dropped on that path and
            // only the native call receives it.
            if(cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // Goes to the HMP backend's own TTS playback with the default voice. The result
                // then goes through the same exception checks as the native result.
                TTSret = HmpInterface.PlayTTSW(chdev, TTSstr, TermDigits, ClearDigitBuffer);
            }
            else
            {
                // Native path: returns whatever TermCode the Cti32Hp.dll export reports for this
                // channel.
                TTSret = CTIPlayTTSW(chdev, TTSstr, TermDigits, ClearDigitBuffer, error_file);
            }
            // The error check runs before the hang-up check. With throwExceptions off, a TM_ERROR
            // result falls through and is returned like any other code.
            if (TTSret == cti.TermCode.TM_ERROR && throwExceptions)
                throw new cti.CTIException("PlayTTS");
            // A TM_LCOFF result throws only when throwHangUp is set. Otherwise the caller must
            // test for it in the returned value.
            if (TTSret == cti.TermCode.TM_LCOFF && throwHangUp)
                throw new cti.HangupException("PlayTTS");
            // Every result that did not throw reaches the caller unchanged, including TM_ERROR and
            // TM_LCOFF when their flags are off.
            return TTSret;
        }

        /// <summary>
        /// Fetch a TTS file
        /// </summary>
        /// <param name="TTSstr"></param>
        /// <param name="outputFile"></param>
        /// <param name="voice"></param>
        /// <returns></returns>
        public static int FileTTSW(string TTSstr, string outputFile, string voice)
        {
            // Starts at -1, but both branches replace it. No exception translation follows, so the
            // caller must inspect the int itself.
            int fileTtsRet = -1;

            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // The voice name goes to both backends unchanged; outputFile names where the TTS
                // output should be written.
                fileTtsRet = HmpInterface.FileTTSW(TTSstr, outputFile, voice);
            }
            else
            {
                // Non-HMP path forwards all three strings to CTIFileTTSW as given.
                fileTtsRet = CTIFileTTSW(TTSstr, outputFile, voice);
            }
            
            // Returns the backend result directly, with no throwExceptions check unlike the
            // PlayTTS family.
            return fileTtsRet;

        }

        /// <summary>
        /// Plays a string of Text-To-Speech using the MS Speech SDK based TTS and a supplied Voice Name
        /// </summary>
        /// <param name="chdev"></param>
        /// <param name="TTSstr"></param>
        /// <param name="TermDigits"></param>
        /// <param name="ClearDigitBuffer"></param>
        /// <param name="error_file"></param>
        /// <param name="Voice"></param>
        /// <returns></returns>
        public static cti.TermCode PlayTTS(int chdev, string TTSstr, string TermDigits, int ClearDigitBuffer, string error_file, string Voice)
        {
            // In HMP mode this defers to the six-argument PlayTTSW overload. That overload already
            // applies the TM_ERROR and TM_LCOFF checks, so returning its result directly avoids
            // checking twice.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // The result here may already have raised CTIException or HangupException inside
                // the overload.
                return cti.PlayTTSW(chdev, TTSstr, TermDigits, ClearDigitBuffer, error_file, Voice);
            }
            // The native path uses CTIPlayTTSwVoice, which targets the Cti32.dll export "PlayTTSW"
            // with default ANSI strings. The six-argument PlayTTSW overload instead uses
            // Cti32Hp.dll's "PlayTTSWVoice" with Unicode strings.
            cti.TermCode TTSret = CTIPlayTTSwVoice(chdev, TTSstr, TermDigits, ClearDigitBuffer, error_file, Voice);
            // Same ordering as the other TTS methods: the error check first, then the hang-up
            // check, each gated by its own flag.
            if (TTSret == cti.TermCode.TM_ERROR && throwExceptions)
                throw new cti.CTIException("PlayTTS");
            if (TTSret == cti.TermCode.TM_LCOFF && throwHangUp)
                throw new cti.HangupException("PlayTTS");
            // Returned unchanged when neither flag caused a throw.
            return TTSret;
        }

        /// <summary>
        /// Plays a string of Text-To-Speech using the MS Speech SDK based TTS and a supplied Voice Name
        /// </summary>
        /// <param name="chdev"></param>
        /// <param name="TTSstr"></param>
        /// <param name="TermDigits"></param>
        /// <param name="ClearDigitBuffer"></param>
        /// <param name="error_file"></param>
        /// <param name="Voice"></param>
        /// <returns></returns>
        public static cti.TermCode PlayTTSW(int chdev, string TTSstr, string TermDigits, int ClearDigitBuffer, string error_file, string Voice)
        {
            // Placeholder for definite assignment; each branch assigns the real result.
            cti.TermCode TTSret = cti.TermCode.TM_ERROR;

            // HMP receives the voice name but not error_file. The native export receives both.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // The HMP overload taking a voice selects that voice for playback on chdev.
                TTSret = HmpInterface.PlayTTSW(chdev, TTSstr, TermDigits, ClearDigitBuffer, Voice);
            }
            else
            {
                // CTIPlayTTSwVoiceW is declared with CharSet.Unicode, so text and voice names are
                // passed as UTF-16 rather than converted to ANSI.
                TTSret = CTIPlayTTSwVoiceW(chdev, TTSstr, TermDigits, ClearDigitBuffer, error_file, Voice);
            }
            // Identical termination handling to the default-voice overload.
            if (TTSret == cti.TermCode.TM_ERROR && throwExceptions)
                throw new cti.CTIException("PlayTTS");
            if (TTSret == cti.TermCode.TM_LCOFF && throwHangUp)
                throw new cti.HangupException("PlayTTS");
            // The caller sees the TermCode from whichever backend ran.
            return TTSret;
        }

        /// <summary>
        /// Returns the available TTS voice names.  The return is 0 = success, -1 = Error.
        /// szVoices is an out parameter holding the Voice Names (if success).
        /// </summary>
        /// <param name="szVoices"></param>
        /// <returns></returns>
        public static int GetVoices(out string szVoices)
        {
            // The HMP path discards any result from HmpInterface.GetVoices and always reports 0.
            // szVoices holds whatever that call assigned to its out parameter.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // HmpInterface.GetVoices writes szVoices directly because it is an out parameter.
                HmpInterface.GetVoices(out szVoices);
                // Fixed success code for HMP, matching the documented 0 = success.
                return 0;
            }

            // A 4096-character buffer that the native code fills. The same 4096 is passed as len
            // so the native side knows its limit.
            StringBuilder sVoices = new StringBuilder(4096);
            // Per the summary, retVal is 0 on success and -1 on error. The buffer is read whatever
            // the code is.
            int retVal = CTIGetVoices(sVoices, 4096);
            // ToString yields the characters up to the native terminator. On failure this may be
            // an empty string.
            szVoices = sVoices.ToString();
            // Gives the native status back unchanged; no exception is thrown here.
            return retVal;
        }

        /// <summary>
        /// Declared with CharSet.Unicode, so both string arguments cross as wide strings to
        /// Cti32Hp.dll's "PlayTTSWVoice" export.
        /// </summary>
        [DllImport("Cti32Hp.dll", EntryPoint = "PlayTTSWVoice", CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Unicode)]
        private static extern cti.TermCode CTIPlayTTSwVoiceW(int chdev, string TTSstr, string TermDigits, int ClearDigitBuffer, string error_file, string Voice);
        
        /// <summary>
        /// StringBuilder with the default ANSI marshalling acts as an in/out buffer; len bounds how
        /// much native code may write.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "CTIGetVoices", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTIGetVoices(StringBuilder voicestr, int len);
        
        /// <summary>
        /// Shares the export name "PlayTTSW" with the Cti32Hp.dll import, but targets Cti32.dll and
        /// adds a sixth Voice argument.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "PlayTTSW" /*This is for speed - avoid marshalling*/, CallingConvention = CallingConvention.StdCall)]
        private static extern cti.TermCode CTIPlayTTSwVoice(int chdev, string TTSstr, string TermDigits, int ClearDigitBuffer, string error_file, string Voice);

        /// <summary>
        /// No length argument is passed, so the native function writes into whatever capacity the
        /// StringBuilder was created with.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "PbxCallInfo", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTIPbxCallInfo(int chdev, StringBuilder callInfo);

        /// <summary>
        /// Copies the call information text for chdev into callInfo and returns the native status.
        /// In HMP mode it returns -1 and leaves callInfo as the caller supplied it.
        /// </summary>
        public static int PbxCallInfo(int chdev, ref string callInfo)
        {
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // The log line is the only trace of the unsupported call; no exception is raised
                // regardless of throwExceptions.
                cti.LogMessage("cti::PbxCallInfo Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            // 200-character capacity. The native side gets no size, so its text must fit within
            // this.
            StringBuilder sCallInfo = new StringBuilder(200);
            // The native result code is returned as is; callInfo is filled even when that code
            // signals failure.
            int retVal = CTIPbxCallInfo(chdev, sCallInfo);
            callInfo = sCallInfo.ToString();
            return retVal;
        }


        /// <summary>
        /// Same shape as PbxCallInfo: a device plus an unsized output buffer.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "PbxDisplay", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTIPbxDisplay(int chdev, StringBuilder callInfo);

        /// <summary>
        /// Returns the native display text for chdev through callInfo. The HMP path returns -1 and
        /// does not touch callInfo.
        /// </summary>
        public static int PbxDisplay(int chdev, ref string callInfo)
        {
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("cti::PbxDisplay Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            // Same 200-character buffer as PbxCallInfo, with no size passed to native code.
            StringBuilder sCallInfo = new StringBuilder(200);
            int retVal = CTIPbxDisplay(chdev, sCallInfo);
            // Overwrites the caller's string with the buffer contents whatever retVal is.
            callInfo = sCallInfo.ToString();
            return retVal;
        }

        /// <summary>
        /// Accept an incoming ISDN call on chdev; returns an int status.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "ISDN_AcceptCall", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTI_ISDN_AcceptCall(int chdev);

        /// <summary>
        /// Both backends can accept the call. The int status goes back unchecked, so
        /// throwExceptions has no effect here.
        /// </summary>
        public static int ISDN_AcceptCall(int chdev)
        {
            int retVal = -1;
            // HMP uses its generic AcceptCall rather than an ISDN-specific function.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                retVal = HmpInterface.AcceptCall(chdev);
            }
            else
            {
                // Native result returned directly.
                retVal = CTI_ISDN_AcceptCall(chdev);
            }   
            return retVal;
        }

        /// <summary>
        /// The native int return is marshalled straight into the cti.ISDNState enum, so values must
        /// line up with that enum's members.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "ISDN_GetState", CallingConvention = CallingConvention.StdCall)]
        private static extern cti.ISDNState CTI_ISDN_GetState(int chdev);

        /// <summary>
        /// Gets the ISDN State of the channel.
        /// </summary>
        /// <param name="chdev"></param>
        /// <returns></returns>
        public static cti.ISDNState ISDN_GetState(int chdev)
        {
            // HMP supplies its own ISDNState for the channel; no exception check follows on either
            // path.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                return HmpInterface.GetState(chdev);
            }
            return CTI_ISDN_GetState(chdev);
        }

        /// <summary>
        /// SuppressUnmanagedCodeSecurity removes the per-call stack walk for unmanaged-code
        /// permission, which lowers call overhead on this import.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("Cti32.dll", EntryPoint = "GetComfortCSP", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTIGetComfortCSP(int chdev, ref int is_set, ref int milliseconds);

        /// <summary>
        /// Reads the comfort CSP setting into is_set and milliseconds through the native pointers.
        /// In HMP mode it returns -1 and leaves both refs unchanged.
        /// </summary>
        public static int GetComfortCSP(int chdev, ref int is_set, ref int milliseconds)
        {
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("cti::GetComfortCSP Not Implemented in HmpElements - Returning Error");
                // Unlike SetComfortCSP, the getter has no HMP counterpart.
                return -1;
            }
            // The native function writes through the two ref ints; their prior values are passed
            // in as well.
            int retVal = CTIGetComfortCSP(chdev, ref is_set, ref milliseconds);
            return retVal;
        }

        /// <summary>
        /// Seven-argument native setter. A prompt may come from FileName or the Fhandle, chosen by
        /// source and voice_format.
        /// </summary>
        [SuppressUnmanagedCodeSecurity()]
        [DllImport("Cti32.dll", EntryPoint = "SetComfortCSP", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTISetComfortCSP(int chdev, int milliseconds, cti.Source source, cti.VoiceFormat voice_format, string FileName, int Fhandle, string prompt_to_play);

        /// <summary>
        /// Both backends accept the full argument list, so HMP and native behaviour share one
        /// signature.
        /// </summary>
        public static int SetComfortCSP(int chdev, int milliseconds, cti.Source source, cti.VoiceFormat voice_format, string FileName, int Fhandle, string prompt_to_play)
        {
            // Overwritten by either branch; -1 survives only if neither runs, which the if/else
            // makes impossible.
            int rtn = -1;

            if(cti.Library == CTI32NetLib.Library.HmpElements)
            {
                rtn = HmpInterface.SetComfortCSP(chdev, milliseconds, source, voice_format, FileName, Fhandle, prompt_to_play);
            }
            else
            {
                rtn = CTISetComfortCSP(chdev, milliseconds, source, voice_format, FileName, Fhandle, prompt_to_play);
            }
            
            // Status returned without exception translation.
            return rtn;
        }

        /// <summary>
        /// ref ulong passes a pointer to a 64-bit unsigned value, so the native side must write a
        /// 64-bit quantity.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "GetEosDelay", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTIGetEosDelay(int chdev, ref ulong milliseconds);

        /// <summary>
        /// Reads the end-of-speech delay for chdev. HMP returns -1 without touching milliseconds.
        /// </summary>
        public static int GetEosDelay(int chdev, ref ulong milliseconds)
        {
            if(cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("cti::GetEosDelay Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            // Returns the native status; milliseconds holds the written value only when that call
            // succeeded, as far as the native side ensures.
            int retVal = CTIGetEosDelay(chdev, ref milliseconds);
            return retVal;
        }

        /// <summary>
        /// The ulong is passed by value as a 64-bit argument.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "SetEosDelay", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTISetEosDelay(int chdev, ulong milliseconds);

        /// <summary>
        /// Setting the end-of-speech delay works on both backends, while reading it works only on
        /// the native one.
        /// </summary>
        public static int SetEosDelay(int chdev, ulong milliseconds)
        {
            int rtn = -1;
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // HMP takes the same ulong milliseconds value.
                rtn = HmpInterface.SetEosDelay(chdev, milliseconds);
            }
            else
            {
                rtn = CTISetEosDelay(chdev, milliseconds);

            }

            // The int status from whichever backend ran.
            return rtn;
        }


        /// <summary>
        /// Two ints, two unsized text buffers and a drop error all come back through this one call.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "GetLastCauseCodes", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTIGetLastCauseCodes(int chdev, ref int cause, StringBuilder causeMessage, ref int gc, StringBuilder gcMessage, ref int dropError);

        /// <summary>
        /// Collects the last cause code and text, the gc code and text, and the drop error for
        /// chdev, all through ref parameters.
        /// </summary>
        public static int GetLastCauseCodes(int chdev, ref int cause, ref string causeMessage, ref int gc, ref string gcMessage, ref int dropError)
        {
            int rtn = -1;
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // HMP writes the two strings directly, so no StringBuilder is needed on that path.
                rtn = HmpInterface.GetLastCauseCodes(chdev, ref cause, ref causeMessage, ref gc, ref gcMessage, ref dropError);
            }
            else
            {
                // 200-character buffer for the cause text; native code receives no size.
                StringBuilder causeMessageSb = new StringBuilder(200);
                // Separate 200-character buffer for the gc text.
                StringBuilder gcMessageSb = new StringBuilder(200);
                // cause, gc and dropError are written through their ref pointers by the native
                // call.
                rtn = CTIGetLastCauseCodes(chdev, ref cause, causeMessageSb, ref gc, gcMessageSb, ref dropError);
                // Text is copied out after the call whatever rtn holds.
                causeMessage = causeMessageSb.ToString();
                gcMessage = gcMessageSb.ToString();

            }
            // No exception translation; the caller checks rtn.
            return rtn;
        }

        /// <summary>
        /// The native side takes the timeout as an int.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "GetSilence", CallingConvention = CallingConvention.StdCall)]
        private static extern cti.TermCode CTIGetSilence(int chdev, int timeout);
    
        /// <summary>
        /// Waits for silence on chdev. HMP gets the decimal timeout unchanged. The native path
        /// rounds it with Convert.ToInt32, which rounds halves to even: 1.5 becomes 2, 2.5 becomes
        /// 2 and 2.6 becomes 3.
        /// </summary>
        public static cti.TermCode GetSilence(int chdev, decimal timeout)
        {
            cti.TermCode SilTerm = cti.TermCode.TM_ERROR;

            if(cti.Library == CTI32NetLib.Library.HmpElements)
            {
                SilTerm = HmpInterface.GetSilence(chdev, timeout);
            }
            else
            {
                // Convert.ToInt32 throws OverflowException for a timeout outside the Int32 range
                // instead of wrapping.
                SilTerm = CTIGetSilence(chdev, Convert.ToInt32(timeout));
            }
            
            

            // The TermCode checks match the play and TTS methods; the exception text names
            // GetSilence.
            if (SilTerm == cti.TermCode.TM_ERROR && throwExceptions)
                throw new cti.CTIException("GetSilence");
            if (SilTerm == cti.TermCode.TM_LCOFF && throwHangUp)
                throw new cti.HangupException("GetSilence");
            // Returns the TermCode when no flag triggered a throw.
            return SilTerm;
        }

        /// <summary>
        /// Extended form with a maxtime upper bound in addition to the timeout.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "GetSilenceEx", CallingConvention = CallingConvention.StdCall)]
        private static extern cti.TermCode CTIGetSilenceEx(int chdev, int timeout, int maxtime);

        /// <summary>
        /// This overload adds maxtime. Both decimals pass unchanged to HMP but are each rounded
        /// half-to-even for the native call, so 0.5 becomes 0 and 1.5 becomes 2.
        /// </summary>
        public static cti.TermCode GetSilence(int chdev, decimal timeout, decimal maxtime)
        {
            cti.TermCode SilTerm = cti.TermCode.TM_ERROR;

            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                SilTerm = HmpInterface.GetSilenceEx(chdev, timeout, maxtime);
            }
            else
            {
                // Both conversions can throw OverflowException before the native call is made.
                SilTerm = CTIGetSilenceEx(chdev, Convert.ToInt32(timeout), Convert.ToInt32(maxtime));
            }
            

            // Shares the GetSilence exception messages with the single-timeout overload, so the
            // two are not told apart in the exception text.
            if (SilTerm == cti.TermCode.TM_ERROR && throwExceptions)
                throw new cti.CTIException("GetSilence");
            if (SilTerm == cti.TermCode.TM_LCOFF && throwHangUp)
                throw new cti.HangupException("GetSilence");
            return SilTerm;
        }

        /// <summary>
        /// The managed name differs from the native export "OffHookMonitorSilence"; cmd2 receives
        /// the cmd argument.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "OffHookMonitorSilence", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTIMonitorSilence(int chdev, int cmd2, int maxtime);
    
        /// <summary>
        /// Native only. cmd and maxtime go through without conversion, and HMP returns -1.
        /// </summary>
        public static int MonitorSilence(int chdev, int cmd, int maxtime)
        {
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("cti::MonitorSilence Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            // The status is returned without consulting throwExceptions.
            int retVal = CTIMonitorSilence(chdev, cmd, maxtime);
            
            return retVal;
        }

        /// <summary>
        /// szTo crosses as an ANSI string because no CharSet is set.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "BlindTransfer", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTIBlindTransfer(int dev, string sto);

        /// <summary>
        /// Transfers the call on dev to szTo through the native library; HMP reports -1.
        /// </summary>
        public static int BlindTransfer(int dev, string szTo)
        {
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("cti::BlindTransfer Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            // The native result is returned unchanged.
            int retVal = CTIBlindTransfer(dev, szTo);
            return retVal;
        }

        /// <summary>
        /// The soft-phone imports take no device except SoftPhoneStart, which receives two
        /// channels.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "SoftPhoneInitialize", CallingConvention = CallingConvention.StdCall)]
        private extern static int CTISoftPhoneInitialize();

        /* SOFTPHONE API */
        public static int SoftPhoneInitialize()
        {
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("cti::SoftPhoneInitialize Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            // Returns the native status unchanged.
            int retVal = CTISoftPhoneInitialize();
            return retVal;
        }

        [DllImport("Cti32.dll", EntryPoint = "SoftPhoneDestroy", CallingConvention = CallingConvention.StdCall)]
        private extern static int CTISoftPhoneDestroy();

        /// <summary>
        /// Native only; HMP logs and returns -1.
        /// </summary>
        public static int SoftPhoneDestroy()
        {
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("cti::SoftPhoneDestroy Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            // Status passed through unchanged.
            int retVal = CTISoftPhoneDestroy();
            return retVal;
        }

        [DllImport("Cti32.dll", EntryPoint = "SoftPhoneStart", CallingConvention = CallingConvention.StdCall)]
        private extern static int CTISoftPhoneStart(int chdev1, int chdev2);

        /// <summary>
        /// Passes both channel devices to the native soft phone; HMP logs and returns -1.
        /// </summary>
        public static int SoftPhoneStart(int chdev1, int chdev2)
        {
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("cti::SoftPhoneStart Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            // The int status goes back unchecked.
            int retVal = CTISoftPhoneStart(chdev1, chdev2);
            
            return retVal;
        }

        [DllImport("Cti32.dll", EntryPoint = "SoftPhoneStop", CallingConvention = CallingConvention.StdCall)]
        private extern static int CTISoftPhoneStop();

        /// <summary>
        /// Native only; HMP logs and returns -1.
        /// </summary>
        public static int SoftPhoneStop()
        {
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("cti::SoftPhoneStop Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            // Status passed through unchanged.
            int retVal = CTISoftPhoneStop();
            return retVal;
        }

        /// <summary>
        /// The delegates are marshalled as native function pointers. If the native side keeps them
        /// beyond this call, the caller must keep r, w and s referenced, because marshalling does
        /// not keep a delegate from being collected.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "SetStdUio", CallingConvention = CallingConvention.StdCall)]
        private extern static int CTISetStdUio(int chdev, cti.u_read r, cti.u_write w, cti.u_seek s);

        /// <summary>
        /// Replacement for Library:SetStdUio.
        /// Provides a method for the user to replace the data buffer I/O functions.
        /// </summary>
        /// <param name="chdev"></param>
        /// <param name="r"></param>
        /// <param name="w"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int SetStdUio(int chdev, u_read r, u_write w, u_seek s)
        {
            // HMP reports success without registering the routines, so on that backend r, w and s
            // are never invoked from here.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                return 0;
            }
            // Returns the native status.
            int retVal = CTISetStdUio(chdev, r, w, s);
            return retVal;
        }


        /// <summary>
        /// Same delegate lifetime rule as SetStdUio applies to cb.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "SetStdCspCallBack", CallingConvention = CallingConvention.StdCall)]
        private extern static int CTISetStdCspCallBack(int chdev, cti.CSPCB cb);

        /// <summary>
        /// Replacement for Library:SetStdCspCallBack.  
        /// Provides a method for the user to supply the CSP callback.
        /// </summary>
        /// <param name="chdev"></param>
        /// <param name="cb"></param>
        /// <returns></returns>
        public static int SetStdCspCallBack(int chdev, cti.CSPCB cb)
        {
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("cti::SetStdCspCallBack Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            // Native status returned without exception translation.
            int rtn = CTISetStdCspCallBack(chdev, cb);
            return rtn;
        }


        /// <summary>
        /// Sets an integer mode on an IP media channel.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "SetIPMediaChannelMode", CallingConvention = CallingConvention.StdCall)]
        private extern static int CTISetIPMediaChannelMode(int dev, int mode);

        /// <summary>
        /// Native only; HMP logs and returns -1. mode crosses unchanged.
        /// </summary>
        public static int SetIPMediaChannelMode(int dev, int mode)
        {
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("cti::SetIPMediaChannelMode Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            return CTISetIPMediaChannelMode(dev, mode);
        }


        /// <summary>
        /// This import and the IntPtr one below both bind to the export "Play". They differ only in
        /// the fifth parameter, which here is an ANSI file name string.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "Play" /*This is for speed - avoid marshalling strings*/, CallingConvention = CallingConvention.StdCall)]
        private static extern cti.TermCode CTIPlayEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, string FileName,
            int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer);

        /// <summary>
        /// Plays from FileName or Fhandle, as source selects. digmask gives the terminating digits
        /// and ClearDigitBuffer controls clearing of the digit buffer before play.
        /// </summary>
        public static cti.TermCode PlayEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, string FileName,
            int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer)
        {
            // Initial value only for definite assignment; both branches replace it.
            cti.TermCode PlayTerm = cti.TermCode.TM_ERROR;

            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // HMP gets every argument, including the codec and data format.
                PlayTerm = HmpInterface.PlayEx(chdev, source, dataFormat, codec, FileName, Fhandle, prompt_to_play, digmask, ClearDigitBuffer);
            }
            else
            {
                // Resolves to the string overload of CTIPlayEx because FileName is a string.
                PlayTerm = CTIPlayEx(chdev, source, dataFormat, codec, FileName, Fhandle, prompt_to_play, digmask, ClearDigitBuffer);
            }
            

            // The exception text is "Play" for both PlayEx overloads.
            if (PlayTerm == cti.TermCode.TM_ERROR && throwExceptions)
                throw new cti.CTIException("Play");
            if (PlayTerm == cti.TermCode.TM_LCOFF && throwHangUp)
                throw new cti.HangupException("Play");
            // Returned when neither flag caused a throw.
            return PlayTerm;
        }

        /// <summary>
        /// Same "Play" export as above, but the fifth argument is a raw pointer to caller memory
        /// instead of a file name.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "Play" /*This is for speed - avoid marshalling strings*/, CallingConvention = CallingConvention.StdCall)]
        private static extern cti.TermCode CTIPlayEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, System.IntPtr buffer,
            int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer);

        /// <summary>
        /// Plays audio held in buffer. In native mode the array is pinned so its address can be
        /// passed as the fifth argument.
        /// </summary>
        public static cti.TermCode PlayEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, byte[] buffer,
            int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer)
        {
            // No initial value is needed: each branch assigns it, or the try block throws before
            // use.
            cti.TermCode PlayTerm;

            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // HMP receives the managed array itself, so no pinning is done on that path.
                PlayTerm = HmpInterface.PlayEx(chdev, source, dataFormat, codec, buffer, Fhandle, prompt_to_play, digmask, ClearDigitBuffer);
            }
            else
            {
                // Pinning stops the garbage collector from moving buffer while native code reads
                // through the pointer. byte[] is blittable, so a pinned handle is allowed.
                System.Runtime.InteropServices.GCHandle pinnedArray = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
                try
                {
                    // The address of the first element of the pinned array.
                    System.IntPtr pointer = pinnedArray.AddrOfPinnedObject();
                    // Resolves to the IntPtr overload of CTIPlayEx. The pointer is valid only
                    // until the handle is freed.
                    PlayTerm = CTIPlayEx(chdev, source, dataFormat, codec, pointer, Fhandle, prompt_to_play, digmask, ClearDigitBuffer);
                }
                finally
                {
                    // Freed in finally so the pin is released even if the native call throws.
                    // After this the array may move, so native code must not use the pointer past
                    // the call.
                    pinnedArray.Free();
                }
            }

            // Error and hang-up handling as for the file overload.
            if (PlayTerm == cti.TermCode.TM_ERROR && throwExceptions)
                throw new cti.CTIException("Play");
            if (PlayTerm == cti.TermCode.TM_LCOFF && throwHangUp)
                throw new cti.HangupException("Play");
            return PlayTerm;
        }

        /// <summary>
        /// Adds bargeInKillTime to the Play argument list; this overload passes a file name.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "PlayToPotentialMachineEx", CallingConvention = CallingConvention.StdCall)]
        private static extern cti.TermCode CTIPlayToPotentialMachineEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, 
            string FileName, int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer, int bargeInKillTime);

        /// <summary>
        /// File-name playback that takes bargeInKillTime. In HMP mode this overload does nothing
        /// and reports TM_NORMTERM, so callers see a normal end and no exception.
        /// </summary>
        public static cti.TermCode PlayToPotentialMachineEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec,
            string FileName, int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer, int bargeInKillTime)
        {
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("PlayToPotentialMachineEx with Filename not implemented in HmpElements");
                // TM_NORMTERM avoids both the error and the hang-up checks on the HMP path.
                return cti.TermCode.TM_NORMTERM;
            }
            // The native path returns the export's TermCode for the checks below.
            cti.TermCode PlayTerm = CTIPlayToPotentialMachineEx(chdev, source, dataFormat, codec, FileName, 
                Fhandle, prompt_to_play, digmask, ClearDigitBuffer, bargeInKillTime);

            // The exception text "PlayToPotentialMachine" is shared by both overloads.
            if (PlayTerm == cti.TermCode.TM_ERROR && throwExceptions)
                throw new cti.CTIException("PlayToPotentialMachine");
            if (PlayTerm == cti.TermCode.TM_LCOFF && throwHangUp)
                throw new cti.HangupException("PlayToPotentialMachine");
            return PlayTerm;
        }

        /// <summary>
        /// Same export as the file-name import, with a pointer in the fifth position.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "PlayToPotentialMachineEx", CallingConvention = CallingConvention.StdCall)]
        private static extern cti.TermCode CTIPlayToPotentialMachineEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec,
            System.IntPtr buffer, int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer, int bargeInKillTime);

        /// <summary>
        /// Unlike the file overload, the buffer form is carried out by HMP.
        /// </summary>
        public static cti.TermCode PlayToPotentialMachineEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec,
            byte[] buffer, int Fhandle, string prompt_to_play, string digmask, int ClearDigitBuffer, int bargeInKillTime)
        {
            cti.TermCode PlayTerm;

            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // HMP takes the managed array and the barge-in value directly.
                PlayTerm = HmpInterface.PlayToPotentialMachineEx(chdev, source, dataFormat, codec, buffer, Fhandle, prompt_to_play, digmask, ClearDigitBuffer, bargeInKillTime);
            }
            else
            {
                // The array is pinned for the duration of the native call, the same pattern as
                // PlayEx.
                System.Runtime.InteropServices.GCHandle pinnedArray = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
                try
                {
                    System.IntPtr pointer = pinnedArray.AddrOfPinnedObject();
                    // The pointer stays valid only inside this try block.
                    PlayTerm = CTIPlayToPotentialMachineEx(chdev, source, dataFormat, codec, pointer, Fhandle, prompt_to_play, digmask, ClearDigitBuffer, bargeInKillTime);
                }
                finally
                {
                    // The pin is released whether or not the call throws.
                    pinnedArray.Free();
                }
            }

            // Termination handling as in the file overload.
            if (PlayTerm == cti.TermCode.TM_ERROR && throwExceptions)
                throw new cti.CTIException("PlayToPotentialMachine");
            if (PlayTerm == cti.TermCode.TM_LCOFF && throwHangUp)
                throw new cti.HangupException("PlayToPotentialMachine");
            return PlayTerm;
        }



        /// <summary>
        /// The "Record" export takes integer MaxTime and MaxSilence. It writes bytes_recorded and
        /// talk_time back through pointers.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "Record" /*This is for speed - avoid marshalling strings*/, CallingConvention = CallingConvention.StdCall)]
        private static extern cti.TermCode CTIRecordEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, string FileName,
            int Fhandle, int prompt, int MaxTime, int MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time);

        /// <summary>
        /// Records to FileName or Fhandle. HMP receives MaxTime and MaxSilence as decimals. The
        /// native path rounds MaxTime half-to-even (10.5 gives 10) and converts MaxSilence with
        /// ConvertToCTI32MilliSecondsParam.
        /// </summary>
        public static cti.TermCode RecordEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, string FileName,
            int Fhandle, int prompt, decimal MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time)
        {
            // Placeholder overwritten by both branches.
            cti.TermCode RecordTerm = cti.TermCode.TM_ERROR;

            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                RecordTerm = HmpInterface.RecordEx(chdev, source, dataFormat, codec, FileName, Fhandle, prompt, MaxTime, MaxSilence, digmask, ClearDigitBuffer, beep, ref bytes_recorded, ref talk_time);
            }
            else
            {
                // bytes_recorded and talk_time are written through ref by either backend before
                // the checks below run.
                RecordTerm = CTIRecordEx(chdev, source, dataFormat, codec, FileName, Fhandle, prompt, Convert.ToInt32(MaxTime), cti.ConvertToCTI32MilliSecondsParam(MaxSilence), digmask, ClearDigitBuffer, beep, ref bytes_recorded, ref talk_time);
            }

            // A TM_ERROR from recording throws CTIException("Record") when throwExceptions is on.
            if (RecordTerm == cti.TermCode.TM_ERROR && throwExceptions)
                throw new cti.CTIException("Record");
            if (RecordTerm == cti.TermCode.TM_LCOFF && throwHangUp)
                throw new cti.HangupException("Record");
            // The counts written through ref are kept even when an exception is thrown after the
            // call.
            return RecordTerm;
        }

        /// <summary>
        /// Same "Record" export, with a raw pointer to the caller's buffer as the fifth argument.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "Record" /*This is for speed - avoid marshalling strings*/, CallingConvention = CallingConvention.StdCall)]
        private static extern cti.TermCode CTIRecordEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, System.IntPtr buffer,
            int Fhandle, int prompt, int MaxTime, int MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time);

        /// <summary>
        /// Records into buffer. MaxTime is already an int here. MaxSilence goes through
        /// ConvertToCTI32MilliSecondsParam on both backends, unlike the file overload, which hands
        /// HMP the raw decimal.
        /// </summary>
        public static cti.TermCode RecordEx(int chdev, cti.Source source, DataFormat dataFormat, Codec codec, byte[] buffer,
            int Fhandle, int prompt, int MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time)
        {
            cti.TermCode RecordTerm;

            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // HMP receives the converted MaxSilence and the unpinned managed array.
                RecordTerm = HmpInterface.RecordEx(chdev, source, dataFormat, codec, buffer, Fhandle, prompt, MaxTime, cti.ConvertToCTI32MilliSecondsParam(MaxSilence), digmask, ClearDigitBuffer, beep, ref bytes_recorded, ref talk_time);
            }
            else
            {
                // The array is pinned so native code can write recorded audio to a fixed address.
                System.Runtime.InteropServices.GCHandle pinnedArray = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
                try
                {
                    System.IntPtr pointer = pinnedArray.AddrOfPinnedObject();
                    // Both time limits cross as ints; bytes_recorded reports how much of the
                    // buffer was filled.
                    RecordTerm = CTIRecordEx(chdev, source, dataFormat, codec, pointer, Fhandle, prompt, MaxTime, cti.ConvertToCTI32MilliSecondsParam(MaxSilence), digmask, ClearDigitBuffer, beep, ref bytes_recorded, ref talk_time);
                }
                finally
                {
                    // Unpinned in finally; the recorded bytes stay in the managed array
                    // afterwards.
                    pinnedArray.Free();
                }
            }

            // Termination handling matches the file overload.
            if (RecordTerm == cti.TermCode.TM_ERROR && throwExceptions)
                throw new cti.CTIException("Record");
            if (RecordTerm == cti.TermCode.TM_LCOFF && throwHangUp)
                throw new cti.HangupException("Record");
            return RecordTerm;
        }


        /// <summary>
        /// Binds to the export "RecordWithTermination". Two extra devices with their DevType values
        /// are recorded together through chdev.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "RecordWithTermination" /*This is for speed - avoid marshalling strings*/, CallingConvention = CallingConvention.StdCall)]
        private static extern cti.TermCode CTIRecordConversationEx(int chdev, int dev1, cti.DevType type1,  int dev2,  cti.DevType type2,
            cti.Source source, DataFormat dataFormat, Codec codec, string FileName,
            int Fhandle, int prompt, int MaxTime, int MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time);

        /// <summary>
        /// Records the conversation between dev1 and dev2. HMP gets the decimal limits unchanged.
        /// Native receives MaxTime rounded half-to-even and MaxSilence from
        /// ConvertToCTI32MilliSecondsParam.
        /// </summary>
        public static cti.TermCode RecordConversationEx(int chdev, int dev1, cti.DevType type1, int dev2, cti.DevType type2,
            cti.Source source, DataFormat dataFormat, Codec codec, string FileName,
            int Fhandle, int prompt, decimal MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time)
        {
            // Placeholder overwritten by both branches.
            cti.TermCode RecordTerm = cti.TermCode.TM_ERROR;

            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                RecordTerm = HmpInterface.RecordConversationEx(chdev, dev1, type1, dev2, type2, source, dataFormat, codec, FileName, Fhandle, prompt, MaxTime, MaxSilence, digmask, ClearDigitBuffer, beep, ref bytes_recorded, ref talk_time);
            }
            else
            {
                // Converts the limits just as RecordEx's file overload does.
                RecordTerm = CTIRecordConversationEx(chdev, dev1, type1, dev2, type2, source, dataFormat, codec, FileName, Fhandle, prompt, Convert.ToInt32(MaxTime), cti.ConvertToCTI32MilliSecondsParam(MaxSilence), digmask, ClearDigitBuffer, beep, ref bytes_recorded, ref talk_time);
            }

            // Conversation recording reuses the "Record" exception messages.
            if (RecordTerm == cti.TermCode.TM_ERROR && throwExceptions)
                throw new cti.CTIException("Record");
            if (RecordTerm == cti.TermCode.TM_LCOFF && throwHangUp)
                throw new cti.HangupException("Record");
            return RecordTerm;
        }

        /// <summary>
        /// Pointer form of "RecordWithTermination" for recording into caller memory.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "RecordWithTermination", CallingConvention = CallingConvention.StdCall)]
        private static extern cti.TermCode CTIRecordConversationEx(int chdev, int dev1, cti.DevType type1, int dev2, cti.DevType type2,
            cti.Source source, DataFormat dataFormat, Codec codec, System.IntPtr buffer,
            int Fhandle, int prompt, int MaxTime, int MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time);

        public static cti.TermCode RecordConversationEx(int chdev, int dev1, cti.DevType type1, int dev2, cti.DevType type2,
            cti.Source source, DataFormat dataFormat, Codec codec, byte[] buffer,
            int Fhandle, int prompt, decimal MaxTime, decimal MaxSilence, string digmask, int ClearDigitBuffer, int beep, ref int bytes_recorded, ref int talk_time)
        {
            // Assigned in each branch or left unused if the native call throws.
            cti.TermCode RecordTerm;
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // Like the file overload, the buffer overload passes MaxTime and MaxSilence to HMP as
                // decimals.
                RecordTerm = HmpInterface.RecordConversationEx(chdev, dev1, type1, dev2, type2, source, dataFormat, codec, buffer, Fhandle, prompt, MaxTime, MaxSilence, digmask, ClearDigitBuffer, beep, ref bytes_recorded, ref talk_time);
            }
            else
            {
                // The array is pinned for the native write, as in the other buffer overloads.
                System.Runtime.InteropServices.GCHandle pinnedArray = System.Runtime.InteropServices.GCHandle.Alloc(buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
                try
                {
                    System.IntPtr pointer = pinnedArray.AddrOfPinnedObject();
                    // Unlike RecordEx's buffer overload, MaxTime stays decimal in the signature
                    // and is rounded here.
                    RecordTerm = CTIRecordConversationEx(chdev, dev1, type1, dev2, type2, source, dataFormat, codec, pointer, Fhandle, prompt, Convert.ToInt32(MaxTime), cti.ConvertToCTI32MilliSecondsParam(MaxSilence), digmask, ClearDigitBuffer, beep, ref bytes_recorded, ref talk_time);
                }
                finally
                {
                    // The pin is released even when the native call throws.
                    pinnedArray.Free();
                }
            }

            // Same termination handling as the file form.
            if (RecordTerm == cti.TermCode.TM_ERROR && throwExceptions)
                throw new cti.CTIException("Record");
            if (RecordTerm == cti.TermCode.TM_LCOFF && throwHangUp)
                throw new cti.HangupException("Record");
            return RecordTerm;
        }

        /// <summary>
        /// deviceName is an unsized ANSI buffer; the three ints are written through pointers.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "GetFaxResourceInfo", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTIGetFaxResourceInfo(int faxdev, ref int dialogicDev, StringBuilder deviceName, ref int devBusy, ref int disabled);
        /// <summary>
        /// Reports which device backs fax resource faxdev, its name, and its busy and disabled
        /// flags. The outputs are preset to 0 or empty before the backend runs.
        /// </summary>
        public static int GetFaxResourceInfo(int faxdev, out int dialogicDev, out string deviceName, out int devBusy, out int disabled)
        {
            // 100-character buffer for the native device name; the native side gets no length.
            StringBuilder deviceNameSb = new StringBuilder(100);
            // Out parameters must be assigned on every path. These defaults also seed the ref
            // arguments passed to native code.
            dialogicDev = 0;
            deviceName = "";
            devBusy = 0;
            disabled = 0;
            int retVal = -1;
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // HMP assigns all four out values itself, replacing the defaults.
                retVal = HmpInterface.GetFaxResourceInfo(faxdev, out dialogicDev, out deviceName, out devBusy, out disabled);
            }
            else
            {
                // The native call updates dialogicDev, devBusy and disabled in place.
                retVal = CTIGetFaxResourceInfo(faxdev, ref dialogicDev, deviceNameSb, ref devBusy, ref disabled);
                // The name is copied out whatever retVal holds.
                deviceName = deviceNameSb.ToString();
            }
            
            return retVal;
          }

        /// <summary>
        /// GrammerFile crosses as an ANSI string; voice_format and EnableBargeIn are plain ints.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "SpeechRecognitionStartAsync", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTISpeechRecognitionStartAsync(string GrammerFile, int chdev, int voice_format, int EnableBargeIn);
        /// <summary>
        /// Starts recognition against GrammerFile on chdev without waiting for a result. Pair it
        /// with SpeechRecognitionWaitForResult to collect the outcome.
        /// </summary>
        public static int SpeechRecognitionStartAsync(string GrammerFile, int chdev, int voice_format, int EnableBargeIn)
        {
            int rtn = -1;
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // HMP starts recognition with the same four arguments.
                rtn = HmpInterface.SpeechRecognitionStartAsync(GrammerFile, chdev, voice_format, EnableBargeIn);
            }
            else
            {
                rtn = CTISpeechRecognitionStartAsync(GrammerFile, chdev, voice_format, EnableBargeIn);
            }
            
            // A status only; the recognized text comes from the wait call.
            return rtn;
        }

        /// <summary>
        /// Fills an unsized text buffer with the recognized word and writes Score through a
        /// pointer.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "SpeechRecognitionWaitForResult", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTISpeechRecognitionWaitForResult(int chdev, int Timeout, StringBuilder RecognizedWord, ref int Score);
        /// <summary>
        /// Blocks up to Timeout for a recognition result started by SpeechRecognitionStartAsync,
        /// returning the word and its score through refs.
        /// </summary>
        public static int SpeechRecognitionWaitForResult(int chdev, int Timeout, ref string RecognizedWord, ref int Score)
        {
            int rtn = -1;
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // HMP writes RecognizedWord directly.
                rtn = HmpInterface.SpeechRecognitionWaitForResult(chdev, Timeout, ref RecognizedWord, ref Score);
            }
            else
            {
                // 4096-character buffer for the recognized text; its size is not passed to native
                // code.
                StringBuilder Word = new StringBuilder(4096);
                rtn = CTISpeechRecognitionWaitForResult(chdev, Timeout, Word, ref Score);
                // RecognizedWord is replaced whatever rtn holds, possibly with an empty string.
                RecognizedWord = Word.ToString();
            }
            return rtn;
        }

        [DllImport("Cti32.dll", EntryPoint = "SetGlobalToneMode", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTISetGlobalToneMode(int chdev, int mode);

        /// <summary>
        /// Instructs CTI32 when and how to use the Global Tones found in the cti32cfg.dat file.
        /// </summary>
        /// <param name="chdev"></param>
        /// <param name="mode">0 = Don't use Global Tones, 1 = Check for Global Tones for every PlayTone, 2 = Use global tones when ToneID contains an alphabetic character and the Global Tone is defn. otherwise use the frequencies specifc to the call.</param>
        /// <returns></returns>
        public static int SetGlobalToneMode(int chdev, int mode)
        {
            // The HMP early return gives -1 without consulting throwExceptions, unlike the native
            // -1 below.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("cti::SetGlobalToneMode Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            // Valid modes are 0, 1 or 2 as in the param documentation; mode goes through
            // unchecked.
            int rtn = CTISetGlobalToneMode(chdev, mode);

            // Only an exact -1 from native code throws; other nonzero values are returned.
            if (rtn == -1 && throwExceptions)
                throw new cti.CTIException("SetGlobalToneMode");
            return rtn;
        }

        /// <summary>
        /// Each buffer pointer is paired with a ref size: the capacity goes in and the byte count
        /// comes out.
        /// </summary>
        [DllImport("Cti32.dll", EntryPoint = "GetFacilityMessages", CallingConvention = CallingConvention.StdCall)]
        private static extern int CTIGetFacilityMessages(int dev, IntPtr setupMessage, ref int setupSize, IntPtr facilityMessage, ref int facilitySize);

        /// <summary>
        /// Returns the most recently received Setup message and Facility message for the device.
        /// </summary>
        /// <param name="dev">The device</param>
        /// <param name="setupMessage">byte array holding the received Setup message, or null if none</param>
        /// <param name="facilityMessage">byte array holding the received Facility message, or null if none</param>
        /// <returns></returns>
        public static int GetFacilityMessages(int dev, out byte[] setupMessage, out byte[] facilityMessage)
        {
            // Null tells the caller that no message of that kind was received.
            setupMessage = null;
            facilityMessage = null;
            // Overwritten by the native call; the HMP path returns before it is used.
            int rtn = 0;

            //HMP Elements does not currently support GetFacilityMessages
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                cti.LogMessage("cti::GetFacilityMessages Not Implemented in HmpElements - Returning Error");
                return -1;
            }

            // 260 bytes is both the allocation and the capacity reported to native code for the
            // setup message.
            int setupSize = 260; 

            // Same 260-byte capacity for the facility message.
            int facilitySize = 260;
            
            //Memory for unmanaged code marshalling:
            IntPtr setup = Marshal.AllocHGlobal(setupSize);
            // The setup block is freed in the outer finally and the facility block in the inner
            // one, so each allocation is released even if a later step throws.
            try
            {
                // Allocated inside the outer try so a failure here still frees setup.
                IntPtr facility = Marshal.AllocHGlobal(facilitySize);
                try
                {
                    // On return setupSize and facilitySize hold the byte counts actually written.
                    rtn = CTIGetFacilityMessages(dev, setup, ref setupSize, facility, ref facilitySize);
                    // A size of 0 leaves setupMessage null. For example, a returned setupSize of
                    // 37 gives a 37-byte array.
                    if (setupSize > 0)
                    {
                        setupMessage = new byte[setupSize];  //allocated with the returned size
                        // Copies the bytes from unmanaged memory into the new managed array.
                        Marshal.Copy(setup, setupMessage, 0, setupSize);
                    }
                    // Handled on its own, so one message can be present while the other is null.
                    if (facilitySize > 0)
                    {
                        facilityMessage = new byte[facilitySize];
                        // Managed copy of the facility bytes.
                        Marshal.Copy(facility, facilityMessage, 0, facilitySize);
                    }
                }
                finally
                {
                    // Runs before the outer finally, freeing memory in reverse order of
                    // allocation.
                    Marshal.FreeHGlobal(facility);
                }
            }
            finally
            {
                // Released even when the native call or a copy throws.
                Marshal.FreeHGlobal(setup);
            }

            // Runs after both blocks are freed, so throwing here leaks nothing; only an exact -1
            // throws.
            if (rtn == -1 && throwExceptions)
                throw new cti.CTIException("GetFacilityMessages");
            return rtn;
        }

        #region CTI32 Helpers

        //This section is for calls that are convenience methods in CTI32NetLib that rely on internal CTI32NetLib functions and not direct unmanaged DLL calls to CTI32.dll

        /// <summary>
        /// Rather than reading global tones in CTI32Cfg.dat - you can read them from the App.Config of the application.
        /// </summary>
        /// <returns></returns>
        public static int SetGlobalTonesFromConfig()
        {
            // The configuration file path is used only for the log line below; it is empty where
            // the runtime does not name one.
            string appConfigFile = Convert.ToString(AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE")).ToLower();
            // Logged for diagnosis; the value does not affect which tones are loaded.
            LogMessage("AppConfig: {0}", appConfigFile);

            // The tone list comes from the application settings rather than the native
            // configuration file.
            List<CTI32NetLib.GlobalTone> gtList = CTI32NetLib.Properties.Settings.Default.GlobalTones;
            
            // A missing list is only a warning; the method still returns 0.
            if (gtList == null)
            {
                LogMessage("Warning - No Global Tones Defined in the AppConfig file.");
            }
            else
            {
                // Entries are applied in list order, and each one is passed to SetGlobalTone.
                foreach (var globalTone in gtList)
                {
                    // Entries with an empty ToneId or a Frequency1 of 0 or less are skipped
                    // silently. Only the first character of ToneId is used, so "BUSY" is
                    // registered as 'B'.
                    if (globalTone.ToneId.Length >= 1 && globalTone.Frequency1 > 0)
                    {
                        LogMessage("Setting Global Tone: {0} - {1} - {2} - {3} - {4} - {5} - {6} - {7} - {8} - {9} - {10}",
                        globalTone.ToneId[0], globalTone.Frequency1, globalTone.Frequency1Deviation,
                        globalTone.Frequency2, globalTone.Frequency2Deviation, globalTone.OnTime, globalTone.OnTimeDeviation,
                        globalTone.OffTime, globalTone.OffTimeDeviation, globalTone.Repeating, globalTone.TrailingEdge);

                        // Passes the same eleven values that were just logged. Two entries sharing
                        // a first character both go through, and the later one is applied last.
                        cti.SetGlobalTone(globalTone.ToneId[0], globalTone.Frequency1, globalTone.Frequency1Deviation,
                        globalTone.Frequency2, globalTone.Frequency2Deviation, globalTone.OnTime, globalTone.OnTimeDeviation,
                        globalTone.OffTime, globalTone.OffTimeDeviation, globalTone.Repeating, globalTone.TrailingEdge);
                    }
                }
            }
            // Returns 0 whether or not any tone was set.
            return 0;
        }

        /// <summary>
        /// Gets the Remote Address of the call on the device
        /// </summary>
        /// <param name="dev">The dialogic device identifier on which to get the Remote addresss</param>
        /// <returns>String - The Remote Addresss, or "NotSupported" in CTI32 mode.</returns>
        public static string GetRemoteCallControlAddress(int dev)
        {
            // Null only until one branch assigns it.
            string szAddress = null;
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                // HMP returns the remote address it has for dev.
                szAddress = HmpInterface.GetRemoteCallControlAddress(dev);
            }
            else
            {
                cti.LogMessage("cti::GetRemoteCallControlAddress Not Implemented in CTI32.  Returning Error.");
                // A fixed placeholder rather than null, so callers can compare against
                // "NotSupported".
                szAddress = "NotSupported";
            }
            return szAddress;
        }

        /// <summary>
        /// Sets the value of the CallingPartyNameIndication (Outbound from HMP to SIP).
        /// </summary>
        /// <param name="dev">The dialogic device identifier on which to set the OriginatingCallerIdName</param>
        /// <param name="originatingCallerIdName">String content to assign to the sip-outbound-header value.</param>
        public static void SetOriginatingCallerIdName(int dev, string originatingCallerIdName)
        {
            // HMP only; on the native backend the name is logged as unsupported and nothing
            // changes.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                HmpInterface.SetOriginatingCallerIdName(dev, originatingCallerIdName);
            }
            else
            {
                cti.LogMessage("cti::SetOriginatingCallerIdName Not Implemented in CTI32.");
            }
        }

        /// <summary>
        /// Sets the call progress template to be used on subsequent calls.
        /// </summary>
        /// <param name="dev">The device to change the CallProgressTemplate</param>
        /// <param name="template">"Dialogic\Dxcap" (this is the only supported template) or "default"</param>
        /// <param name="overrides">A Dictionary&lt;string, int&gt; of DxCap field names and values</param>
        public static void SetCallProgressTemplate(int dev, string template, object overrides)
        {
            
            // HMP handles every template name itself, including "default". The return keeps the
            // native switch below from running.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                HmpInterface.SetCallProgressTemplate(dev, template, overrides);
                return;
            }

            // Matching is case-insensitive after ToLower, so "Dialogic\DxCap" selects the first
            // case. The C# literal "dialogic\\dxcap" contains one backslash.
            switch (template.ToLower())
            {
                case "dialogic\\dxcap":
                {
                    // A null overrides is rejected before any native call is made.
                    if (overrides == null)
                    {
                        throw new ApplicationException("Supplied override value was null.  It must be a System.Collections.Generic.Dictionary<string, int>");
                    }

                    DxCap capOverride = new DxCap();
                    // Starts from the device's current DxCap so that only the listed fields
                    // change.
                    int retVal = cti.CTIGetCap(dev, ref capOverride); //Get's values from the CTI32Cfg.dat file (that can have defaults for this dev)
                    if (retVal != 0)
                    {
                        throw new ApplicationException("Error getting default DxCap from CTI32");
                    }
                    try
                    {
                        // The as-cast yields null for any other type, including a Dictionary with
                        // different type arguments.
                        Dictionary<string, int> _overrides = overrides as Dictionary<string, int>;
                        if (_overrides == null)
                        {
                            throw new ApplicationException("Supplied override value is not a System.Collections.Generic.Dictionary<string, int>");
                        }
                        // Boxing once into tpo lets every SetValue call change the same object. If
                        // DxCap is a value type, passing capOverride directly would box a new copy
                        // on each call and the change would be lost.
                        object tpo = capOverride;
                        foreach (var pair in _overrides)
                        {
                            // Keys must match public instance field names exactly, including case.
                            // An unknown key gives a null FieldInfo, and the resulting exception
                            // is caught below.
                            FieldInfo finfo = typeof(DxCap).GetField(pair.Key, BindingFlags.Public | BindingFlags.Instance);
                            // Converts the int to the field's type. A value that does not fit,
                            // such as 70000 for a 16-bit field, throws OverflowException and lands
                            // in the catch.
                            object val = Convert.ChangeType(pair.Value, finfo.FieldType);
                            finfo.SetValue(tpo, val);
                            cti.LogMessage("cti::SetCallProgressTemplate(): Changed: {0} - {1}", pair.Key, pair.Value);
                        }
                        // Unboxes the changed object back into capOverride before it is sent to
                        // native code.
                        capOverride = (cti.DxCap)tpo;
                    }
                    catch (Exception exx)
                    {
                        // This also catches the wrong-type ApplicationException thrown above.
                        // Every override failure is therefore rethrown with the generic message,
                        // and the detail appears only in the log.
                        cti.LogMessage("cti::SetCallProgressTemplate() Ex: {0}\r\n{1})", exx.Message, exx.StackTrace);
                        throw new ApplicationException("Error with supplied vall progress override values.");
                    }
                    // Applies the merged DxCap to dev; a nonzero native result throws.
                    retVal = CTISetCapOverride(dev, ref capOverride);
                    if (retVal != 0)
                    {
                        throw new ApplicationException("Error setting override DxCap in CTI32");
                    }
                    break;
                }
                case ("default"):
                {
                    // Returns without any change to the device.
                    return; //no action needed
                }
                default:
                {
                    // Any other template name fails, with a plain Exception rather than
                    // ApplicationException.
                    throw new Exception("CTI32/Dialogic only supports the 'dialogic\\dxcap' template");
                }
            }

        }

        /// <summary>
        /// Starts detection of a Beep on the device.
        /// </summary>
        /// <param name="dev">The device handle to apply the BeepDetection task to</param>
        /// <param name="frequencyRangeLowHz">The low end of the frequency range searched</param>
        /// <param name="frequencyRangeHighHz">The high end of the frequency range searched</param>
        /// <param name="percentOfEnergy">Percentage of energy that must lie within the frequency range</param>
        /// <param name="minimumRequiredEnergy">The minimum energy that must be registered for this range</param>
        /// <param name="timeOnToTriggerMs">How much time the tone must be on before it is recognized</param>
        /// <param name="maximumTimeMs">The maximum amount of time to spend looking for a beep</param>
        /// <param name="debouncerOn">Reserved</param>
        /// <param name="debouncerOff">Reserved</param>
        /// <param name="toneOnEnergyDeviationDb">Energy deviation (in db) for a tone to be considered "on"</param>
        /// <param name="toneOnFrequencyDeviation">Frequency deviation for a tone to be considered "on"</param>
        /// <param name="shortToneMs">The minimum time for something to be detected as a Beep</param>
        /// <param name="shortToneSilenceTriggerMs">The minimum silence after which the beep is considered stopped</param>
        /// <param name="metaData">This freetext string is returned on any diagnostic messages</param>
        public static void BeepDetectionStart(int dev, float frequencyRangeLowHz, float frequencyRangeHighHz, float percentOfEnergy, float minimumRequiredEnergy, int timeOnToTriggerMs, int maximumTimeMs, int debouncerOn, int debouncerOff, float toneOnEnergyDeviationDb, float toneOnFrequencyDeviation, int shortToneMs, int shortToneSilenceTriggerMs, string metaData)
        {
            // The HMP backend receives all detection parameters unchanged. On the native backend
            // the call is logged and otherwise ignored, with no error returned.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                HmpInterface.BeepDetectionStart(dev, frequencyRangeLowHz, frequencyRangeHighHz, percentOfEnergy, minimumRequiredEnergy, timeOnToTriggerMs, maximumTimeMs, debouncerOn, debouncerOff, toneOnEnergyDeviationDb, toneOnFrequencyDeviation, shortToneMs, shortToneSilenceTriggerMs, metaData);
                return;
            }
            else
            {
                cti.LogMessage("cti::BeepDetectionStart Not Implemented in CTI32.");
            }
        }

        /// <summary>
        /// Stops Beep detection on the device.
        /// </summary>
        /// <param name="dev">The device handle for the call being monitored for a Beep</param>
        public static void BeepDetectionStop(int dev)
        {
            // Only HMP can stop detection; the native path just logs.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                HmpInterface.BeepDetectionStop(dev);
                return;
            }
            else
            {
                cti.LogMessage("cti::BeepDetectionStop Not Implemented in CTI32.");
            }
        }

        /// <summary>
        /// Resets the state of beep detection so that another beep can be detected.
        /// </summary>
        /// <param name="dev">The device handle for the call being monitored for a Beep</param>
        public static void BeepDetectionRestart(int dev)
        {
            // HMP re-arms detection so another beep on dev can be reported; the native path just
            // logs.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                HmpInterface.BeepDetectionRestart(dev);
                return;
            }
            else
            {
                cti.LogMessage("cti::BeepDetectionRestart Not Implemented in CTI32.");
            }
        }

        /// <summary>
        /// Gets the number of Ports available on the system.
        /// </summary>
        /// <returns></returns>
        public static int GetHmpElementsPortCount()
        {
            // The native path returns 0, which callers cannot tell apart from an HMP system with
            // no ports.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                return HmpInterface.GetHmpElementsPortCount();
            }
            else
            {
                cti.LogMessage("cti::GetHmpElementsPortCount Not Implemented in Dialogic Mode");
                return 0;
            }
        }

        /// <summary>
        /// Gets the number of conference Ports available on the system.
        /// </summary>
        /// <returns></returns>
        public static int GetHmpElementsConferencePortCount()
        {
            // Also returns 0 on the native path after logging.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                return HmpInterface.GetHmpElementsConferencePortCount();
            }
            else
            {
                cti.LogMessage("cti::GetHmpElementsPortCount Not Implemented in Dialogic Mode");
                return 0;
            }
        }

        /// <summary>
        /// Sets the response HMP gives when a SIP Options request comes in from the far-end.
        /// </summary>
        /// <param name="nMaintResponse">Normally 0 (zero); otherwise the response (such as 503) returned while in maintenance so that no new calls are routed to this node.</param>
        /// <param name="nBusyThreshold">The percent load above which this node responds with nBusyResponse.</param>
        /// <param name="nBusyResponse">The response returned when the load is over nBusyThreshold.</param>
        /// <returns>Zero on success</returns>
        public static int SetSipOptionsRequestResponse(int nMaintResponse, int nBusyThreshold, int nBusyResponse)
        {
            // The native path returns 0, the documented success code, even though nothing is
            // applied.
            if (cti.Library == CTI32NetLib.Library.HmpElements)
            {
                return HmpInterface.SetSipOptionsRequestResponse(nMaintResponse, nBusyThreshold, nBusyResponse);
            }
            else
            {
                cti.LogMessage("cti::SetSipOptionsRequestResponse Not Implemented in Dialogic Mode");
                return 0;
            }
        }
        #endregion
    }
}
