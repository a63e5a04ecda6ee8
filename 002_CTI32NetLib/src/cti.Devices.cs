using System;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;

namespace CTI32NetLib
{	
	/// <summary>
	/// Provides .NET access to the cti32.dll 32 bit Dialogic functions.
	/// </summary>
	public partial class cti
	{	
		/// <summary>
		/// Dials the the destination number. Only works with line devices. 
		/// Handles synchronous / Asynchronous dialing modes and error /
		/// exception handling.
		/// </summary>
		/// <param name="chdev">Device handle - Line device to use.</param>
		/// <param name="dialstr">String to dial.</param>
		/// <param name="call_progress">C onfiguration mask for call progress 
		/// detection.</param>
		/// <param name="maxtime">Maximum time to wait on the attempt (used to 
		/// control the function's termination).</param>
		/// <param name="originating_phone_number">Calling party information.</param>
		/// <returns>Synchronous Dial - CR_CNCT if connected, CR_ERROR if error.\n 
		/// Asynchronous Dial - CR_CNCT if connected, CR_ERROR if error, and 
		/// CR_CEPT if set for CPN detection.</returns>
		public static DialResult DialE1(int chdev, string dialstr,
			int call_progress, int maxtime, string originating_phone_number)
		{
            // The HmpElements branch only logs and returns CR_ERROR. It never throws, even when
            // throwExceptions is set, so callers must check the result themselves.
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::DialE1 Not Implemented in HmpElements - Returning Error");
                return DialResult.CR_ERROR;
            }
            else
            {
                // Dialing goes to the native driver. Only CR_ERROR and CR_FAIL count as failures.
                // CR_CNCT, CR_CEPT and the other results go back to the caller untouched.
                DialResult retval = CTIDialE1(chdev, dialstr, call_progress, maxtime, originating_phone_number);
                // Both failure results raise the same "Dial" exception, so a handler cannot tell
                // an error from a failed attempt by the message alone.
                if (retval == DialResult.CR_ERROR && throwExceptions)
                    throw new CTIException("Dial");
                if (retval == DialResult.CR_FAIL && throwExceptions)
                    throw new CTIException("Dial");

                return retval;
            }

		}
        
