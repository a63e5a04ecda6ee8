/*
 * Declares P/Invoke bindings into the native telephony library cti32.dll for channel and station
 * setup, play and record, digit collection, dialing, conferencing, fax, ISDN and SIP control,
 * text-to-speech, speech recognition, streaming and callback registration. Many entry points are
 * declared twice under one EntryPoint: one takes a file name string and the other an IntPtr
 * buffer, so the same native routine can read from a path or from unmanaged memory. Strings are
 * marshalled as ANSI (LPStr), except the TTS text of the W entry points, which goes as UTF-16
 * (LPWStr). StringBuilder arguments are output buffers that the native side fills, so their
 * capacity must cover the longest reply.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;

namespace CTI32NetLib
{
    /// <summary>cti class</summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
    public partial class cti
        {
            #region varible delarations

            /// <summary>
            /// Static, so one log-message handler chain is shared by every caller in the process
            /// rather than held per instance. If this delegate is handed to native code, keeping it
            /// referenced here stops the garbage collector from reclaiming it while the native side
            /// still holds its function pointer.
            /// </summary>
            static LogMessageEvent logMessageHandlers;
            /// <summary>
            /// Static holder for route notification handlers, shared process-wide like the log
            /// handler above. It follows the same lifetime rule: a delegate given to native code
            /// must stay referenced for as long as the library may call it.
            /// </summary>
            static OnCtiRoute ctiRouteHandlers;
            /// <summary>
            /// Static holder for half-route notification handlers, kept apart from the full-route
            /// handlers above so the two kinds of routing can be observed separately. As with the
            /// other static handler fields, a delegate passed to native code must stay referenced
            /// here for as long as the library may call it.
            /// </summary>
            static OnCtiHalfRoute ctiHalfRouteHandlers;

            #endregion

            #region P/Invoke mappings

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTICustomRead.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTICustomRead")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            static extern int CTICustomRead(int handle,
                StringBuilder buffer,
                [MarshalAs(UnmanagedType.U4)] int count);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTICustomWrite.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTICustomWrite")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            static extern int CTICustomWrite(int handle,
                [MarshalAs(UnmanagedType.LPStr)] string buffer,
                [MarshalAs(UnmanagedType.U4)] int count);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTICustomSeek.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTICustomSeek")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            static extern int CTICustomSeek(int handle,
                 int offset,
                 int origin);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTI_ISDN_DChanState.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTI_ISDN_DChanState")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTI_ISDN_DChanState(int brddev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIConfMuteChannel.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIConfMuteChannel")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIConfMuteChannel(int vnddev,
                 int mute,
                 int dev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIConfMusicOnHold.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIConfMusicOnHold")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIConfMusicOnHold(int vnddev,
                 int confID,
                 int on);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIConfSetVolume.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIConfSetVolume")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIConfSetVolume(int vnddev,
                 int tx,
                 int dev,
                 int level);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIConfFlushDtmf.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIConfFlushDtmf")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIConfFlushDtmf(int vnddev,
                 int dev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIConfGetDtmf.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIConfGetDtmf")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIConfGetDtmf(int vnddev,
                 int dev,
                 StringBuilder digit,
                 ref int digitdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetCallNumber.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetCallNumber")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetCallNumber();

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIRecordConversation.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIRecordConversation")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIRecordConversation(int chdev, int dev1, DevType type1, int dev2, DevType type2, Source source, VoiceFormat voice_format,
                                                           [MarshalAs(UnmanagedType.LPStr)] string FileName, int Fhandle, int prompt, int MaxTime, int MaxSilence, [MarshalAs(UnmanagedType.LPStr)] string digmask,
                                                           int ClearDigitBuffer, int beep, [MarshalAs(UnmanagedType.LPStr)] string error_file, ref int bytes_recorded, ref int talk_time);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIRecordConversation.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIRecordConversation")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIRecordConversation(int chdev, int dev1, DevType type1, int dev2, DevType type2, Source source, VoiceFormat voice_format,
                                                           IntPtr buffer, int Fhandle, int prompt, int MaxTime, int MaxSilence, [MarshalAs(UnmanagedType.LPStr)] string digmask,
                                                           int ClearDigitBuffer, int beep, [MarshalAs(UnmanagedType.LPStr)] string error_file, ref int bytes_recorded, ref int talk_time);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetTimeSlot.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetTimeSlot")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetTimeSlot(int dev1, DevType type1);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetFaxResult.htm"/></summary>
			[DllImport("cti32.dll", EntryPoint = "CTIGetFaxResult")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetFaxResult(int faxdev,
                [MarshalAs(UnmanagedType.LPStr)] string parm);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIFaxCancel.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIFaxCancel")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIFaxCancel(int faxdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIIsFaxPortReady.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIIsFaxPortReady")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIIsFaxPortReady(int faxdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetFaxResource.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetFaxResource")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetFaxResource(int faxdev, int dev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIFreeFaxResource.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIFreeFaxResource")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIFreeFaxResource(int faxdev, int dev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIDisableFaxResource.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIDisableFaxResource")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIDisableFaxResource(int faxdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIEnableFaxResource.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIEnableFaxResource")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIEnableFaxResource(int faxdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CT_Speech_Play_and_Recognize_GrammarFile.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayAndRecognizeWord")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayAndRecognizeWord(
                [MarshalAs(UnmanagedType.LPStr)] string GrammerFile,
                int chdev,
                Source source,
                VoiceFormat voice_format,
                 [MarshalAs(UnmanagedType.LPStr)] string FileName,
                 int Fhandle,
                 [MarshalAs(UnmanagedType.LPStr)] string prompt,
                 [MarshalAs(UnmanagedType.LPStr)] string digmask,
                 int ClearDigitBuffer,
                 int EnableBargeIn,
                 int Timeout,
                 [MarshalAs(UnmanagedType.LPStr)] string error_file,
                 StringBuilder RecognizedWord, ref int Score);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CT_Speech_Play_and_Recognize_GrammarFile.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayAndRecognizeWord")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayAndRecognizeWord(
               [MarshalAs(UnmanagedType.LPStr)] string GrammerFile,
               int chdev,
               Source source,
               VoiceFormat voice_format,
                IntPtr buffer,
                int Fhandle,
                [MarshalAs(UnmanagedType.LPStr)] string prompt,
                [MarshalAs(UnmanagedType.LPStr)] string digmask,
                int ClearDigitBuffer,
                int EnableBargeIn,
                int Timeout,
                [MarshalAs(UnmanagedType.LPStr)] string error_file,
                StringBuilder RecognizedWord, ref int Score);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayTTSwVoiceAndRecognizeWord.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayTTSwVoiceAndRecognizeWord")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayTTSwVoiceAndRecognizeWord(
                 [MarshalAs(UnmanagedType.LPStr)] string GrammerFile,
                 int chdev,
                 [MarshalAs(UnmanagedType.LPStr)] string ttsstr,
                 [MarshalAs(UnmanagedType.LPStr)] string digmask,
                 int ClearDigitBuffer,
                 int EnableBargeIn,
                 int Timeout,
                 [MarshalAs(UnmanagedType.LPStr)] string error_file,
                 StringBuilder RecognizedWord, ref int Score,
                 [MarshalAs(UnmanagedType.LPStr)] string szVoice);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayTTSwVoiceAndRecognizeWordW.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayTTSwVoiceAndRecognizeWordW")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayTTSwVoiceAndRecognizeWordW(
                 [MarshalAs(UnmanagedType.LPStr)] string GrammerFile,
                 int chdev,
                 [MarshalAs(UnmanagedType.LPWStr)] string ttsstr,
                 [MarshalAs(UnmanagedType.LPStr)] string digmask,
                 int ClearDigitBuffer,
                 int EnableBargeIn,
                 int Timeout,
                 [MarshalAs(UnmanagedType.LPStr)] string error_file,
                 StringBuilder RecognizedWord, ref int Score,
                 [MarshalAs(UnmanagedType.LPStr)] string szVoice);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayTTSAndRecognizeWord.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayTTSAndRecognizeWord")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayTTSAndRecognizeWord(
                   [MarshalAs(UnmanagedType.LPStr)] string GrammerFile,
                   int chdev,
                   [MarshalAs(UnmanagedType.LPStr)] string ttsstr,
                   [MarshalAs(UnmanagedType.LPStr)] string digmask,
                   int ClearDigitBuffer,
                   int EnableBargeIn,
                   int Timeout,
                   [MarshalAs(UnmanagedType.LPStr)] string error_file,
                   StringBuilder RecognizedWord, ref int Score);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayTTSAndRecognizeWord.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayTTSAndRecognizeWordW")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayTTSAndRecognizeWordW(
                   [MarshalAs(UnmanagedType.LPStr)] string GrammerFile,
                   int chdev,
                   [MarshalAs(UnmanagedType.LPWStr)] string ttsstr,
                   [MarshalAs(UnmanagedType.LPStr)] string digmask,
                   int ClearDigitBuffer,
                   int EnableBargeIn,
                   int Timeout,
                   [MarshalAs(UnmanagedType.LPStr)] string error_file,
                   StringBuilder RecognizedWord, ref int Score);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayWithCSP.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayWithCSP")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayWithCSP(int chdev,
                Source source,
                VoiceFormat voice_format,
                [MarshalAs(UnmanagedType.LPStr)] string FileName,
                int Fhandle,
                [MarshalAs(UnmanagedType.LPStr)] string prompt_to_play,
                [MarshalAs(UnmanagedType.LPStr)] string digmask,
                int ClearDigitBuffer,
                [MarshalAs(UnmanagedType.LPStr)] string cspFileName,
                int MaxTime,
                int MaxSilence,
                ref int bytes_recorded,
                [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayToPotentialMachine.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayToPotentialMachine")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayToPotentialMachine(int chdev,
                Source source,
                VoiceFormat voice_format,
                [MarshalAs(UnmanagedType.LPStr)] string FileName,
                int Fhandle,
                [MarshalAs(UnmanagedType.LPStr)] string prompt_to_play,
                [MarshalAs(UnmanagedType.LPStr)] string digmask,
                int ClearDigitBuffer,
                [MarshalAs(UnmanagedType.LPStr)] string error_file,
                int bargeInKillTime);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetBytesPlayed.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetBytesPlayed")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetBytesPlayed(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetDialOption.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetDialOption")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetDialOption([MarshalAs(UnmanagedType.LPStr)] string dialoption);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetLastCauseValue.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetLastCauseValue")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetLastCauseValue(int chdev, StringBuilder message);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetGlobalTone.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetGlobalTone")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetGlobalTone(int toneId,
               int freq1,
               int freq1dev,
               int freq2,
               int freq2dev,
               int ontime,
               int ontimedev,
               int offtime,
               int offtimedev,
               int repeating,
               int trailEdge
               );

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetToneDigit.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetToneDigit")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetToneDigit(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIIsToneComplete.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIIsToneComplete")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIIsToneComplete(int chdev, int toneId);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTICallTime.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTICallTime")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTICallTime(int dev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIAppendToWave.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIAppendToWave")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIAppendToWave([MarshalAs(UnmanagedType.LPStr)] string fileToAppendTo,
                [MarshalAs(UnmanagedType.LPStr)] string fileToAppend);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayTTS.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayTTS")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayTTS(int chdev, [MarshalAs(UnmanagedType.LPStr)] string str,
              [MarshalAs(UnmanagedType.LPStr)] string TermDigits, int ClearDigitBuffer,
               [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIFileTTS.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIFileTTS")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIFileTTS([MarshalAs(UnmanagedType.LPStr)] string str,
                [MarshalAs(UnmanagedType.LPStr)] string outputFile,
                 [MarshalAs(UnmanagedType.LPStr)] string voice);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIFileTTSW.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIFileTTSW")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIFileTTSW([MarshalAs(UnmanagedType.LPWStr)] string str, [MarshalAs(UnmanagedType.LPStr)] string outputFile, [MarshalAs(UnmanagedType.LPStr)] string voice);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISendEmail.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISendEmail")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISendEmail([MarshalAs(UnmanagedType.LPStr)] string to,
                [MarshalAs(UnmanagedType.LPStr)] string from,
                [MarshalAs(UnmanagedType.LPStr)] string sub,
                [MarshalAs(UnmanagedType.LPStr)] string msg,
                [MarshalAs(UnmanagedType.LPStr)] string attachment,
                [MarshalAs(UnmanagedType.LPStr)] string mail_server);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIStart.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIStart")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIStart([MarshalAs(UnmanagedType.LPStr)] string logfile_name,
                int screen_flag,
                [MarshalAs(UnmanagedType.LPStr)] string path_to_deadairfiles,
                int DoSetChannelState);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIStop.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIStop")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIStop();

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTICheckLicense.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTICheckLicense")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTICheckLicense();

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIOpenVoicePort.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIOpenVoicePort")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIOpenVoicePort([MarshalAs(UnmanagedType.LPStr)] string portname,
                int board,
                int perfectcall);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTICloseVoicePort.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTICloseVoicePort")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTICloseVoicePort(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetHook.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetHook")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetHook(int chdev, int iHook);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetHookEx.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetHookEx")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetHookEx(int chdev,
                int iHook,
                int causeCode);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlay.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlay")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlay(int chdev,
                Source source,
                VoiceFormat voice_format,
                [MarshalAs(UnmanagedType.LPStr)] string FileName,
                int Fhandle,
                [MarshalAs(UnmanagedType.LPStr)] string prompt_to_play,
                [MarshalAs(UnmanagedType.LPStr)] string digmask,
                int ClearDigitBuffer,
                [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlay.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlay")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlay(int chdev,
                Source source,
                VoiceFormat voice_format,
                IntPtr buffer,
                int Fhandle,
                [MarshalAs(UnmanagedType.LPStr)] string prompt_to_play,
                [MarshalAs(UnmanagedType.LPStr)] string digmask,
                int ClearDigitBuffer,
                [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIWaitForRing.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIWaitForRing")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIWaitForRing(int chdev,
                int NumRings,
                int Timeout);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetDigits.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetDigits")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIGetDigits(int chdev,
                int MaxDigits,
                int MaxTime,
                int IDDTimeout,
                [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
                StringBuilder buffer,
                int ClearDigitBuffer);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIDigitBufferCount.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIDigitBufferCount")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIDigitBufferCount(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIRecord.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIRecord")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIRecord(int chdev,
                Source source,
                VoiceFormat voice_format,
                [MarshalAs(UnmanagedType.LPStr)] string FileName,
                int Fhandle,
                int prompt,
                int MaxTime,
                int MaxSilence,
                [MarshalAs(UnmanagedType.LPStr)] string digmask,
                int ClearDigitBuffer,
                int beep,
                [MarshalAs(UnmanagedType.LPStr)] string error_file,
                ref int bytes_recorded,
                ref int talk_time);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIRecord.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIRecord")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIRecord(int chdev,
                Source source,
                VoiceFormat voice_format,
                IntPtr buffer,
                int Fhandle,
                int prompt,
                int MaxTime,
                int MaxSilence,
                [MarshalAs(UnmanagedType.LPStr)] string digmask,
                int ClearDigitBuffer,
                int beep,
                [MarshalAs(UnmanagedType.LPStr)] string error_file,
                ref int bytes_recorded,
                ref int talk_time);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayError.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayError")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayError(int chdev,
                [MarshalAs(UnmanagedType.LPStr)] string system_error_file,
                VoiceFormat voice_format);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayNumber.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayNumber")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayNumber(int chdev,
                Source source,
                VoiceFormat voice_format,
                [MarshalAs(UnmanagedType.LPStr)] string MemPtr,
                int Fhandle,
                [MarshalAs(UnmanagedType.LPStr)] string str,
                [MarshalAs(UnmanagedType.LPStr)] string format_spoken,
                [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
                int ClearDigitBuffer,
                [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayNumber.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayNumber")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayNumber(int chdev,
               Source source,
               VoiceFormat voice_format,
               IntPtr buffer,
               int Fhandle,
               [MarshalAs(UnmanagedType.LPStr)] string str,
               [MarshalAs(UnmanagedType.LPStr)] string format_spoken,
               [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
               int ClearDigitBuffer,
               [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayOrdinal.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayOrdinal")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayOrdinal(int chdev,
                Source source,
                VoiceFormat voice_format,
                [MarshalAs(UnmanagedType.LPStr)] string MemPtr,
                int Fhandle,
                [MarshalAs(UnmanagedType.LPStr)] string str,
                [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
                int ClearDigitBuffer,
                [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayOrdinal.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayOrdinal")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayOrdinal(int chdev,
               Source source,
               VoiceFormat voice_format,
               IntPtr buffer,
               int Fhandle,
               [MarshalAs(UnmanagedType.LPStr)] string str,
               [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
               int ClearDigitBuffer,
               [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayDate.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayDate")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayDate(int chdev,
                Source source,
                VoiceFormat voice_format,
                [MarshalAs(UnmanagedType.LPStr)] string MemPtr,
                int Fhandle,
                [MarshalAs(UnmanagedType.LPStr)] string str,
                [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
                int ClearDigitBuffer,
                [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayDate.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayDate")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayDate(int chdev,
               Source source,
               VoiceFormat voice_format,
               IntPtr MemPtr,
               int Fhandle,
               [MarshalAs(UnmanagedType.LPStr)] string str,
               [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
               int ClearDigitBuffer,
               [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayTime.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayTime")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayTime(int chdev,
                Source source,
                VoiceFormat voice_format,
                [MarshalAs(UnmanagedType.LPStr)] string MemPtr,
                int Fhandle,
                [MarshalAs(UnmanagedType.LPStr)] string str,
                [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
                int ClearDigitBuffer,
                [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayTime.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayTime")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayTime(int chdev,
               Source source,
               VoiceFormat voice_format,
               IntPtr buffer,
               int Fhandle,
               [MarshalAs(UnmanagedType.LPStr)] string str,
               [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
               int ClearDigitBuffer,
               [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayChars.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayChars")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayChars(int chdev,
                Source source,
                VoiceFormat voice_format,
                [MarshalAs(UnmanagedType.LPStr)] string MemPtr,
                int Fhandle,
                [MarshalAs(UnmanagedType.LPStr)] string str,
                [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
                int ClearDigitBuffer,
                [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayChars.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayChars")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayChars(int chdev,
               Source source,
               VoiceFormat voice_format,
               IntPtr buffer,
               int Fhandle,
               [MarshalAs(UnmanagedType.LPStr)] string str,
               [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
               int ClearDigitBuffer,
               [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIDial.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIDial")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern DialResult CTIDial(int chdev,
                [MarshalAs(UnmanagedType.LPStr)] string dialstr,
                int call_progress,
                int maxtime,
                [MarshalAs(UnmanagedType.LPStr)] string originating_phone_number);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetDigType.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetDigType")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetDigType(int chdev, ushort dmask);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetVolume.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetVolume")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetVolume(int chdev, int adjsize);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetSpeed.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetSpeed")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetSpeed(int chdev, int adjsize);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIClearDigitBuffer.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIClearDigitBuffer")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIClearDigitBuffer(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayTone.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayTone")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayTone(int chdev,
                int freq1,
                int freq2,
                int amp1,
                int amp2,
                int duration,
                [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
                int ClearDigitsBuffer);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayStream.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayStream")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIPlayStream(int chdev,
                VoiceFormat voice_format,
                int StreamHandle,
                [MarshalAs(UnmanagedType.LPStr)] string digmask,
                int ClearDigitBuffer,
                [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIAllocateStream.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIAllocateStream")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIAllocateStream(int dev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIDeallocateStream.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIDeallocateStream")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIDeallocateStream(int dev, int sh);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIAddStreamBuffer.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIAddStreamBuffer")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIAddStreamBuffer(int dev,
                int sh,
                [MarshalAs(UnmanagedType.LPStr)] string buf,
                int len);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIIsStreamDone.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIIsStreamDone")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIIsStreamDone(int dev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetEndOfData.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetEndOfData")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetEndOfData(int sh);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIWaitEvent.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIWaitEvent")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIWaitEvent(int timeout,
                ref int dev,
                ref int event_type,
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder event_data);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIWaitForWink.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIWaitForWink")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIWaitForWink(int chdev,
               int Timeout);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIWaitForHangup.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIWaitForHangup")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIWaitForHangup(int chdev,
                int Timeout);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIVersion.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIVersion")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIVersion(StringBuilder str);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIWink.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIWink")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIWink(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTILastPlay.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTILastPlay")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTILastPlay(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIStopChannel.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIStopChannel")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIStopChannel(int dev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIIsHangUp.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIIsHangUp")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIIsHangUp(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIIsIsdnAnswering.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIIsIsdnAnswering")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIIsIsdnAnswering(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIOpenStation.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIOpenStation")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIOpenStation([MarshalAs(UnmanagedType.LPStr)] string portname,
                int board);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTICloseStation.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTICloseStation")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTICloseStation(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIOpenDCB.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIOpenDCB")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIOpenDCB([MarshalAs(UnmanagedType.LPStr)] string portname,
                int board);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTICloseDCB.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTICloseDCB")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTICloseDCB(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetStationHookState.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetStationHookState")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetStationHookState(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIWaitForOffhook.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIWaitForOffhook")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIWaitForOffhook(int chdev,
                int Timeout);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIRingStation.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIRingStation")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIRingStation(int chdev,
                int rings);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIZiptoneStation.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIZiptoneStation")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIZiptoneStation(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIStationVolume.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIStationVolume")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIStationVolume(int chdev, int step, int reset_flag);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetConfAttributes.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetConfAttributes")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetConfAttributes(int chdev,
                ConfChanAttr attr);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIEstConf.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIEstConf")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIEstConf(int msidev,
                int dev1,
                int dev2,
                int dev3,
                int dev4,
                ConfAttrib ConfAttrib);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIDelConf.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIDelConf")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIDelConf(int msidev,
                int confID);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIAddToConf.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIAddToConf")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIAddToConf(int msidev,
                int confID,
                int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIRemFromConf.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIRemFromConf")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIRemFromConf(int msidev,
                int confID,
                int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIEstExtCon.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIEstExtCon")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIEstExtCon(int msibrddev,
                int msidevtoextend,
                int extdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIDelExtCon.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIDelExtCon")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIDelExtCon(int msibrddev,
                int extID,
                int extdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIMonitorConf.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIMonitorConf")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIMonitorConf(int msidev,
               int confID);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIUnmonitorConf.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIUnmonitorConf")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIUnmonitorConf(int msidev,
               int confID);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIConfGetTalkers.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIConfGetTalkers")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIConfGetTalkers(int msidev,
                int confID,
                IntPtr devs);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIFileOpen.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIFileOpen")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIFileOpen([MarshalAs(UnmanagedType.LPStr)] string filep,
                FileFlags flags);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIFileClose.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIFileClose")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIFileClose(int handle);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIFileSeek.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIFileSeek")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIFileSeek(int handle,
                int offset,
                int origin);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIFileRead.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIFileRead")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIFileRead(int handle,
                StringBuilder buffer,
                [MarshalAs(UnmanagedType.U4)] int count);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIFileWrite.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIFileWrite")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIFileWrite(int handle,
                [MarshalAs(UnmanagedType.LPStr)] string buffer,
                [MarshalAs(UnmanagedType.U4)] int count);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIOpenT1Port.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIOpenT1Port")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIOpenT1Port([MarshalAs(UnmanagedType.LPStr)] string portname,
                int board);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTICloseT1Port.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTICloseT1Port")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTICloseT1Port(int chdev);

            #region ISDN
            /// <summary><see href="Content/html/CTIFUNC.HLP_CTI_ISDN_DNIS_ANI.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTI_ISDN_DNIS_ANI")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTI_ISDN_DNIS_ANI(int chdev,
                StringBuilder dnis,
                StringBuilder ani);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTI_ISDN_DNIS_ANI_EX.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTI_ISDN_DNIS_ANI_EX")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTI_ISDN_DNIS_ANI_EX(int chdev,
                StringBuilder dnis,
                StringBuilder ani,
                StringBuilder name);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTI_ISDN_Shutdown.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTI_ISDN_Shutdown")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTI_ISDN_Shutdown();

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTI_ISDN_IsConnect.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTI_ISDN_IsConnect")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTI_ISDN_IsConnect(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIOpenISDNPort.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIOpenISDNPort")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIOpenISDNPort([MarshalAs(UnmanagedType.LPStr)] string portname,
                int board);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTICloseISDNPort.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTICloseISDNPort")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTICloseISDNPort(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIOpenGCPort.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIOpenGCPort")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIOpenGCPort([MarshalAs(UnmanagedType.LPStr)] string portname,
                int board,
                [MarshalAs(UnmanagedType.LPStr)] string protocol);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTICloseGCPort.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTICloseGCPort")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTICloseGCPort(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetGCOption.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetGCOption")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetGCOption(int dev,
                int option,
                int optionValue);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTI_ISDN_Restart.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTI_ISDN_Restart")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTI_ISDN_Restart(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTI_ISDN_SetChanState.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTI_ISDN_SetChanState")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTI_ISDN_SetChanState(int chdev, int state);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIStartTrace.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIStartTrace")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIStartTrace(int chdev,
                [MarshalAs(UnmanagedType.LPStr)] string filename);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIStopTrace.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIStopTrace")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIStopTrace(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIRoute.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIRoute")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIRoute(RouteEnum route,
                int dev1,
                DevType type1,
                int dev2,
                DevType type2);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIHalfRoute.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIHalfRoute")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIHalfRoute(RouteEnum route,
                int dev1, DevType type1,
                int timeslot);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetParmInt.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetParmInt")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetParmInt(int chdev,
                uint parm,
                ref int valuep);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetParmInt.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetParmInt")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetParmInt(int chdev,
                uint parm,
                int valuep);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIClrCap.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIClrCap")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIClrCap(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetCap.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetCap")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetCap(int chdev,
                [MarshalAs(UnmanagedType.LPStr)] string fieldp,
                int value);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetCapResult.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetCapResult")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetCapResult(int chdev,
                [MarshalAs(UnmanagedType.LPStr)] string fieldp);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIInitializeFax.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIInitializeFax")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIInitializeFax(int chanstart,
               int chanend);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetFaxMode.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetFaxMode")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetFaxMode(int faxchan, int mode);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIShutdownFax.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIShutdownFax")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIShutdownFax(int chanstart,
                int chanend);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISendFax.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISendFax")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISendFax(int faxchan,
                [MarshalAs(UnmanagedType.LPStr)] string filepath,
                [MarshalAs(UnmanagedType.LPStr)] string cover,
                [MarshalAs(UnmanagedType.LPStr)] string send_csid,
                int time_to_answer,
                StringBuilder received_csid,
                ref int items_sent,
                int chdev_to_watch,
                [MarshalAs(UnmanagedType.LPStr)] string header_text);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIReceiveFax.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIReceiveFax")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIReceiveFax(int faxchan,
                [MarshalAs(UnmanagedType.LPStr)] string filepath,
                StringBuilder received_csid,
                ref int items_received,
                int chdev_to_watch);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetStatistic.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetStatistic")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetStatistic(int command,
                int chdev,
                [MarshalAs(UnmanagedType.LPStr)] string str);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIRestartBChannel.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIRestartBChannel")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIRestartBChannel(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIRestartBChannelChdev.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIRestartBChannelChdev")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIRestartBChannelChdev(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIZipAndSendLogs.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIZipAndSendLogs")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIZipAndSendLogs([MarshalAs(UnmanagedType.LPStr)] string send_to,
                [MarshalAs(UnmanagedType.LPStr)] string mail_server,
                [MarshalAs(UnmanagedType.LPStr)] string mail_from);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISendStatsReport.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISendStatsReport")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISendStatsReport(int Year,
                int Month,
                int Day,
                [MarshalAs(UnmanagedType.LPStr)] string send_to,
                int include_attachment,
                [MarshalAs(UnmanagedType.LPStr)] string mail_server,
                [MarshalAs(UnmanagedType.LPStr)] string mail_from);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIDChannelTrace.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIDChannelTrace")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIDChannelTrace(int brdnum,
                [MarshalAs(UnmanagedType.LPStr)] string send_to,
                [MarshalAs(UnmanagedType.LPStr)] string mail_server,
                [MarshalAs(UnmanagedType.LPStr)] string mail_from);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetCallBack.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetCallBack")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetCallBack(int dev,
                CallBack newcall);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetStatsCallBacks.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetStatsCallBacks")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetStatsCallBacks(int dev,
                OnDial onDial,
                OnDialComplete onDialComplete,
                OnSetHook onSethook);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetHangupCallBack.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetHangupCallBack")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetHangupCallBack(int dev,
                HangUp hangup);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetDigitCallBack.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetDigitCallBack")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetDigitCallBack(int dev,
                OnDigitEvent digitEvent);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetQosAlarmCallBack.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetQosAlarmCallBack")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetQosAlarmCallBack(OnQosAlarmEvent qosAlarmEvent);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetFaxCallBack.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetFaxCallBack")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetFaxCallBack(int dev,
                FaxCallBack faxPageBreak);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIDialE1.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIDialE1")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern DialResult CTIDialE1(int chdev,
                [MarshalAs(UnmanagedType.LPStr)] string dialstr,
                int call_progress,
                int maxtime,
                [MarshalAs(UnmanagedType.LPStr)] string originating_phone_number);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetAnalogCallerId.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetAnalogCallerId")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetAnalogCallerId(int chdev,
                 StringBuilder callerid);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIStopDial.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIStopDial")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIStopDial(int dev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTI_TBCT.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTI_TBCT")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTI_TBCT(int dev1, int dev2);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISipRefer.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISipRefer")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISipRefer(int dev1, int dev2,
                [MarshalAs(UnmanagedType.LPStr)] string ipAddress,
                [MarshalAs(UnmanagedType.LPStr)] string szPhoneNumber);


            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISipReinvite.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISipReinvite")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISipReinvite(int dev1,
                [MarshalAs(UnmanagedType.LPStr)] string newcodec,
            [MarshalAs(UnmanagedType.LPStr)] string address,
            uint port,
            int releaseMedia,
            [MarshalAs(UnmanagedType.LPStr)] string targetSDP);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetSipStats.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetSipStats")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetSipStats(int dev1,
                 [MarshalAs(UnmanagedType.LPStr)] StringBuilder codec,
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder address,
                ref uint port,
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder sdp);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISipHeadersClear.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISipHeadersClear")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISipHeadersClear(int dev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISipHeadersAdd.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISipHeadersAdd")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISipHeadersAdd(int dev,
                [MarshalAs(UnmanagedType.LPStr)] string szHeader);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetIncomingSipHeader.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetIncomingSipHeader")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetIncomingSipHeader(int dev,
                [MarshalAs(UnmanagedType.LPStr)] StringBuilder szHeader);
            #endregion

            #region Spanish strude
            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayNumberSpanish.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayNumberSpanish")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayNumberSpanish(int chdev,
                Source source,
                VoiceFormat voice_format,
                [MarshalAs(UnmanagedType.LPStr)] string MemPtr,
                int Fhandle,
                [MarshalAs(UnmanagedType.LPStr)] string str,
                [MarshalAs(UnmanagedType.LPStr)] string format_spoken,
                [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
                int ClearDigitBuffer,
                [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayNumberSpanish.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayNumberSpanish")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayNumberSpanish(int chdev,
               Source source,
               VoiceFormat voice_format,
               IntPtr buffer,
               int Fhandle,
               [MarshalAs(UnmanagedType.LPStr)] string str,
               [MarshalAs(UnmanagedType.LPStr)] string format_spoken,
               [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
               int ClearDigitBuffer,
               [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayDateSpanish.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayDateSpanish")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayDateSpanish(int chdev,
                Source source,
                VoiceFormat voice_format,
                [MarshalAs(UnmanagedType.LPStr)] string MemPtr,
                int Fhandle,
                [MarshalAs(UnmanagedType.LPStr)] string str,
                [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
                int ClearDigitBuffer,
                [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayDateSpanish.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayDateSpanish")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayDateSpanish(int chdev,
               Source source,
               VoiceFormat voice_format,
               IntPtr buffer,
               int Fhandle,
               [MarshalAs(UnmanagedType.LPStr)] string str,
               [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
               int ClearDigitBuffer,
               [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayTimeSpanish.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayTimeSpanish")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayTimeSpanish(int chdev,
                Source source,
                VoiceFormat voice_format,
                [MarshalAs(UnmanagedType.LPStr)] string MemPtr,
                int Fhandle,
                [MarshalAs(UnmanagedType.LPStr)] string str,
                [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
                int ClearDigitBuffer,
                [MarshalAs(UnmanagedType.LPStr)] string error_file);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIPlayTimeSpanish.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIPlayTimeSpanish")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern TermCode CTIPlayTimeSpanish(int chdev,
               Source source,
               VoiceFormat voice_format,
               IntPtr buffer,
               int Fhandle,
               [MarshalAs(UnmanagedType.LPStr)] string str,
               [MarshalAs(UnmanagedType.LPStr)] string TermDigits,
               int ClearDigitBuffer,
               [MarshalAs(UnmanagedType.LPStr)] string error_file);
            #endregion

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIRegisterIPMediaChannelIvl.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIRegisterIPMediaChannelIvl")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern int CTIRegisterIPMediaChannelIvl(int serverId,
                int portId,
                [MarshalAs(UnmanagedType.LPStr)] string mediaHost,
                int mediaPort);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetIPMCIvlCallback.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetIPMCIvlCallback")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            internal static extern int CTISetIPMCIvlCallback(IPMCIVLCB ipmcivlcb);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetCrn.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetCrn")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetCrn(int chdev);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetLineDev.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetLineDev")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetLineDev(int dev);





            /// <summary><see href="Content/html/CTIFUNC.HLP_CTISetCapOverride.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTISetCapOverride")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTISetCapOverride(int chdev, ref DxCap newCap);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIGetCap.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIGetCap")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIGetCap(int chdev, ref DxCap newCap);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIStartTDDDetection.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIStartTDDDetection")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIStartTDDDetection(int chdev, int voice_format);

            /// <summary><see href="Content/html/CTIFUNC.HLP_CTIStopTDDDetection.htm"/></summary>
            [DllImport("cti32.dll", EntryPoint = "CTIStopTDDDetection")]
            [System.Security.SuppressUnmanagedCodeSecurity]
            private static extern int CTIStopTDDDetection(int chdev);

            #endregion  
        }
}