		/// <summary>
		/// A Digit mask specifies which types of digit events the application 
		/// wants to receive. By default, the board will send all digit event 
		/// messages. This function enables the application to specify which 
		/// digit event messages to receive.
		/// </summary>
		/// <param name="chdev">handle to the resource (channel device)</param>
		/// <param name="dmask">digit mask</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int SetDigType(int chdev, int dmask)
		{
            // Like every unimplemented HmpElements path in this class, this logs and returns -1
            // without throwing, whatever throwExceptions is set to.
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::SetDigType Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // The mask is narrowed to 16 bits before the native call, so bits above 0xFFFF are
                // dropped. For example, 0x10001 arrives as 1.
                int retval = CTISetDigType(chdev, (ushort)dmask);
                // Any nonzero result counts as failure here, not just -1.
                if (retval != 0 && throwExceptions)
                    throw new CTIException("SetDigType");
                return retval;
            }
		}
        
		/// <summary>
		/// Increases or decreases volume levels of play and record data as it is 
		/// being produced. SR_VOLUMEID should be specified to make this function work. 
		/// The old sr_setparm function will still work, but this function should be 
		/// used instead.
		/// </summary>
		/// <param name="chdev">Device handle - any device handle.</param>
		/// <param name="adjsize">Volume increment (size) to adjust the voice data --
		/// -16 to 16 .</param>
		/// <returns>0 on success, -1 on failure</returns>
		public static int SetVolume(int chdev, int adjsize)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::SetVolume Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // The native result is returned as is. No exception is raised on failure, even
                // when throwExceptions is set.
                int retval = 0;
                retval = CTISetVolume(chdev, adjsize);
                return retval;
            }
		}
        
		/// <summary>
		/// Increases or decreases speed level of play and record data as it is 
		/// being produced. SR_SPEEDID should be specified to make this function work. 
		/// The old sr_setparm function will still work, but this function should be 
		/// used instead.
		/// </summary>
		/// <param name="chdev">Device handle - any device handle.</param>
		/// <param name="adjsize">Speed increment (size) to adjust the voice data --
		/// -16 to 16 .</param>
		/// <returns>0 on success, -1 on failure</returns>
		public static int SetSpeed(int chdev, int adjsize)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::SetSpeed Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // As with SetVolume, failures are only reported through the return value.
                int retval = CTISetSpeed(chdev, adjsize);
                return retval;
            }
		}
	        
		/// <summary>
		/// Clears the buffer that stores all the digits received by the physical channel.
		/// </summary>
		/// <param name="chdev">Device Handle - any device handle.</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int ClearDigitBuffer(int chdev)
		{
            // Starts as -1 so that failure is the value if neither branch assigns it. Both
            // branches always assign it.
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.ClearDigitBuffer(chdev);
            }
            else
            {
                retval = CTIClearDigitBuffer(chdev);
            }
            // This check covers both libraries, so a nonzero result from either the HmpElements or
            // the native call throws.
            if (retval != 0 && throwExceptions)
                throw new CTIException("ClearDigitBuffer");
            return retval;
		}
        
		/// <summary>
		/// Generate dual-frequency tone (note for E1 cards).
		/// </summary>
		/// <param name="chdev">Device handle - any device handle.</param>
		/// <param name="freq1">frequency 1 </param>
		/// <param name="freq2">frequency 2</param>
		/// <param name="amp1">amplitude 1 </param>
		/// <param name="amp2">amplitude 2</param>
		/// <param name="duration">duration of the tone</param>
		/// <param name="TermDigits">digits that terminate the tone</param>
		/// <param name="ClearDigitsBuffer">clear existing digits in the buffer</param>
		/// <returns>TM_MAXDTMF,TM_MAXTIME,TM_DIGIT,TM_ERROR,TM_LCOFF</returns>
		public static TermCode PlayTone(int chdev, int freq1, int freq2, int amp1,
			int amp2,int duration, string TermDigits, int ClearDigitsBuffer)
		{
            // Both libraries report through the same TermCode values, so the checks below apply to
            // either branch.
            TermCode retval = TermCode.TM_ERROR;

            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.PlayTone(chdev, freq1, freq2, amp1, amp2, duration, TermDigits, ClearDigitsBuffer);
            }
            else
            {
                retval = CTIPlayTone(chdev, freq1, freq2, amp1, amp2, duration, TermDigits, ClearDigitsBuffer);
            }
            // TM_ERROR and TM_LCOFF are governed by separate flags. An error throws CTIException
            // only under throwExceptions. A loop-current drop throws HangupException only under
            // throwHangUp.
            if (retval == TermCode.TM_ERROR && throwExceptions)
                throw new CTIException("PlayTone");
            // Any other termination, such as TM_DIGIT or TM_MAXTIME, is returned for the caller to
            // inspect.
            if (retval == TermCode.TM_LCOFF && throwHangUp)
                throw new HangupException("PlayTone");
            return retval;
		}
        
		/// <summary>
		/// Plays back voice that is either stored on a device or created in a memory 
		/// buffer. Call sr_allocstream to obtain a stream handle. Call sr_addstreambuf
		/// to associate data with the stream. Synchronous and asynchronous playback 
		/// modes are supported. Call sr_waitevt to retrieve asynchronous events.
		/// </summary>
		/// <param name="chdev">device handle</param>
		/// <param name="voice_format">indicates the type of encoding used for the 
		/// waveform</param>
		/// <param name="StreamHandle">Vox stream to play</param>
		/// <param name="digmask">terminating valid digits to interrupt play</param>
		/// <param name="ClearDigitBuffer">clear existing digits in the buffer</param>
		/// <param name="error_file">opened file handle; error file</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int PlayStream(int chdev, VoiceFormat voice_format,
			int StreamHandle, string digmask, int ClearDigitBuffer, string error_file)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::PlayStream Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Any nonzero result counts as failure.
                int retval = CTIPlayStream(chdev, voice_format, StreamHandle, digmask, ClearDigitBuffer, error_file);
                if (retval != 0 && throwExceptions)
                    throw new CTIException("PlayStream");
                return retval;
            }
		}
        
		/// <summary>
		/// Obtains a stream handle to manage play or record of data through the stream 
		/// handle functions. Use sr_addstreambuf to associate vox data (linear or 
		/// compressed) with the stream handle.
		/// </summary>
		/// <param name="dev">device handle</param>
		/// <returns>A stream handle, --1 on failure</returns>
		public static int AllocateStream(int dev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::AllocateStream Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Only -1 means failure here, because any other value is a stream handle that the
                // caller must later pass to DeallocateStream.
                int retval = CTIAllocateStream(dev);
                if (retval == -1 && throwExceptions)
                    throw new CTIException("AllocateStream");
                return retval;
            }
		}
        
		/// <summary>
		/// Deallocates a stream handle allocated by sr_allocstream
		/// </summary>
		/// <param name="dev">device handle</param>
		/// <param name="sh">stream handle </param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int DeallocateStream(int dev, int sh)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::DeallocateStream Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // The result is not checked, so a failed deallocation never throws.
                int retval = CTIDeallocateStream(dev, sh);
                return retval;
            }
		}
        
		/// <summary>
		/// Associates a memory buffer with a stream handle.
		/// </summary>
		/// <param name="dev">device handle</param>
		/// <param name="sh">stream handle</param>
		/// <param name="buf">buffer to attach to the stream</param>
		/// <param name="len">length, in bytes, of the memory buffer</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int AddStreamBuffer(int dev, int sh, string buf, int len)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::AddStreamBuffer Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Only -1 is treated as failure for the buffer attach.
                int retval = CTIAddStreamBuffer(dev, sh, buf, len);
                if (retval == -1 && throwExceptions)
                    throw new CTIException("AddStreamBuffer");
                return retval;
            }
		}
        
		/// <summary>
		/// Determines if a stream is still processing, or if playback or record has 
		/// completed. Call sr_is_stream_done to determine when playback has completed
		/// before calling sr_deallocatestream to deallocate resource for the stream. 
		/// For recordings, the application must store the current save position before 
		/// calling sr_deallocatestream
		/// </summary>
		/// <param name="dev">Handle to either voice channel or MSI device</param>
		/// <returns>SR_STREAMING - Playback or record is still in progress. SR_IDLE - 
		/// Playback or record has completed.</returns>
		public static int IsStreamDone(int dev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::IsStreamDone Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Results other than -1 and 8 are stream states returned to the caller.
                int retval = CTIIsStreamDone(dev);
                if (retval == -1 && throwExceptions)
                    throw new CTIException("IsStreamDone");
                // A result of 8 is treated as a hangup. It raises HangupException under
                // throwHangUp instead of being returned as a stream state.
                if (retval == (int)TermCode.TM_LCOFF && throwHangUp)
                    throw new HangupException("IsStreamDone");
                return retval;
            }
		}
        
        
		/// <summary>
		/// Notifies the Voice library that no more data will be added to the specified 
		/// stream (sh). Call this function to indicate end of data for data playback 
		/// or record.
		/// </summary>
		/// <param name="sh">stream handle</param>
		/// <returns>0 on success, -1 on failure. </returns>
		public static int SetEndOfData(int sh)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::SetEndOfData Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Not checked against throwExceptions, so failures only appear in the return
                // value.
                int retval = CTISetEndOfData(sh);
                return retval;
            }
		}
        
		/// <summary>
		/// Waits for the occurrence of an event on any device, or on a single, specific 
		/// device (for example). If no event occurs before the current timeout, the 
		/// function returns zero. The application can specify an infinite wait by 
		/// setting the timeout parameter to EV_SYNC.
		/// </summary>
		/// <param name="timeout">number of milliseconds to wait for the event (can be 
		/// completed if EV_ASYNC or EV_SYNC is used)</param>
		/// <param name="dev">device handle returned from event detection (with a 
		/// SRL_DEVICE set by default to find any device on the context)</param>
		/// <param name="event_type">type of event that occurred. </param>
		/// <param name="event_data">data describing the event that occurred; the string
		/// passed in gives the length of the buffer the native layer fills.
		/// </param>
		/// <returns>Number of bytes of data in event_data, 0 on timeout, -1 on 
		/// failure. </returns>
		public static int WaitEvent(int timeout, ref int dev, ref int event_type, 
			ref string event_data)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::WaitEvent Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Only -1 throws under throwExceptions; a byte count or 0 is returned as it is.
                StringBuilder sb = event_data == null ? null : new StringBuilder(event_data.Length);
                int retval = CTIWaitEvent(timeout, ref dev, ref event_type, sb);
                event_data = sb == null ? null : sb.ToString();
                if (retval == -1 && throwExceptions)
                    throw new CTIException("WaitEvent");
                return retval;
            }
		}
        
		/// <summary>
		/// This function waits for a wink event on a line device.
		/// </summary>
		/// <param name="chdev">device handle</param>
		/// <param name="Timeout">maximum number of seconds to wait for a wink. EV_SYNC
		/// is for infinity, EV_ASYNC is for not waiting.</param>
		/// <returns>-1 timeout
		/// 	 0 wink detected
		/// 	-1 error, use ATDV_LASTERR to determine cause</returns>
		public static int WaitForWink(int chdev, int Timeout)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::WaitForWink Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Both timeout and error come back as -1, so the caller cannot tell them apart
                // from the return value alone.
                int retval = CTIWaitForWink(chdev, Timeout);
                return retval;
            }
		}
        
		/// <summary>
		/// This function waits for a hangup, and for the line to change back to 
		/// the idle state.
		/// </summary>
		/// <param name="chdev">device handle</param>
		/// <param name="Timeout">maximum number of seconds to wait for a hang up. 
		/// EV_SYNC is for infinity, EV_ASYNC is for not waiting.</param>
		/// <returns>-1  timeout
		/// 	 0  local hang
		/// 	 8  remote hang
		/// 	-1  error, use ATDV_LASTERR to determine cause</returns>
		public static int WaitForHangup(int chdev, int Timeout)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::WaitForHangup Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // The 0 and 8 results tell a local hang-up from a remote one. Neither is treated
                // as an exception.
                int retval = CTIWaitForHangup(chdev, Timeout);
                return retval;
            }
		}
        
		/// <summary>
		/// Returns debug version level of the bios.dll
		/// </summary>
		/// <returns>
		/// 11-char ASCII buffer and a NULL terminator. Summary of fields is given 
		/// 	below:
		/// 
		/// 	FIELD   DESCRIPTION 
		/// 	FF  	Four-character product line
		/// 	RR  	2-character major revision
		/// 	SS  	Software load type (can be IF-international feature, DE-debug, 
		/// 			HO-hotfix, or PR-production)
		/// 	NNNN    4-digit numeric build number
		/// </returns>
		public static string Version()
		{
            if (Library == Library.HmpElements)
            {
                // The HmpElements branch returns whatever HmpInterface reports. It does not go
                // through the status check used below.
                return HmpInterface.Version();
            }
            else
            {
                // Capacity 50 leaves room for the 11-character version text and its terminator
                // that the native call writes.
                StringBuilder Buffer = new StringBuilder(50);
                int retval = CTIVersion(Buffer);

                // Any nonzero status gives null, so callers must handle a null version string.
                if (retval != 0)
                    return null;
                else
                    return Buffer.ToString();
            }
      
		}
        
		/// <summary>
		/// Provides a long wink, for user-to-network signaling by means of E & M
		/// signaling
		/// </summary>
		/// <param name="chdev">Open device handle - valid device handle.</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int Wink(int chdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::Wink Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Not checked against throwExceptions.
                int retval = CTIWink(chdev);
                return retval;
            }
		}
        
        
		/// <summary>
		/// LastPlay() is a monitoring utility that is used to test the RLT (Robbed Bit 
		/// Message) functionality betweem a switch and integrated sets of voice chanels.
		/// The switch's RBM transmits charecters, such as the cummulative number of 
		/// 12,000 unit (used in phone charge calculations), that are heard playing over
		/// E1,T1,etc. Those charecters are being monitored by using the LastPlay function.
		/// </summary>
		/// <param name="chdev">Open device handle - valid device handle.</param>
		/// <returns>A digit 0-9 or 0 for Timeout.</returns>
		public static int LastPlay(int chdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::LastPlay Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Returns the native digit or timeout value unchanged.
                int retval = CTILastPlay(chdev);
                return retval;
            }
		}
        
		/// <summary>
		/// Stops all asynchronous activity on a channel.
		/// </summary>
		/// <param name="dev">Open device handle - valid device handle.</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int StopChannel(int dev)
		{
            // Starts as -1 so that failure is the value if neither branch assigns it. Both
            // branches always assign it.
            int retval = -1;

            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.StopChannel(dev);
            }
            else
            {
                retval = CTIStopChannel(dev);
            }
            // Applies to both libraries. Any nonzero stop result throws under throwExceptions.
            if (retval != 0 && throwExceptions)
                throw new CTIException("StopChannel");
            return retval;
		}
        
		/// <summary>
		/// IsHangUp() is used to detect a hang up related to all the CT Bus interfaces
		/// devices; Analog, E1/T1/J1, BRI etc.
		/// </summary>
		/// <param name="chdev">Open device handle - valid device handle.</param>
		/// <returns>-1 Unknown event, use ATDV_LASTERR() to get further information.
		/// 0  No hang up
		/// SRL_DEVICE  Remote hang up or 1 for local hang up.</returns>
		public static int IsHangUp(int chdev)
		{
            // Starts as -1 so that failure is the value if neither branch assigns it. Both
            // branches always assign it.
            int retval = -1;

            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.IsHangUp(chdev);
            }
            else
            {
                retval = CTIIsHangUp(chdev);
            }

            // Only -1 throws. 0 and the hang-up values are normal results that the caller branches
            // on.
            if (retval == -1 && throwExceptions)
                throw new CTIException("IsHangUp");

            return retval;
		}
        
		/// <summary>
		/// IsIsdnAnswering is used to detect an Answer event, currently used for DPNSS,
        /// ISDN BRI and ISDN E1 
		/// </summary>
		/// <param name="chdev">Open device handle - valid device handle.</param>
		/// <returns>-1 for command failure, use ATDV_LASTERR() to get further information.
		/// 0  No Answer event
		/// SRL_DEVICE </returns>
		public static int IsIsdnAnswering(int chdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::IsIsdnAnswering Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                int retval = -1;
                retval = CTIIsIsdnAnswering(chdev);

                // Only -1 is a command failure. 0 and the answer value are returned for the caller
                // to test.
                if (retval == -1 && throwExceptions)
                    throw new CTIException("IsIsdnAnswering");

                return retval;
            }
		}
        
		/// <summary>
		/// Same as OpenDCB - OpenStation is only used with analog type boards. 
		/// IMPORTANT! You must OpenStation, not OpenDCB, on analog.
		/// </summary>
		/// <param name="portname">board handle</param>
		/// <param name="board">device entry number</param>
		/// <returns>0 on success, non-zero on failure.</returns>
		public static int OpenStation(string portname, int board)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::OpenStation Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Only -1 throws, although the documented failure is any nonzero value. Other
                // nonzero results come back without an exception.
                int retval = CTIOpenStation(portname, board);
                if (retval == -1 && throwExceptions)
                    throw new CTIException("OpenStation");
                return retval;
            }
		}
        
		/// <summary>
		/// Same as CloseDCB - CloseStation is only used with analog type boards. 
		/// IMPORTANT! You must CloseStation, not CloseDCB, on analog.
		/// </summary>
		/// <param name="chdev">device handle</param>
		/// <returns>0 on success, non-zero on failure.</returns>
		public static int CloseStation(int chdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::CloseStation Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                int retval = CTICloseStation(chdev);
                // Any nonzero close result throws under throwExceptions.
                if (retval != 0 && throwExceptions)
                    throw new CTIException("CloseStation");
                return retval;
            }
		}
        
		/// <summary>
		/// Initializes a resource (analog voice or digital network interface), 
		/// and allocates common resources exclusively for the requested device.
		/// </summary>
		/// <param name="portname">board name</param>
		/// <param name="board">device entry number</param>
		/// <returns>The board's handle on success, -1 on failure.</returns>
		public static int OpenDCB(string portname, int board)
		{
            // Starts as -1 so that failure is the value if neither branch assigns it. Both
            // branches always assign it.
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.OpenDCB(portname, board);
            }
            else
            {
                retval = CTIOpenDCB(portname, board);
            }
            // Only the failure value from either library throws under throwExceptions.
            if (retval == -1 && throwExceptions)
                throw new CTIException("OpenDCB");
            return retval;
            
		}
        
		/// <summary>
		/// Closes all devices on a board and then deallocates any board resources.
		/// </summary>
		/// <param name="chdev">device handle (E1/T1/analog device)</param>
		/// <returns>0 on success, non-zero on failure. </returns>
		public static int CloseDCB(int chdev)
		{
            // Starts as -1 so that failure is the value if neither branch assigns it. Both
            // branches always assign it.
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.CloseDCB(chdev);
            }
            else
            {
                retval = CTICloseDCB(chdev);
            }
            // Only -1 throws here, so other nonzero close results are returned without an
            // exception.
            if (retval == -1 && throwExceptions)
                throw new CTIException("CloseDCB");
            return retval;
		}
        
		/// <summary>
		/// Gets the hook state (ONHOOK or OFFHOOK) of an analog port.
		/// </summary>
		/// <param name="chdev">Open device handle - valid device handle.</param>
		/// <returns>ONHOOK, OFFHOOK, UNKNOWN State.</returns>
		public static int GetStationHookState(int chdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::GetStationHookState Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Only -1 is failure. The hook-state values pass through to the caller.
                int retval = CTIGetStationHookState(chdev);
                if (retval == -1 && throwExceptions)
                    throw new CTIException("GetStationHookState");
                return retval;
            }
		}
        
		/// <summary>
		/// This function waits for the receiver of a channel attached to an analog 
		/// station to go offhook.
		/// </summary>
		/// <param name="chdev">Opened device handle - valid device handle.</param>
		/// <param name="Timeout">Number of seconds to wait for an offhook (sync, async)</param>
		/// <returns>TIMEOUT or 0 or -1.</returns>
		public static int WaitForOffhook(int chdev, int Timeout)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::WaitForOffhook Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // The timeout and error results are returned unchecked.
                int retval = CTIWaitForOffhook(chdev, Timeout);
                return retval;
            }
		}
        
		/// <summary>
		/// Rings an analog channel.
		/// </summary>
		/// <param name="chdev">Open device handle - valid device handle.</param>
		/// <param name="rings">maximum number of rings to ring the telephone before 
		/// giving a yellow-cord caller an audible (message can be recorded) noise 
		/// or a red-cord/blind ring.</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int RingStation(int chdev, int rings)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::RingStation Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Only -1 throws.
                int retval = CTIRingStation(chdev, rings);
                if (retval == -1 && throwExceptions)
                    throw new CTIException("RingStation");
                return retval;

            }
		}
        
        
		/// <summary>
		/// Provides an audible indication ("special information tone", per 
		/// CCITT Q.21) of an unseizable circuit.
		/// </summary>
		/// <param name="chdev">Open device handle - valid device handle.</param>
		/// <returns>0 on success, non-zero on failure.</returns>
		public static int ZiptoneStation(int chdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::ZiptoneStation Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Any nonzero result throws under throwExceptions.
                int retval = CTIZiptoneStation(chdev);
                if (retval != 0 && throwExceptions)
                    throw new CTIException("ZiptoneStation");
                return retval;
            }
		}
        
		/// <summary>
		/// This function permits ADJUSTING the volume on the headset extension port, 
		/// when implemented. Headsets usually have very limited volume control and 
		/// "automatic" gain control circuitry, whereas the telephone handset has a 
		/// fair amount of worth volume control.
		/// IMPORTANT! This function does not apply to digital station sets.
		/// </summary>
		/// <param name="chdev">Open device handle - valid device handle.</param>
		/// <param name="step">step up or back function (fine-tuning)</param>
		/// <param name="reset_flag">optional reset to defaults</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int StationVolume(int chdev, int step, int reset_flag)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::StationVolume Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Any nonzero result throws under throwExceptions.
                int retval = CTIStationVolume(chdev, step, reset_flag);
                if (retval != 0 && throwExceptions)
                    throw new CTIException("StationVolume");
                return retval;
            }
		}
        
		/// <summary>
		/// Sets the conference attributes of a channel.
		/// </summary>
		/// <param name="chdev">Open device handle - valid device handle.</param>
		/// <param name="attr">sets preferential talker on or off</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int SetConfAttributes(int chdev, ConfChanAttr attr)
		{
            // Starts as -1 so that failure is the value if neither branch assigns it. Both
            // branches always assign it.
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.SetConfAttributes(chdev, attr);

            }
            else
            {
                retval = CTISetConfAttributes(chdev, attr);
            }

            // Any nonzero result from either library throws.
            if (retval != 0 && throwExceptions)
                throw new CTIException("SetConfAttributes");

            return retval;
			
		}
        
		/// <summary>
		/// Creates a new conference and designates up to four initial conference 
		/// membersip. This function performs the same function as NCCEstConf, except 
		/// SRL device handles are used instead of IP addresses.
		/// </summary>
		/// <param name="msidev">handle to the MSI logical device</param>
		/// <param name="dev1">device handle (optional, set to zero if unused)</param>
		/// <param name="dev2">device handle (optional, set to zero if unused)</param>
		/// <param name="dev3">device handle (optional, set to zero if unused)</param>
		/// <param name="dev4">device handle (optional, set to zero if unused)</param>
		/// <param name="ConfAttrib">indicates conference member attributes </param>
		/// <returns>positive value, the confID of the established conference, -1
		/// on failure. </returns>
		public static int EstConf(int msidev,int dev1, int dev2, int dev3, int dev4,
			ConfAttrib ConfAttrib)
		{
            // Starts as -1 so that failure is the value if neither branch assigns it. Both
            // branches always assign it.
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.EstConf(msidev, dev1, dev2, dev3, dev4, ConfAttrib);
            }
            else
            {
                retval = CTIEstConf(msidev, dev1, dev2, dev3, dev4, ConfAttrib);
            }

            // Only -1 is failure, because a successful call returns a positive conference id
            // rather than 0.
            if (retval == -1 && throwExceptions)
                throw new CTIException("EstConf");
            return retval;
		}
        
		/// <summary>
		/// Obtains channel identifiers of the Voice Channels that are actively 
		/// talking on the conference.
		/// </summary>
		/// <param name="msidev">handle to the MSI logical device</param>
		/// <param name="confID">the conference identifier</param>
		/// <param name="devs">receives the device handles of the active talkers, 
		/// or null if there are none</param>
		/// <returns>0 on success.</returns>
		public static int ConfGetTalkers(int msidev, int confID, out int[] devs)
		{
            // The HmpElements branch returns its own status and fills devs itself. The result
            // conventions below apply only to the native branch.
            int retval = 0;

            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.ConfGetTalkers(msidev, confID, out devs);
                return retval;

            }
            else
            {
                // The native call writes talker handles straight into this array, so it must hold
                // the largest talker count the driver can return. Here that is 300 entries.
                int[] cdevs = new int[300];
                // Pinned so the garbage collector cannot move the array while native code writes
                // through the raw pointer.
                GCHandle pinnedData = GCHandle.Alloc(cdevs, GCHandleType.Pinned);
                try
                {
                    IntPtr pdat = pinnedData.AddrOfPinnedObject();
                    retval = CTIConfGetTalkers(msidev, confID, pdat);
                }
                finally
                {
                    // Freed in finally so the pin is released even if the native call throws.
                    // Otherwise the array would stay fixed in memory.
                    pinnedData.Free();
                }
                // The native result is the number of talkers written. A count of 0 gives a null
                // array rather than an empty one, so callers must null-check devs.
                // A failure (-1) gives a null array too, and is returned.
                if (retval <= 0)
                {
                    devs = null;
                    return retval;
                }
                else
                {
                    // Only the first retval entries are copied, at most the 300 the buffer holds.
                    // For example, a result of 3 yields a three-element array taken from
                    // cdevs[0..2]. The method then reports 0.
                    devs = new int[Math.Min(retval, cdevs.Length)];
                    Array.Copy(cdevs, devs, devs.Length);
                    return 0;
                }
            }
		}
        
		/// <summary>
		/// Deallocates all memory associated with the conference, and automatically 
		/// dekeys conference members before deallocating the actual device.
		/// </summary>
		/// <param name="msidev">handle to the MSI logical device</param>
		/// <param name="confID">number of the conference to be deleted</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int DelConf(int msidev,int confID)
		{
            // Starts as -1 so that failure is the value if neither branch assigns it. Both
            // branches always assign it.
            int retval = -1;

            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.DelConf(msidev, confID);
            }
            else
            {
                retval = CTIDelConf(msidev, confID);
            }
            // Any nonzero result from either library throws.
            if (retval != 0 && throwExceptions)
                throw new CTIException("DelConf");
            return retval;
            
		}
        
		/// <summary>
		/// Adds a new party to an existing conference -- these parties generally have 
		/// data (as opposed to new ADDPARTIES, which are voice to anyone else). This 
		/// function can be used to add data-only members and serially- cascade 
		/// conferences.
		/// </summary>
		/// <param name="msidev">handle to the MSI logical device</param>
		/// <param name="confID">the conference identifier</param>
		/// <param name="chdev">handle to the listen channel device.</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int AddToConf(int msidev,int confID,int chdev)
		{
            int retval = -1;

            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.AddToConf(msidev, confID, chdev);
            }
            else
            {
                retval = CTIAddToConf(msidev, confID, chdev);
            }
            // Any nonzero result from either library throws.
            if (retval != 0 && throwExceptions)
                throw new CTIException("AddToConf");
            return retval;
		}
        
		/// <summary>
		/// This function disconnects the specified channel device from its 
		/// conference.
		/// </summary>
		/// <param name="msidev">handle to the MSI logical device</param>
		/// <param name="confID">the conference identifier</param>
		/// <param name="chdev">handle to the listen channel device.</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int RemFromConf(int msidev,int confID,int chdev)
		{
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.RemFromConf(msidev, confID, chdev);

            }
            else
            {
                retval = CTIRemFromConf(msidev, confID, chdev);
            }

            // Any nonzero result from either library throws.
            if (retval != 0 && throwExceptions)
                throw new CTIException("RemFromConf");

            return retval;
		}
        
		/// <summary>
		/// Establishes an extended conference between two IP addresses.
		/// </summary>
		/// <param name="msibrddev">handle to the MSI logical device</param>
		/// <param name="msidevtoextend">MSI device to extend</param>
		/// <param name="extdev">physical or logical voice, fax, or data device.</param>
		/// <returns>EXTID, which identifies the established extended conference 
		/// when passed to ECTDldExtCon., -1 on failure. </returns>
		public static int EstExtCon(int msibrddev, int msidevtoextend, int extdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::EstExtCon Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Only -1 throws, because any other value is the extended-conference id that the
                // caller later passes to DelExtCon.
                int retval = CTIEstExtCon(msibrddev, msidevtoextend, extdev);
                if (retval == -1 && throwExceptions)
                    throw new CTIException("EstExtCon");
                return retval;
            }
		}
        
		/// <summary>
		/// Deletes the extended conference.
		/// </summary>
		/// <param name="msibrddev">handle to the MSI logical device</param>
		/// <param name="extID">of established extended conference</param>
		/// <param name="extdev">EXTID returned by NCCEstExtCon</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int DelExtCon(int msibrddev,int extID, int extdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::DelExtCon Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                int retval = CTIDelExtCon(msibrddev, extID, extdev);
                // Any nonzero result throws under throwExceptions.
                if (retval != 0 && throwExceptions)
                  throw new CTIException("DelExtCon");
                return retval;
            }
		}
        
		/// <summary>
		/// Monitors a conference. This allows the application to listen to the 
		/// conference, without actually talking.
		/// </summary>
		/// <param name="msidev">handle to the MSI logical device</param>
		/// <param name="confID">the conference identifier</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int MonitorConf(int msidev,int confID)
		{
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.MonitorConf(msidev, confID);

            }
            else
            {
                retval = CTIMonitorConf(msidev, confID);
            }

            // Only -1 throws here.
            if (retval == -1 && throwExceptions)
                throw new CTIException("MonitorConf");

            return retval;
		}
        
		/// <summary>
		/// Removes an MSI timeslot from playing back a specific conference's audio 
		/// (data).
		/// </summary>
		/// <param name="msidev">handle to the MSI logical device</param>
		/// <param name="confID">the conference identifier returned from NCCEstConf</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int UnmonitorConf(int msidev,int confID)
		{
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.UnmonitorConf(msidev, confID);

            }
            else
            {
                retval = CTIUnmonitorConf(msidev, confID);
            }

            // Any nonzero result throws here, unlike MonitorConf, which throws only on -1.
            if (retval != 0 && throwExceptions)
                throw new CTIException("UnmonitorConf");
            return retval;
			
		}
        
		/// <summary>
		/// operations on local filesystem
		/// </summary>
		/// <param name="filep">character string desired open filename</param>
		/// <param name="flags">indicates options desired in opening the file</param>
		/// <returns>open file handle </returns>
		public static int FileOpen(string filep, FileFlags flags)
		{
            int retval = -1;

            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.FileOpen(filep, flags);
            }
            else
            {
                retval = CTIFileOpen(filep, flags);
            }

            // Only -1 is failure, because any other value is a file handle that the caller must
            // close with FileClose.
            if (retval == -1 && throwExceptions)
                throw new CTIException("FileOpen");

            return retval;
		}
        
		/// <summary>
		/// Close a file opened with FileOpen.
		/// </summary>
		/// <param name="handle">handle to the opened file</param>
		/// <returns>Zero on success, -1 on failure.</returns>
		public static int FileClose(int handle)
		{
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.FileClose(handle);
            }
            else
            {
                retval = CTIFileClose(handle);
            }
            // Any nonzero result from either library throws.
            if (retval != 0 && throwExceptions)
                throw new CTIException("Fileclose");

            return retval;
		}
        
		/// <summary>
		/// Move the read or write pointer in a opened file.
		/// </summary>
		/// <param name="handle">handle to the opened file</param>
		/// <param name="offset">number of bytes to move the file pointer</param>
		/// <param name="origin">begin, current position, end (pointer)</param>
		/// <returns>-1 on failure.</returns>
		public static int FileSeek(int handle, int offset, int origin)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::FileSeek Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Only -1 throws, because other results are positions.
                int retval = CTIFileSeek(handle, offset, origin);
                if (retval == -1 && throwExceptions)
                  throw new CTIException("FileSeek");
                return retval;
            }
		}
		/// <summary>
		/// Reads a specified number of bytes from a opened file.
		/// </summary>
		/// <param name="handle">handle to the opened file</param>
		/// <param name="buffer">pointer to a buffer to receive the data</param>
		/// <param name="count">number of bytes to read</param>
		/// <returns>--1 on failure.
		///		0 on end of file reached
		/// 	Number of bytes read if successful</returns>
		public static int FileRead(int handle, ref string buffer, int count)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::FileRead Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // The buffer gets 100 characters beyond the requested count. For example, count
                // 512 allocates room for 612.
                StringBuilder outBuffer = new StringBuilder(count + 100);
                int ret = CTIFileRead(handle, outBuffer, count);

                // The throw comes before buffer is assigned, so on an exception the caller's
                // string is left unchanged.
                if (ret == -1 && throwExceptions)
                    throw new CTIException("FileRead");

                // Assigned on every non-throwing path, including end of file and, with exceptions
                // off, failure.
                buffer = outBuffer.ToString();
                return ret;
            }
		}
        
        
		/// <summary>
		/// Writes a specified number of bytes to the current position in the file.
		/// </summary>
		/// <param name="handle">handle to the opened file</param>
		/// <param name="buffer">pointer to an array of bytes to be written</param>
		/// <param name="count">length of the data to write</param>
		/// <returns>--1 on failure. Number of bytes read if successful</returns>
		public static int FileWrite(int handle,string buffer, int count)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::FileWrite Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Only -1 throws. Other results are byte counts.
                int ret = CTIFileWrite(handle, buffer, count);
                if (ret == -1 && throwExceptions)
                    throw new CTIException("FileWrite");

                return ret;
            }
		}

		/// <summary>
		/// Initializes the T1/E1 device, allocates the D-channel device, allocates 
		/// the software signaling device, and automatically begins monitoring all 
		/// D-channels on the board.
		/// </summary>
		/// <param name="portname">board name</param>
		/// <param name="board">device entry number</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int OpenT1Port(string portname, int board)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::OpenT1Port Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Only -1 throws.
                int retval = CTIOpenT1Port(portname, board);
                if (retval == -1 && throwExceptions)
                    throw new CTIException("OpenT1Port");
                return retval;
            }
		}
        
		/// <summary>
		/// Closes all channels on a board and deallocates/deletes all T1 structures.
		/// </summary>
		/// <param name="chdev">channel device</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int CloseT1Port(int chdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::CloseT1Port Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                int retval = CTICloseT1Port(chdev);
                // Any nonzero result throws.
                if (retval != 0 && throwExceptions)
                    throw new CTIException("CloseT1Port");
                return retval;
            }
		}
        
		/// <summary>
		/// Retrieves the dialed number and ANI information from an incoming call.
		/// </summary>
		/// <param name="chdev">handle to the resource (channel device)</param>
		/// <param name="dnis">dialed number identification service </param>
		/// <param name="ani">Automatic Number Identification</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int ISDN_DNIS_ANI(int chdev, ref string dnis, ref string ani)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::ISDN_DNIS_ANI Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Each 200-character buffer must be large enough for whatever the native call
                // writes.
                StringBuilder dnisbuffer = new StringBuilder(200);
                StringBuilder anibuffer = new StringBuilder(200);
                int i = CTI_ISDN_DNIS_ANI(chdev, dnisbuffer, anibuffer);
                // Both ref strings are overwritten whatever the native result is. The result is
                // never checked against throwExceptions.
                dnis = dnisbuffer.ToString();
                ani = anibuffer.ToString();
                return i;
            }
		}
        
		/// <summary>
		/// Retrieves the extended ISDN call information (remote caller info), including 
		/// the DNIS, ANI, and name digits.
		/// </summary>
		/// <param name="chdev">handle to the resource (channel device)</param>
		/// <param name="dnis">dialed number identification service </param>
		/// <param name="ani">Automatic Number Identification</param>
		/// <param name="name">name digits</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int ISDN_DNIS_ANI_EX(int chdev, ref string dnis, ref string ani,
			ref string name)
		{
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                // The HmpElements branch fills the three ref strings itself.
                retval = HmpInterface.ISDN_DNIS_ANI_EX(chdev, ref dnis, ref ani, ref name);
            }
            else
            {
                StringBuilder dnisbuffer = new StringBuilder(200);
                StringBuilder anibuffer = new StringBuilder(200);
                StringBuilder namebuffer = new StringBuilder(200);
                // No exception path here. The status only goes back to the caller.
                retval = CTI_ISDN_DNIS_ANI_EX(chdev, dnisbuffer, anibuffer, namebuffer);
                // All three strings are replaced even when the native call fails.
                dnis = dnisbuffer.ToString();
                ani = anibuffer.ToString();
                name = namebuffer.ToString();
            }
            return retval;
		}
        
		/// <summary>
		/// Shuts down the board and frees any resources allocated by the board device.
		/// </summary>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int ISDN_Shutdown()
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::ISDN_Shutdown Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                int retval = CTI_ISDN_Shutdown();
                // Any nonzero result throws.
                if (retval != 0 && throwExceptions)
                    throw new CTIException("ISDN_Shutdown");
                return retval;
            }
		}
        
		/// <summary>
		/// Checks if the B-channel is connected.
		/// </summary>
		/// <param name="chdev">handle to the resource (channel device)</param>
		/// <returns>Connect or Idle, -1 on failure.</returns>
		private static int ISDN_IsConnect(int chdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::ISDN_IsConnect Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // The state is returned unchecked. This method is private to the class.
                int retval = CTI_ISDN_IsConnect(chdev);
                return retval;
            }
		}

		/// <summary>
		/// Gets the saved T1 board and initializes all T1/PRI values, which must 
		/// be specified before attempting to route to a T1 board.
		/// </summary>
		/// <param name="portname">board name</param>
		/// <param name="board">device entry number</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int OpenISDNPort(string portname, int board)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::OpenISDNPort Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Only -1 throws.
                int retval = CTIOpenISDNPort(portname, board);
                if (retval == -1 && throwExceptions)
                    throw new CTIException("OpenISDNPort");
                return retval;
            }
		}
        
		/// <summary>
		/// Closes all channels on a board and then deallocates/deletes all the T1 
		/// values (such as D-channel device and activation task) before exiting 
		/// the program.
		/// </summary>
		/// <param name="chdev">channel device</param>
		/// <returns>0 on success, non-zero on failure.</returns>
		public static int CloseISDNPort(int chdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::CloseISDNPort Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Any nonzero result throws.
                int retval = CTICloseISDNPort(chdev);
                if (retval != 0 && throwExceptions)
                    throw new CTIException("CloseISDNPort");
                return retval;
            }
		}
        
		/// <summary>
		/// Initializes an ISDN board to support application development. The max_ldev 
		/// contains maximum logical devices that will reside on a given T1 span. 
		/// </summary>
		/// <param name="portname">board name</param>
		/// <param name="board">device entry number</param>
		/// <param name="protocol">ISDN protocol supported by the software, and 
		/// conveys protocol configuration information.</param>
		/// <returns>0 on success.</returns>
		public static int OpenGCPort(string portname, int board, string protocol)
		{
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.OpenGCPort(portname, board, protocol);
            }
            else
            {
                retval = CTIOpenGCPort(portname, board, protocol);
            }

            // Only -1 throws, so other nonzero results are returned without an exception.
            if (retval == -1 && throwExceptions)
                throw new CTIException("OpenGCPort");

            return retval;

		}
        
		/// <summary>
		/// Closes a device handle that was previously allocated by OpenGCPort and 
		/// frees any resources allocated by OpenGCPort.
		/// </summary>
		/// <param name="chdev">channel device</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int CloseGCPort(int chdev)
		{
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.CloseGCPort(chdev);
            }
            else
            {
                retval = CTICloseGCPort(chdev);
            }

            // Any nonzero result from either library throws. The exception carries the name
            // "CloseISDNPort".
            if (retval != 0 && throwExceptions)
                throw new CTIException("CloseISDNPort");
            return retval;
		}
        
		/// <summary>
		/// This function initializes or changes options and their values, for 
		/// individual spans or networks. 
		/// </summary>
		/// <param name="dev">channel device to use</param>
		/// <param name="option">option to set</param>
		/// <param name="optionValue">specific option value - depends on option</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int SetGCOption(int dev, int option, int optionValue)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::SetGCOption Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Any nonzero result throws. The exception carries the name "CloseISDNPort".
                int retval = CTISetGCOption(dev, option, optionValue);
                if (retval != 0 && throwExceptions)
                    throw new CTIException("CloseISDNPort");
                return retval;
            }
		}
        
		/// <summary>
		/// Reset the board if initial activation of the network and B-channels did 
		/// not take place.
		/// </summary>
		/// <param name="chdev">  A board device handle</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int ISDN_Restart(int chdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::ISDN_Restart Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Returned unchecked, so no exception is raised.
                int retval = CTI_ISDN_Restart(chdev);
                return retval;
            }
		}
        
		/// <summary>
		/// Places a specified board device on the network interface in the specified 
		/// state.
		/// </summary>
		/// <param name="chdev">A board device handle</param>
		/// <param name="state">network state; ISDN_ACT  ISDN_ACT_PEND  
		/// ISDN_DEACT  ISDN_DEACT_PEND  ISDN_FAILURE</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int ISDN_SetChanState(int chdev, int state)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::ISDN_SetChanState Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Returned unchecked, so no exception is raised.
                int retval = CTI_ISDN_SetChanState(chdev, state);
                return retval;
            }
		}
        
		/// <summary>
		/// Starts tracing a D-channel packet to the file specified.
		/// </summary>
		/// <param name="chdev">A board device handle</param>
		/// <param name="filename">Tracefile name</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int StartTrace(int chdev, string filename)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::StartTrace Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Returned unchecked, so no exception is raised.
                int retval = CTIStartTrace(chdev, filename);
                return retval;
            }
		}
        
		/// <summary>
		/// Stops tracing a D-channel packet.
		/// </summary>
		/// <param name="chdev">A board device handle</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int StopTrace(int chdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::StopTrace Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Returned unchecked, so no exception is raised.
                int retval = CTIStopTrace(chdev);
                return retval;
            }
		}
        
		/// <summary>
		/// This function routes a listen and a talk device together. As a result, 
		/// voice or data can flow from one to the other to allow establishment of 
		/// a 2-way conversation (for example, from IP to IP). 
		/// </summary>
		/// <param name="route">Desired route direction flags</param>
		/// <param name="dev1">device handle of device to route from</param>
		/// <param name="type1">device type of first device</param>
		/// <param name="dev2">device handle of device to route to</param>
		/// <param name="type2">device type of second device</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int Route(RouteEnum route, int dev1, DevType type1, int dev2,
			DevType type2)
		{
            // Starts as -1 so that failure is the value if neither branch assigns it. Both
            // branches always assign it.
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.Route(route, dev1, type1, dev2, type2);
            }
            else
            {
                retval = CTIRoute(route, dev1, type1, dev2, type2);
            }
            // The broadcast fires after the route attempt whether or not it succeeded, and before
            // any exception. Listeners therefore see every attempt, including one that is about to
            // throw.
            if (ctiRouteHandlers != null)
            {
                ctiRouteHandlers(route, dev1, type1, dev2, type2);
            }
            // Any nonzero result throws, but only after the broadcast has run.
            if (retval != 0 && throwExceptions)
                throw new CTIException("Route");
            return retval;

		}
        
		/// <summary>
		/// This function routes a listen and a talk device together. As a result, 
		/// voice or data can flow from one to the other to allow establishment of 
		/// a 2-way conversation. 
		/// </summary>
		/// <param name="route">undirectional route</param>
		/// <param name="dev1">device handle of device to route from</param>
		/// <param name="type1">device type of first device</param>
		/// <param name="timeslot">timeslot of to route to (SC_TSPLIST)</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int HalfRoute(RouteEnum route, int dev1, DevType type1,
			int timeslot)
		{
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.HalfRoute(route, dev1, type1, timeslot);
            }
            else
            {
                retval = CTIHalfRoute(route, dev1, type1, timeslot);
            }

            // As in Route, listeners are told about the attempt before the result is checked.
            if (ctiHalfRouteHandlers != null)
            {
                ctiHalfRouteHandlers(route, dev1, type1, timeslot);
            }
            if (retval != 0 && throwExceptions)
                throw new CTIException("HalfRoute");
            return retval;
		}
        
		/// <summary>
		/// Retrieves a value of type integer from a device.
		/// </summary>
		/// <param name="chdev">device handle</param>
		/// <param name="parm">family of the parameter to be retrieved</param>
		/// <param name="valuep">value of the parm to be retrieved based on the 
		/// prototype</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int GetParmInt(int chdev, Parm parm, ref int valuep)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::GetParmInt Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // The enum value is passed to the driver as an unsigned parameter id. Any nonzero
                // result throws under throwExceptions.
                int retval = CTIGetParmInt(chdev, (uint)parm, ref valuep);
                if (retval != 0 && throwExceptions)
                    throw new CTIException("GetParmInt");
                return retval;
            }
		}
        
		/// <summary>
		/// Retrieves a platform specific channel id.
		/// </summary>
		/// <param name="chdev">device handle</param>
		/// <returns>Specific Channel, -1 on failure.</returns>
		public static int GetCrn(int chdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::GetCrn Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // The value passes straight through with no exception path.
                return CTIGetCrn(chdev);
            }
		}
        
		/// <summary>
		/// Retrieves a line device that is associated with a channel.
		/// </summary>
		/// <param name="dev">device handle</param>
		/// <returns>The line device, -1 on failure.</returns>
		public static int GetLineDev(int dev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::GetLineDev Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // The value passes straight through with no exception path.
                return CTIGetLineDev(dev);
            }
		}
        
		/// <summary>
		/// Sets a value of type integer on a device.
		/// </summary>
		/// <param name="chdev">device handle</param>
		/// <param name="parm">family of the parameter being set</param>
		/// <param name="valuep">value of the parm being set based on the prototype.
		/// </param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int SetParmInt(int chdev,Parm parm,int valuep)
		{
            if (Library == Library.HmpElements)
            {
                // Unlike the other unimplemented HmpElements paths, this one reports success (0)
                // without doing anything and without logging.
                return 0;
            }
            else
            {
                // The result is returned unchecked, so no exception is raised.
                return CTISetParmInt(chdev, (uint)parm, valuep);
            }
		}
        
		/// <summary>
		/// Clears capabilities of a device to a file.
		/// </summary>
		/// <param name="chdev">handle to the device</param>
		/// <returns>0 on success.</returns>
		public static int ClrCap(int chdev)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::ClrCap Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                // Any nonzero result throws.
                int retval = CTIClrCap(chdev);
                if (retval != 0 && throwExceptions)
                    throw new CTIException("ClrCap");
                return retval;
            }
		}
        
		/// <summary>
		/// Sets capabilities of a device. Are modifiable depending upon the hardware 
		/// configuration and the state of the device.
		/// </summary>
		/// <param name="chdev">device id</param>
		/// <param name="fieldp">mnemonic to identify which capabilities to set</param>
		/// <param name="val">value to set the capabilities</param>
		/// <returns>0 on success.</returns>
		public static int SetCap(int chdev,string fieldp, int val)
		{
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.SetCap(chdev, fieldp, val);
            }
            else
            {
                retval = CTISetCap(chdev, fieldp, val);
            }
            // Neither branch is checked against throwExceptions, so failures appear only in the
            // return value.
            return retval;
		}
        
		/// <summary>
		/// Gets system dependent capabilities of a device.
		/// </summary>
		/// <param name="chdev">device id</param>
		/// <param name="fieldp">Null-terminated uppercase ASCII mnemonic to identify 
		/// which capabilities to get</param>
		/// <returns>Value of the specified capability, -1 on failure.</returns>
		public static int GetCapResult(int chdev, string fieldp)
		{
            int retval = -1;

            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.GetCapResult(chdev, fieldp);
            }
            else
            {
                retval = CTIGetCapResult(chdev, fieldp);
            }
            // Never throws. A result of -1 can mean failure, so callers must test for it.
            return retval;
		}
        
		/// <summary>
		/// Allocates resources and opens IOTT devices for sending and 
		/// receiving faxes on the specified analog channels. 
		/// </summary>
		/// <param name="chanstart">first channel in the range of analog devices which 
		/// you want to use for fax transmission or reception.</param>
		/// <param name="chanend">last channel in the range of analog devices which 
		/// you want to use for fax transmission or reception.</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int InitializeFax(int chanstart, int chanend)
		{
            int retval = -1;

            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.InitializeFax(chanstart, chanend);
            }
            else
            {
                retval = CTIInitializeFax(chanstart, chanend);
            }

            // Any nonzero result from either library throws.
            if (retval != 0 && throwExceptions)
                throw new CTIException("InitializeFax");

            return retval;

		}
        
		/// <summary>
		/// Sets the fax mode to either transmit or receive, and resets the fax device 
		/// parameters to their initial state.
		/// </summary>
		/// <param name="faxchan">fax channel device handle</param>
		/// <param name="mode">defines receive or send</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int SetFaxMode(int faxchan, int mode)
		{

            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.SetFaxMode(faxchan, mode);
            }
            else
            {
                retval = CTISetFaxMode(faxchan, mode);
            }

            // Any nonzero result throws. The exception carries the name "InitializeFax".
            if (retval != 0 && throwExceptions)
                throw new CTIException("InitializeFax");

            return retval;
		}
        
		/// <summary>
		/// Deallocates resources and closes IOTT devices for sending and receiving 
		/// faxes on the specified analog channels. 
		/// </summary>
		/// <param name="chanstart">first channel in the range of analog devices which 
		/// you want to use for fax transmission or reception.</param>
		/// <param name="chanend">last channel in the range of analog devices which 
		/// you want to use for fax transmission or reception.</param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int ShutdownFax(int chanstart, int chanend)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::ShutdownFax Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                int retval = CTIShutdownFax(chanstart, chanend);
                // Any nonzero result throws.
                if (retval != 0 && throwExceptions)
                    throw new CTIException("ShutdownFax");
                return retval;
            }
		}
        
		/// <summary>
		/// Sends a fax file to a remote device and presents local identifying 
		/// information at the remote machine.
		/// </summary>
		/// <param name="faxchan">fax channel device handle</param>
		/// <param name="filepath">fax filename to send</param>
		/// <param name="cover">ASCII string with cover fax filename to send.</param>
		/// <param name="send_csid">ASCII string to be sent describing the sending 
		/// Called Subscriber Id.</param>
		/// <param name="time_to_answer">number of seconds before timeout while 
		/// waiting for a connection. Useful for fax polling or Sending. </param>
		/// <param name="received_csid">the Called Subscriber Id (CSID) of the 
		/// remote machine which connected with send. </param>
		/// <param name="items_sent">indicates the number of page headers the application 
		/// sends. </param>
		/// <param name="chdev_to_watch">voice device change state that could indicate 
		/// a fax failure. </param>
		/// <param name="header_text">text message to be displayed at the top of 
		/// each page.</param>
		/// <returns>0 on success, -1 on failure. </returns>
		public static int SendFax(int faxchan,string filepath,string cover, 
			string send_csid, int time_to_answer, ref string received_csid, 
			ref int items_sent, int chdev_to_watch, string header_text)
		{
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.SendFax(faxchan, filepath, cover, send_csid, 
                    time_to_answer, ref received_csid, ref items_sent,
                    chdev_to_watch, header_text);
                // Only -1 throws. The HmpElements branch fills received_csid and items_sent
                // itself.
                if (retval == -1 && throwExceptions)
                    throw new CTIException("SendFax");
            }
            else
            {
                // Capacity 50 must hold the remote CSID that the native call writes back.
                StringBuilder received_csidBuilder = new StringBuilder(50);
                retval = CTISendFax(faxchan, filepath, cover, send_csid, 
                    time_to_answer, received_csidBuilder, ref items_sent,
                    chdev_to_watch, header_text);
                // The throw comes before received_csid is assigned, so on an exception the
                // caller's string is left unchanged.
                if (retval == -1 && throwExceptions)
                    throw new CTIException("SendFax");
                received_csid = received_csidBuilder.ToString();
            }
            return retval;
		}
        
		/// <summary>
		/// Retrieves a fax file from a remote fax machine.
		/// </summary>
		/// <param name="faxchan">fax channel device handle</param>
		/// <param name="filepath">fax filename to send</param>
		/// <param name="received_csid">Null-terminated ASCII string that will 
		/// contain the sending machine's CSID, if specified.</param>
		/// <param name="items_received">pointer to a label where the number of 
		/// received pages is stored on successful completion of the function.</param>
		/// <param name="chdev_to_watch">voice device change state that could indicate 
		/// a fax failure. </param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int ReceiveFax(int faxchan, string filepath, 
			ref string received_csid, ref int items_received, int chdev_to_watch)
		{
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.ReceiveFax(faxchan, filepath, ref received_csid,
                    ref items_received, chdev_to_watch);
                if (retval == -1 && throwExceptions)
                    throw new CTIException("ReceiveFax");
            }
            else
            {
                StringBuilder received_csidBuilder = new StringBuilder(50);
                // On this path received_csid must not be null, because its Length is read. A
                // non-empty value is passed in as the initial buffer content.
                if (received_csid.Length > 0)
                {
                    received_csidBuilder.Append(received_csid);
                }
                retval = CTIReceiveFax(faxchan, filepath, received_csidBuilder, 
                    ref items_received, chdev_to_watch);
                // The throw comes before received_csid is assigned, so on an exception the
                // caller's value is kept.
                if (retval == -1 && throwExceptions)
                    throw new CTIException("ReceiveFax");
                received_csid = received_csidBuilder.ToString();
            }
            return retval;
		}
        
        
		/// <summary>
		/// This functions keep track of various application-defined statistics at 
		/// run time. 
		/// </summary>
		/// <param name="command">command mode to get or set statistics</param>
		/// <param name="chdev">device to associate with statistic</param>
		/// <param name="str">string buffer to output statistic from chanstat </param>
		/// <returns>0 on success, -1 on failure.</returns>
		public static int SetStatistic(StatCommand command, int chdev, string str)
		{
            int retval = -1;
            if (Library == Library.HmpElements)
            {
                retval = HmpInterface.SetStatistic(command, chdev, str);
            }
            else
            {
                // The command enum is passed to the native call as its integer value.
                retval = CTISetStatistic((int)command, chdev, str);
            }

            // Any nonzero result from either library throws.
            if (retval != 0 && throwExceptions)
                throw new CTIException("SetStatistic");

            return retval;

		}
        
		/// <summary>
		/// Restarts B-channels in-service.
		/// </summary>
		/// <param name="channel">Dialogic B-channel number</param>
		/// <returns>0 return code, channel-specific ISDN cause value, -1 on failure.</returns>
		public static int RestartBChannel(int channel)
		{
            if (Library == Library.HmpElements)
            {
                LogMessage("cti::CTIRestartBChannel Not Implemented in HmpElements - Returning Error");
                return -1;
            }
            else
            {
                int retval = CTIRestartBChannel(channel);
                // Any nonzero result throws, including the channel-specific cause values described
                // above.
                if (retval != 0 && throwExceptions)
                    throw new CTIException("RestartBChannel");
                return retval;
            }
		}

	}
}
