using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace CTI32NetLib
{
	public partial class cti
	{
		/// <summary>
		/// This function stops the dialing operation of an analog device
		/// </summary>
		/// <returns></returns>
		public static int StopDial(int dev)
		{
			int rc = -1;

			// rc starts at -1, but both branches overwrite it. This method returns the back-end
			// value with no exception check.
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.StopDial(dev);
			else
				rc = CTIStopDial(dev);
			return rc;
		}

		/// <summary>
		/// This function sets up a callback function that is executed when the selected events occur
		/// </summary>
		/// <param name="dev">The device handle</param>
		/// <param name="newcall">A delegate for a CallBack function is created by the application, which assigns a callback function that will be executed when the selected events occur.</param>
		/// <returns>0 is returned if the function is successful.</returns>
		public static int SetCallBack(
			int dev,				// device handle
			CallBack newcall		// Pointer to our callback procedure
			)
		{
			int rc = -1;
			// The library choice is read on every call, so each call goes to whichever back end
			// Library names at that moment.
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.SetCallBack(dev, newcall);
			else
				rc = CTISetCallBack(dev, newcall);

			// With throwExceptions off, every nonzero rc, not only -1, is returned to the caller
			// unchanged, and the caller must check it. With throwExceptions on, any nonzero rc
			// becomes a CTIException.
			if (rc != 0 && throwExceptions == true)
				throw new CTIException("SetCallBack");
			return rc;
		}

		/// <summary>
		/// This function sets up a function that is called when a digit event occurs
		/// </summary>
		/// <param name="dev">The device handle</param>
		/// <param name="digitEvent">The OnDigitEvent function to call</param>
		/// <returns></returns>
		public static int SetDigitCallBack(
			int dev,				// device handle
			OnDigitEvent digitEvent		// Pointer to our onDigitEvent procedure
			)
		{
			int rc = -1;
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.SetDigitCallBack(dev, digitEvent);
			else
				rc = CTISetDigitCallBack(dev, digitEvent);

			if (rc != 0 && throwExceptions == true)
				throw new CTIException("SetDigitCallBack");
			return rc;
		}

		/// <summary>
		/// This function sets up a callback function that is executed when the selected events occur
		/// </summary>
		/// <param name="dev">The device handle</param>
		/// <param name="onDial">A delegate for a OnDial function is created by the application, which assigns a method from the application that will be called when the Dial event has occurred.</param>
		/// <param name="onDialComplete">A delegate for a OnDialComplete function is created by the application, which assigns a method from the application that will be called when the Dial Complete event has occurred.</param>
		/// <param name="onSetHook">A delegate for a OnSetHook function is created by the application, which assigns a method from the application that will be called when the SetHook event has occurred.</param>
		/// <returns>0 is returned if the function is successful.</returns>
		public static int SetStatsCallBacks(
			int dev,				// device handle
			OnDial onDial,			// delegate of OnDial callback function
			OnDialComplete onDialComplete,  // delegate of OnDialComplete callback function
			OnSetHook onSetHook		// delegate of OnSetHook callback function
			)
		{
			int rc = -1;
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.SetStatsCallBacks(dev, onDial, onDialComplete, onSetHook);
			else
				rc = CTISetStatsCallBacks(dev, onDial, onDialComplete, onSetHook);

			if (rc != 0 && throwExceptions == true)
				throw new CTIException("SetStatsCallBacks");
			return rc;
		}

		/// <summary>
		/// This function sets up a callback function that is executed when the selected events occur
		/// </summary>
		/// <param name="dev">The device handle</param>
		/// <param name="hangup">A delegate for a HangUp function is created by the application, which assigns a method from the application that will be called when the HangUp event has occurred.</param>
		/// <returns>0 is returned if the function is successful.</returns>
		public static int SetHangupCallBack(
			int dev,				// device handle
			HangUp hangup			// delegate of HangUp callback function
			)
		{
			int rc = -1;
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.SetHangupCallBack(dev, hangup);
			else
				rc = CTISetHangupCallBack(dev, hangup);

			if (rc != 0 && throwExceptions == true)
				throw new CTIException("SetHangupCallBack");
			return rc;
		}

		/// <summary>
		/// This function enables the application to set a method to be called when a QOS alarm event occurs
		/// </summary>
		/// <param name="qosAlarmEvent">delegate of OnQosAlarmEvent</param>
		/// <returns></returns>
		public static int SetQosAlarmCallBack(
			OnQosAlarmEvent qosAlarmEvent // delegate of OnQosAlarmEvent callback function
			)
		{
			// The HMP branch returns -1 without checking throwExceptions. An application that
			// relies on exceptions gets no exception here and must test the return value.
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::SetQosAlarmCallBack Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			// This call takes no device handle, so the alarm callback is registered once and not
			// per channel.
			int rc = CTISetQosAlarmCallBack(qosAlarmEvent);

			if (rc != 0 && throwExceptions == true)
				throw new CTIException("SetQosAlarmCallBack");
			return rc;
		}

		/// <summary>
		/// This function sets up a function that is called when a fax event occurs
		/// </summary>
		/// <param name="faxdev">The device handle</param>
		/// <param name="faxPageBreak">The FaxCallBack function to call</param>
		/// <returns></returns>
		public static int SetFaxCallBack(
			int faxdev,				// device handle
			FaxCallBack faxPageBreak		// Pointer to our fax callback procedure
			)
		{
			int rc = -1;
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.SetFaxCallBack(faxdev, faxPageBreak);
			else
				rc = CTISetFaxCallBack(faxdev, faxPageBreak);

			// Any non-negative result from either back end is reported as 0 and any negative
			// result as -1, so a positive code never reaches the caller. This method never throws,
			// whatever throwExceptions is set to.
			if (rc < 0)
				return -1;
			else if (rc == 0)
				return 0;

			return 0;
		}

		/// <summary>
		/// This function reads analog callerid data from an analog trunk, storing the data in buffer.
		/// </summary>
		/// <param name="chdev">The device handle</param>
		/// <param name="callerid">Returns the analog callerid</param>
		/// <returns></returns>
		public static int GetAnalogCallerId(
			int chdev,			// channel handle
			ref string callerid	// buffer to hold received callerid
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
                LogMessage("cti::GetAnalogCallerId Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			// The native caller ID read gets 150 characters of space. callerid is overwritten with
			// whatever the builder holds even when rc reports a failure.
			StringBuilder CIDData = new StringBuilder(150);
			int rc = CTIGetAnalogCallerId(chdev, CIDData);

			callerid = CIDData.ToString();
			return rc;
		}

		/// <summary>
		/// This function performs a blind transfer.
		/// dev1 is the device handle of the active call on the device (Incoming or Outbound device).
		/// dev2 is the device handle of that device on hold
		/// </summary>
		/// <returns></returns>
		public static int TBCT(
			int dev1,			// dev1 remains in the call (Incoming or Outbound device)
			int dev2			// dev2 drops out of the call, being transfered
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::TBCT Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			// A failed transfer is reported only through rc and never throws.
			int rc = CTI_TBCT(dev1, dev2);
			return rc;
		}

		/// <summary>
		/// This fuction performs a SIP transfer
		/// </summary>
		/// <returns></returns>
		public static int SipRefer(
			int dev1,			// incoming device handle
			int dev2,			// outbound device handle that will be referred to
			string ipAddress,	// IP Address of the location to transfer to
			string phoneNumber	// Phone number to transfer to
			)
		{
			int rc = -1;

			// Neither back end's failure is turned into an exception. The caller must check rc.
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.SipRefer(dev1, dev2, ipAddress, phoneNumber);
			else
				rc = CTISipRefer(dev1, dev2, ipAddress, phoneNumber);
			return rc;
		}

		/// <summary>
		/// This function issues a SIP Re-INVITE for the Incoming SIP Device (dev1)
		/// to Change the Codec or IP address and port the media is sent to
		/// </summary>
		/// <returns></returns>
		public static int SipReinvite(
			int dev1,			// incoming device handle
			string newcodec,	// New Codec, if not changing - NULL - example: PCMU/8000
			string address,		// IP address of newhost to send audio, - NULL, if same as SIP signaling
			uint port,			// port on new host to send audio, if address is null, just leave blank
			int releaseMedia,	// TRUE to release the media (i.e. IVR hold), FALSE to make it audio
			string targetSDP	// Media to terminate at, (i.e. MSML) - NULL, if same as SIP signaling (i.e. SIP Gateway)
			)
		{
			int rc = -1;

			// Null strings for newcodec, address and targetSDP are passed on as they are.
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.SipReinvite(dev1, newcodec, address, port, releaseMedia, targetSDP);
			else
				rc = CTISipReinvite(dev1, newcodec, address, port, releaseMedia, targetSDP);
			return rc;
		}

		/// <summary>
		/// This function changes the underlying audio when a SIP call is connected between a
		/// SIP Gateway and the HMPElements or SDK.  The following example would change the G.711 Payload type
		/// from the default (0) to 100, and make the media inactive.
		/// </summary>
		/// <returns></returns>
		public static int SipChangeAudio(
			int dev1,			// SIP device
			string host,		// New Address to receive audio to - NULL if unchanged
			int port,			// New RTP port to receive the audio - 0 if unchanged
			int rtpType,		// New G.711 rtp payload type - 0 if unchanged
			int streamDuplex,	// New direction of the stream - STREAM_RX, STREAM_TX, STREAM_DUPLEX or STREAM_INACTIVE
			int rfc2833,		// issue event for lost or dropped packets
			int packetTime		// prefered packet time - add if the audio is 20 ms packets, but the rtp stream is sent in 10 ms packets. 
			)
		{
			// Only the HMP back end implements this. In Dialogic mode the method logs and falls
			// through to the -1 below, and it never throws.
			if (Library == CTI32NetLib.Library.HmpElements)
				return HmpInterface.SipChangeAudio(dev1, host, port, rtpType, streamDuplex, rfc2833, packetTime);
			else
				LogMessage("cti::SipChangeAudio Not Implemented in Dialogic Mode");
				
			// This line is reached only in Dialogic mode.
			return -1;
		}

		/// <summary>
		/// This function can be used to get the Sip stats on a call.
		/// </summary>
		public static int GetSipStats(
			int dev1,				// SIP device to query
			ref string codec,		// Codec - use 20 character buffer
			ref string address,		// Address of where RTP audio is being sent - use 50 character buffer
			ref uint port,			// port called - to which audio is being sent
			ref string sdp			// Buffer to hold the sdp, must use 4096 buffer!
			)
		{
			int rc = -1;

			// The HMP interface fills the ref strings itself. The Dialogic branch below goes
			// through fixed-size builders, so the length limits apply only to that back end.
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.GetSipStats(dev1, ref codec, ref address, ref port, ref sdp);
			else
			{
				// The codec and address buffers each hold 50 characters and the SDP buffer holds
				// 4096, which is the size the parameter comment calls for. The out strings are
				// overwritten whatever rc is, even on failure.
				StringBuilder codecbuf = new StringBuilder(50);
				StringBuilder addressbuf = new StringBuilder(50);
				StringBuilder sdpbuf = new StringBuilder(4096);

				// port is passed by reference straight through to the native call, with no builder
				// in between.
				rc = CTIGetSipStats(dev1, codecbuf, addressbuf, ref port, sdpbuf);
				codec = codecbuf.ToString();
				address = addressbuf.ToString();
				sdp = sdpbuf.ToString();
			}
			return rc;
		}

		/// <summary>
		/// This function clears SetHeaders buffer so that call is made without modifed headers
		/// </summary>
		public static int SipHeadersClear(
			int dev				// SIP device handle
			)
		{
			int rc = -1;

			// Clearing is done per device. Headers added earlier stay in place until this is
			// called.
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.SipHeadersClear(dev);
			else
				rc = CTISipHeadersClear(dev);
			return rc;
		}

		/// <summary>
		/// This function adds a SIP header to modify the SIP INVITE, supports upto 32 headers.
		/// Note: This method copies the buffer szHeader
		/// </summary>
		public static int SipHeadersAdd(
			int dev,		// SIP device handle
			string szHeader	// header to add
			)
		{
			int rc = -1;

			// The header string is passed straight to the back end. Nothing here limits how many
			// headers are added.
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.SipHeadersAdd(dev, szHeader);
			else
				rc = CTISipHeadersAdd(dev, szHeader);
			return rc;
		}

		/// <summary>
		/// Wrapper to return an incoming sip header
		/// </summary>
		public static int GetIncomingSipHeader(
			int dev,		// SIP device handle
			ref string szHeader
			)
		{
			int rc = -1;

			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.GetSipHeader(dev, ref szHeader);
			else
			{
				// The builder starts holding the caller's current szHeader text and reserves
				// 208896 characters for the native call to write into. On a -1 result szHeader
				// keeps whatever the caller passed in, so a caller cannot tell a failed read from
				// an empty header by the string alone and must check the return value.
				StringBuilder sipheader = new StringBuilder(szHeader, 208896);

				rc = CTIGetIncomingSipHeader(dev, sipheader);

				// Only -1 counts as failure here. Any other return value, including other negative
				// codes, still copies the builder back into szHeader.
				if (rc != -1)
					szHeader = sipheader.ToString();
			}
			return rc;
		}

		/// <summary>
		/// Wrapper to return an incoming sip dialog
		/// </summary>
		public static string GetSipDialog(
			int dev		// SIP device handle
			)
		{
			// On the Dialogic back end the return value is this literal error text, never null.
			// Callers must compare the text to detect that the command is unsupported.
			if (Library == CTI32NetLib.Library.HmpElements)
				return HmpInterface.GetSipDialog(dev);

			return "Error: Command only available in HMPElements";
		}

		/// <summary>
		/// This function custom seeks on an opened file.
		/// </summary>
		/// <param name="handle">A handle that identifies an opened file.</param>
		/// <param name="offset">The number of bytes to move the file pointer.</param>
		/// <param name="origin">The initial file position from where to base the offset.</param>
		public static int CustomSeek(
			int handle,			// specifies an open file
			int offset,			// number of bytes to move file pointer
			int origin			// initial position
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::CustomSeek Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			int rc = CTICustomSeek(handle, offset, origin);
	
			// As with the other Custom calls, only -1 is treated as failure. Every other value,
			// including other negative values, is returned to the caller.
			if (rc == -1 && throwExceptions == true)
				throw new CTIException("CustomSeek");
			return rc;
		}

		/// <summary>
		/// This function reads data from an opened file.
		/// </summary>
		/// <param name="handle">A handle that identifies an opened file.</param>
		/// <param name="buffer">A pointer to the buffer that receives the data read from the file.</param>
		/// <param name="count">The maximum number of bytes to be read. It must not be greater than 32,767.</param>
		public static int CustomRead(
			int handle,			// handle to opened fil
			ref string buffer,			// buffer to read data to
            int count			// max number of chars to read
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::CustomRead Not Implemented in HmpElements - Returning Error");
				return -1;
			}

			// The builder is given 100 characters more than count as headroom for the native
			// write. count itself is passed unchanged as the read limit.
			StringBuilder strBuf = new StringBuilder(count + 100);
			int rc = CTICustomRead(handle, strBuf, count);
			// Only -1 raises an exception. Other negative values are returned as they are.
			if (rc == -1 && throwExceptions == true)
				throw new CTIException("CustomRead");

			// buffer is assigned after the exception check, so it keeps its old value when
			// CTIException is thrown.
			buffer = strBuf.ToString();
			return rc;
		}

		/// <summary>
		/// This function writes from a buffer to a previously opened file.
		/// </summary>
		/// <param name="handle">A handle that identifies an opened file.</param>
		/// <param name="buffer">The buffer holding the data to be written to the file.</param>
		/// <param name="count">The number of bytes in buffer to be written.</param>
		public static int CustomWrite(
			int handle,			// handle to writable file
			string buffer,			// buffer to write 
			int count			// number of chars to write
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::CustomWrite Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			int rc = CTICustomWrite(handle, buffer, count);
			// count is passed through unchecked. Nothing here compares it against the length of
			// buffer.
			if (rc == -1 && throwExceptions == true)
				throw new CTIException("CustomWrite");
			return rc;
		}

		/// <summary>
		/// This function returns the state of the ISDN line.
		/// </summary>
		/// <param name="brddev">The D channel board device handle</param>
		public static int ISDN_DChan_State(
			int brddev		    // D channel board device
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::ISDN_DChan_State Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			int rc = CTI_ISDN_DChanState(brddev);
			if (rc == -1 && throwExceptions == true)
				throw new CTIException("ISDN_DChan_State");
			return rc;
		}

		/// <summary>
		/// This function mutes/unmutes a channel in a conference.
		/// </summary>
		/// <param name="vnddev">The virtual board device of this conference</param>
		/// <param name="mute">Turn mute on or off</param>
		/// <param name="dev">The device or channel to mute/unmute</param>
		public static int ConfMuteChannel(
			int vnddev,			    // VNT device handle
			int mute,			    // DM_ON or DM_OFF
			int dev			    // channel to mute/unmute
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				// The conference calls exist only on the Dialogic back end. On HMP they log and
				// return -1 without throwing.
				LogMessage("cti::ConfMuteChannel Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			// mute is passed through as given. Nothing here checks that it is DM_ON or DM_OFF.
			int rc = CTIConfMuteChannel(vnddev, mute, dev);
			if (rc == -1 && throwExceptions == true)
				throw new CTIException("ConfMuteChannel");
			return rc;
		}

		/// <summary>
		/// This function starts and stops music on hold for an entire conference
		/// </summary>
		/// <param name="vnddev">The virtual board device of this conference</param>
		/// <param name="confID">The conference to start/stop MOH</param>
		/// <param name="on">Turn MOH on or off (on=1)</param>
		public static int ConfMusicOnHold(
			int vnddev,			    // VNT device handle
			int confID,			    // conference id to apply music on hold
			int on			    // state of music on/off
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::CTIConfMusicOnHold Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			// on is passed unchecked. The parameter comment gives 1 for music on.
			int rc = CTIConfMusicOnHold(vnddev, confID, on);
			if (rc == -1 && throwExceptions == true)
				throw new CTIException("ConfMusicOnHold");
			return rc;
		}

		/// <summary>
		/// This function changes the volume of a channel in a conference.
		/// </summary>
		/// <param name="vnddev">The virtual board device of this conference</param>
		/// <param name="tx">The type of volume change.  TX=TX only, TT=TX, or RX=RX only</param>
		/// <param name="dev">The device or channel to change the volume of</param>
		/// <param name="level">1-TX_TALK_LEVEL, Higher the number the louder the audio</param>
		public static int ConfSetVolume(
			int vnddev,			    // VNT device handle
			int tx,			    // TX only, RX only or TX and RX
			int dev,			    // channel to change the volume of
			int level			    // level of the change in the loudness for the device
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::ConfSetVolume Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			// level and tx are not range-checked here.
			int rc = CTIConfSetVolume(vnddev, tx, dev, level);
			if (rc == -1 && throwExceptions == true)
				throw new CTIException("ConfSetVolume");
			return rc;
		}

		/// <summary>
		/// This function flushes all the DTMFs stored up for a Conference.
		/// </summary>
		/// <param name="vnddev">The virtual board device of this conference</param>
		/// <param name="dev">The device identifying the channel to apply to</param>
		public static int ConfFlushDtmf(
			int vnddev,			// vnt
            int dev			// device to flush DTMFs from
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::ConfFlushDtmf Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			int rc = CTIConfFlushDtmf(vnddev, dev);
			if (rc == -1 && throwExceptions == true)
				throw new CTIException("ConfFlushDtmf");
			return rc;
		}

		/// <summary>
		/// This function get the DTMF digits received on a channel within a conference.
		/// </summary>
		/// <param name="vnddev">The virtual board device of this conference</param>
		/// <param name="dev">The device handle (Incoming or Outbound SetHook device) of the channel providing the DTMFs</param>
		/// <param name="digit">The digits received from the device</param>
		/// <param name="digitdev">Returns the device handle that sent the DTMFs.</param>
		public static int ConfGetDtmf(
			int vnddev,			// vnt
            int dev,			// device to get DTMFs from
            ref string digit,		// return digits received
			ref int digitdev	// return device that sent digit
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::ConfGetDtmf Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			// Up to 50 digits are collected. digitdev is updated directly by the native call, but
			// digit is assigned only after the exception check, so it stays unchanged when an
			// exception is thrown.
			StringBuilder sbDigits = new StringBuilder(50);
			int rc = CTIConfGetDtmf(vnddev, dev, sbDigits, ref digitdev);

			if (rc == -1 && throwExceptions == true)
				throw new CTIException("ConfGetDtmf");

			digit = sbDigits.ToString();
			return rc;
		}

		/// <summary>
		/// This function gets unique eight hex value to ensure that unique file names are used for each call
		/// </summary>
		public static int GetCallNumber()
		{
			// The call number comes straight from the active back end with no error check.
			if (Library == CTI32NetLib.Library.HmpElements)
				return HmpInterface.GetCallNumber();
			else
				return CTIGetCallNumber();
		}

		/// <summary>
        /// This function records callers speech to a wave file.
		/// </summary>
		/// <param name="chdev">The device handle of the device to record to (3rd party/Incoming or Outbound SetHook device).</param>
		/// <param name="dev1"></param>
		/// <param name="type1"></param>
		/// <param name="dev2"></param>
		/// <param name="type2"></param>
		/// <param name="source">Identifies how the voice to record is sent/received by a channel. (voice or Encoded Data buffer)</param>
		/// <param name="voice_format">Identifies the type of voice encoding used in a .wav file
		///		VOC_16PCM	linear 16 bit per sample PCM 
		///		VOC_8ULAW	ulaw encoded
		///		VOC_8ALAW	alaw encoded
		///		VOC_8BIT	linear 8 bit per sample PCM 
		///		VOC_IMA	IVR ADPCM, compatible with Windows ADPCM
		///		VOC_VOX	Dialogic ADPCM, compatible with ActiveVoice ADPCM
		///		VOC_MS_ADPCM	Microsoft ADPCM (reserved for future use)
		///		VOC_8PER_GSM	GSM encoded, Unsupported, features not tested
		///		VOC_8PER_CCITT_ADPCM	CCITT_ADPCM encoded, Unsupported, features not tested
		///		VOC_ACM	Converts file to ADPCM for recording
		/// </param>
		///	<param name="FileName">Points to a character buffer containing file name of the file to record to</param>
		/// <param name="Fhandle">File handle, used when recording to a buffer based file instead of disk files</param>
		/// <param name="prompt">The name of a wave file. If provided, will be played before recording, else can be database key</param>
		/// <param name="MaxTime">The maximum number of milliseconds to record. Setting this to -1 disables this feature.</param>
		/// <param name="MaxSilence">The maximum number of milliseconds of silence to record before ceasing. Setting this to -1 disables this feature.</param>
		/// <param name="digmask">List of flush digits that terminate this function. Setting this to NULL will not terminate on DTMFs (unless during the prompt). </param>
		/// <param name="ClearDigitBuffer">
		///		0 = Leave the DTMFs in the input buffer. 
		///		1 = Clear the input buffer prior to starting the function. 
		///		2 = Clear the input buffer after the intro has finished playing, but prior to starting voice recording.
		///	</param>
		/// <param name="beep">
		///		0 = Do not play a tone prior to starting voice record.
		///		1 = Play a tone prior to starting the voice recording. 
		/// </param>
		/// <param name="error_file">File to log any errors to. If NULL, no logging will occur.</param>
		/// <param name="bytes_recorded">Returns performance stats of the number of bytes the caller spoke, not the number of bytes recorded to the file.</param>
		/// <param name="talk_time">Returns performance stats tof the number of seconds the caller spoke, not the number of seconds recorded to the file</param>
		/// <returns></returns>
		public static TermCode RecordConversation(
			int chdev, 				// device to record
			int dev1,				// 'talk' path from this device gets recorded
			DevType type1,			// type of device DEV_DTI, DEV_VNM, DEV_VCE, DEV_VCB, DEV_VCE
			int dev2,				// 'listen' path
			DevType type2,			// type of device DEV_DTI, DEV_VNM, DEV_VCE, DEV_VCBander
			Source source,			// voice, encoded data or silence
			VoiceFormat voice_format,	// VOC_16PCM, VOC_8ULAW, VOC_8ALAW, VOC_8BIT, VOC_IMA, or VOC_VOX
			string FileName,		// name of file to record to
			int Fhandle,			// if not 0, then record to this already opened file handle
			int prompt,			// prompt to play prior to recording
			decimal MaxTime,		// Terminate record if this many ms elapse
			decimal MaxSilence,		// Terminate recording on MaxSilence
			string digmask,			// List of flush digits
			int ClearDigitBuffer,	// 0=leave in buffer, 1=flush, 2=clear after prompt
			int beep,				// 0=No beep, 1=Beep prior to recording
			string error_file,		// log any error to file
			ref int bytes_recorded,		// returns performance statistics
			ref int talk_time		// returns performance statistics
			)
		{
			// rc starts as TM_ERROR, but both branches overwrite it before the exception checks
			// read it.
			TermCode rc = TermCode.TM_ERROR;
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.RecordConversation(chdev, dev1, type1, dev2, type2, source, voice_format, FileName, Fhandle, prompt,
											   MaxTime, MaxSilence, digmask, ClearDigitBuffer, beep, error_file, ref bytes_recorded, ref talk_time);
			else
				rc = CTIRecordConversation(chdev, dev1, type1, dev2, type2, source, voice_format, FileName, Fhandle, prompt,
												 Convert.ToInt32(MaxTime), cti.ConvertToCTI32MilliSecondsParam(MaxSilence), digmask, ClearDigitBuffer, beep,
												 error_file, ref bytes_recorded, ref talk_time);
			// The two exceptions have separate switches. throwExceptions covers TM_ERROR and
			// throwHangUp covers TM_LCOFF, which is loop current off, i.e. the caller hung up. Any
			// other termination code is always returned to the caller.
			if (rc == TermCode.TM_ERROR && throwExceptions == true)
				throw new CTIException("RecordConversation");
			if (rc == TermCode.TM_LCOFF && throwHangUp == true)
				throw new HangupException("RecordConversation");
			return rc;
		}

		/// <summary>
		/// This function records callers speech to a buffer.
		/// </summary>
		/// <param name="chdev">The device handle of the device to record to</param>
		/// <param name="dev1">'talk' path from this device gets recorded</param>
		/// <param name="type1">Type of device DEV_DTI, DEV_VNM, DEV_VCE, DEV_VCB, DEV_VCE</param>
		/// <param name="dev2">'listen' path</param>
		/// <param name="type2">Type of device DEV_DTI, DEV_VNM, DEV_VCE, DEV_VCBander</param>
		/// <param name="source">Voice, encoded data or silence</param>
		/// <param name="voice_format">VOC_16PCM, VOC_8ULAW, VOC_8ALAW, VOC_8BIT, VOC_IMA, or VOC_VOX</param>
		/// <param name="buffer">Buffer to hold RecordConversation</param>
		/// <param name="Fhandle">File handle not used, pass a zero</param>
		/// <param name="prompt">Prompt to play prior to recording</param>
		/// <param name="MaxTime">Terminate record if this many ms elapse</param>
		/// <param name="MaxSilence">Terminate recording on MaxSilence</param>
		/// <param name="digmask">List of flush digits</param>
		/// <param name="ClearDigitBuffer">0=leave in buffer, 1=flush, 2=detect digit after prompt</param>
		/// <param name="beep">0=No beep, 1=Beep prior to recording</param>
		/// <param name="error_file">Log any error to file</param>
		/// <param name="bytes_recorded">Returns performance statistics</param>
		/// <param name="talk_time">Returns performance statistics</param>
		public static TermCode RecordConversation(
			int chdev, 				// device to record
			int dev1,				// 'talk' path from this device gets recorded
			DevType type1,			// type of device DEV_DTI, DEV_VNM, DEV_VCE, DEV_VCB, DEV_VCE
			int dev2,				// 'listen' path
			DevType type2,			// type of device DEV_DTI, DEV_VNM, DEV_VCE, DEV_VCBander
			Source source,			// voice, encoded data or silence
			VoiceFormat voice_format,	// VOC_16PCM, VOC_8ULAW, VOC_8ALAW, VOC_8BIT, VOC_IMA, or VOC_VOX
			byte[] buffer,		// Buffer to hold RecordConversation
			int Fhandle,			// File handle not used, pass a zero
			int prompt,			// prompt to play prior to recording
			int MaxTime,			// Terminate record if this many ms elapse
			decimal MaxSilence,			// Terminate recording on MaxSilence
			string digmask,			// List of flush digits
			int ClearDigitBuffer,	// 0=leave in buffer, 1=flush, 2=detect digit after prompt
			int beep,				// 0=No beep, 1=Beep prior to recording
			string error_file,		// log any error to file
			ref int bytes_recorded,		// returns performance statistics
			ref int talk_time		// returns performance statistics
			)
		{
			TermCode rc;
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.RecordConversation(chdev, dev1, type1, dev2, type2, source, voice_format, buffer, Fhandle, prompt,
											   MaxTime, cti.ConvertToCTI32MilliSecondsParam(MaxSilence), digmask, ClearDigitBuffer, beep, error_file, ref bytes_recorded, ref talk_time);
			else
			{
				// The Dialogic path pins the managed array so the garbage collector cannot move it
				// while native code holds its address. Free runs in finally so the array is
				// unpinned even if the native call throws. The TM_ERROR and TM_LCOFF exceptions
				// below are raised only after the pin has been released.
				GCHandle bufHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
				try
				{
					// This address is valid only while bufHandle is allocated. It must not be kept
					// or used after the finally block.
					IntPtr buf = bufHandle.AddrOfPinnedObject();
					rc = CTIRecordConversation(chdev, dev1, type1, dev2, type2, source, voice_format, buf, Fhandle, prompt,
														 MaxTime, cti.ConvertToCTI32MilliSecondsParam(MaxSilence), digmask, ClearDigitBuffer, beep, error_file, ref bytes_recorded, ref talk_time);
				}
				finally
				{
					bufHandle.Free();
				}
			}

			if (rc == TermCode.TM_ERROR && throwExceptions == true)
				throw new CTIException("RecordConversation");
			if (rc == TermCode.TM_LCOFF && throwHangUp == true)
				throw new HangupException("RecordConversation");
			return rc;
		}

		/// <summary>
		/// This function returns the time slot of the channel
		/// </summary>
		/// <param name="dev1">The dev handle for which time slot is required</param>
		/// <param name="type1">Type of device for which time slot is required (DEV_DTI, DEV_VCE)</param>
		public static int GetTimeSlot(
			int dev1,		// required voice device
			DevType type1	// required device type of dev1
			)
		{
			int rc = -1;

			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.GetTimeSlot(dev1, type1);
			else
				rc = CTIGetTimeSlot(dev1, type1);
			// Only -1 counts as failure for the exception check; any other result is the time slot.
			if (rc == -1 && throwExceptions == true)
				throw new CTIException("GetTimeSlot");
			return rc;
		}

		/// <summary>
		/// This function is used to get the result code of the last fax sent/received over a fax resource
		/// </summary>
		/// <param name="faxdev">Fax resource specifying the fax resource that was used to send/receive the fax</param>
		/// <param name="parm">Enum FaxResultCode returns the various possible result codes</param>
		public static int GetFaxResult(
			int faxdev,
			string parm)
		{
			int rc = -1;
			// The result is returned without any exception check.
			if (Library == CTI32NetLib.Library.HmpElements)
                rc = HmpInterface.GetFaxResult(faxdev, parm);
			else
				rc = CTIGetFaxResult(faxdev, parm);
			return rc;
		}

		/// <summary>
		/// This function is used to cancel the fax command that is currently running with a fax resource
		/// </summary>
		/// <param name="faxdev">Fax resource specifying the fax resource</param>
		public static int FaxCancel(
			int faxdev
			)
		{
			int rc = -1;
			if (Library == CTI32NetLib.Library.HmpElements)
                rc = HmpInterface.FaxCancel(faxdev);
			else
				rc = CTIFaxCancel(faxdev);
			return rc;
		}

		/// <summary>
		/// This function checks to see if the fax resource is ready for sending and receiving faxes
		/// </summary>
		/// <param name="faxdev">Fax resource specifying the fax resource</param>
		public static bool IsFaxPortReady(
			int faxdev			// fax class D resource
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::IsFaxPortReady Not Implemented in HmpElements - Returning Error");
				return false;
			}
			int rc = CTIIsFaxPortReady(faxdev);
			// Only an exact 1 counts as ready. On HMP the method logs and returns false, so the
			// caller cannot tell an unsupported back end from a port that is not ready.
			if (rc == 1)
				return true;
			else
				return false;
		}

		/// <summary>
		/// This function is used to seize a fax resource
		/// </summary>
		/// <param name="faxdev">Fax resource that is to be seized, you can also pass a FG_ANY_XMIT</param>
		/// <param name="dev">need to pass dev handle, required if you are passing in a FG_ANY_XMIT for faxdev</param>
		public static int GetFaxResource(
			int faxdev,			// fax class D resource
			int dev				// device for which the fax resource is needed
			)
		{
			// Both back ends support this, and the result is returned without an exception check.
			if (Library == CTI32NetLib.Library.HmpElements)
                return HmpInterface.GetFaxResource(faxdev, dev);
			else
				return CTIGetFaxResource(faxdev, dev);
		}

		/// <summary>
		/// This releases the fax resource that GetFaxResource seized for dev, and it should be
		/// given the same faxdev and dev pair. Both back ends support it, and the result is
		/// returned with no exception check.
		/// </summary>
		public static int FreeFaxResource(
			int faxdev,			// fax class D resource
			int dev				// device for which the fax resource is needed
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
                return HmpInterface.FreeFaxResource(faxdev, dev);
			else
				return CTIFreeFaxResource(faxdev, dev);
		}

		/// <summary>
		/// This function is used to disable a fax resource
		/// </summary>
		/// <param name="faxdev">Fax resource specifying the fax resource that is to be disable</param>
		public static int DisableFaxResource(
			int faxdev			// fax class D resource
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::DisableFaxResource Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			return CTIDisableFaxResource(faxdev);
		}

		/// <summary>
		/// This function is used to enbale a fax resource
		/// </summary>
		/// <param name="faxdev">Fax resource specifying the fax resource that is to be enabled</param>
		public static int EnableFaxResource(
			int faxdev			// fax class D resource
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::EnableFaxResource Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			return CTIEnableFaxResource(faxdev);
		}

		/// <summary>
		/// This function plays a prompt.  An input filter is then applied to the input.  If requested
		/// in JAC, a list of word is an input filter, otherwise a grammer file applies it
		/// is  the number of bytes to skip before the start of the buffer is reached
		/// 
		/// </summary>
		/// <param name="GrammerFile">The name of the JAC that specifies the words or phrase to listen for. Only JACs downloaded in real time are supported</param>
		/// <param name="chdev">The device to play the prompt over (SetHook, Incoming or Outbound)</param>
		/// <param name="source">The type of record. FILE=from a file. BUFFER=form a buffer</param>
		/// <param name="voice_format">The voice encoding of the recording</param>
		/// <param name="FileName">The name of the file to record</param>
		/// <param name="Fhandle">Not implemented</param>
		/// <param name="prompt">The prompt(s) to play prior to applying the grammer.</param>
		/// <param name="digmask">List of DTMFs to terminate this function</param>
		/// <param name="ClearDigitBuffer">0=clear DTMFs prior to prompt and after prompt, 3= leave in buffer</param>
		/// <param name="EnableBargeIn">0=barge-in not allowed, 1=barge-in allowd</param>
		/// <param name="Timeout">The maximum number of milliseconds to wait for caller to speak. Setting this to -1 disables this feature.</param>
		/// <param name="error_file">Errors are logged to this file. If file = NULL, then error logging is disabled.	</param>
		/// <param name="RecognizedWord">The recognized word</param>
		/// <param name="Score">Confidence score of the recognized word, 100=very good confidence</param>
		public static TermCode PlayAndRecognizeWord(
			string GrammerFile,	// " name of a file that specifies the grammer(s) to apply to recognition"
			int chdev, 				// device to record

			Source source,			// voice, encoded data or silence
			VoiceFormat voice_format,	// VOC_16PCM, VOC_8ULAW, VOC_8ALAW, VOC_8BIT, VOC_IMA, or VOC_VOX
			string FileName,		// The name of the file to record
			int Fhandle,			// if greater than 0 file handle is passed in
			string prompt,			// prompt to play prior to recording

			string digmask,			// List of flush digits
			int ClearDigitBuffer,	// 0=leave in buffer, 1=flush, 2=detect digit after prompt
			int EnableBargeIn,		// 0=barge-in not allowed, 1=barge in to stop the prompt
			int Timeout,			// Termination interval
			string error_file,		// log any error to file
			ref string RecognizedWord,	// Returs the word recgonized
			ref int Score		// confidence level of recognized word, & will be -1 if the grammer fails
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::PlayAndRecognizeWord Not Implemented in HmpElements - Returning Error");
				return TermCode.TM_ERROR;
			}
			// The recognized word gets 100 characters. Score is written directly by the native
			// call, while RecognizedWord is assigned only after the exception checks.
			StringBuilder sbWord = new StringBuilder(100);
			TermCode rc = CTIPlayAndRecognizeWord(GrammerFile, chdev, source, voice_format, FileName, Fhandle, prompt,
												 digmask, ClearDigitBuffer, EnableBargeIn, Timeout, error_file, sbWord, ref Score);

			if (rc == TermCode.TM_ERROR && throwExceptions == true)
				throw new CTIException("PlayAndRecognizeWord");
			if (rc == TermCode.TM_LCOFF && throwHangUp == true)
				throw new HangupException("PlayAndRecognizeWord");

			RecognizedWord = sbWord.ToString();
			return rc;
		}

		/// <summary>
		/// This function plays a prompt.  An input filter is then applied to the input.  If requested
		/// in JAC, a list of word is an input filter, otherwise a grammer file applies it
		/// is  the number of bytes to skip before the start of the buffer is reached
		/// 
		/// </summary>
		/// <param name="GrammerFile">The name of the JAC that specifies the words or phrase to listen for. Only JACs downloaded in real time are supported</param>
		/// <param name="chdev"></param>
		/// <param name="source">The type of record. FILE=from a file. BUFFER=form a buffer</param>
		/// <param name="voice_format">The voice encoding of the recording</param>
		/// <param name="buffer">Buffer to hold this data</param>
		/// <param name="Fhandle">Not used.  Pass a zero</param>
		/// <param name="prompt">A list of 1 or more .wav files</param>
		/// <param name="digmask">List of DTMFs to terminate this function</param>
		/// <param name="ClearDigitBuffer">0=clear DTMFs prior to prompt and after prompt, 3= leave in buffer</param>
		/// <param name="EnableBargeIn">0=barge-in not allowed, 1=barge in to stop the prompt, can be E_BARGE_IN_MANUAL also</param>
		/// <param name="Timeout">The maximum number of milliseconds to wait for caller to speak. Setting this to -1 disables this feature.</param>
		/// <param name="error_file">Errors are logged to this file. If file = NULL, then error logging is disabled.	</param>
		/// <param name="RecognizedWord">The recognized word</param>
		/// <param name="Score">Confidence score of the recognized word, 100=very good confidence</param>
		public static TermCode PlayAndRecognizeWord(
			string GrammerFile,	// " name of a file that specifies the grammer(s) to apply to recognition"
			int chdev, 				// device to record

			Source source,			// voice, encoded data or silence
			VoiceFormat voice_format,	// VOC_16PCM, VOC_8ULAW, VOC_8ALAW, VOC_8BIT, VOC_IMA, or VOC_VOX
			byte[] buffer,		// Buffer to hold data
			int Fhandle,			// if greater than 0 file handle is passed in
			string prompt,			// prompt to play prior to recording

			string digmask,			// List of flush digits
			int ClearDigitBuffer,	// 0=leave in buffer, 1=flush, 2=detect digit after prompt
			int EnableBargeIn,		// 0=barge-in not allowed, 1=barge in to stop the prompt
			int Timeout,			// Termination interval
			string error_file,		// log any error to file
			ref string RecognizedWord,	// Returs the word recgonized
			ref int Score		// confidence level of recognized word, & will be -1 if the grammer fails
			)
		{
			TermCode rc;

			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.PlayAndRecognizeWord(GrammerFile, chdev, source, voice_format, buffer, Fhandle, prompt,
												 digmask, ClearDigitBuffer, EnableBargeIn, Timeout, error_file, ref RecognizedWord, ref Score);
			else
			{
				// The array is pinned for the same reason as in the buffer overload of
				// RecordConversation. sbWord is created outside the try so that RecognizedWord can
				// be read from it after the pin is freed.
				GCHandle bufHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
				StringBuilder sbWord = new StringBuilder(100);
				try
				{
					IntPtr buf = bufHandle.AddrOfPinnedObject();
					rc = CTIPlayAndRecognizeWord(GrammerFile, chdev, source, voice_format, buf, Fhandle, prompt,
														 digmask, ClearDigitBuffer, EnableBargeIn, Timeout, error_file, sbWord, ref Score);
				}
				finally
				{
					bufHandle.Free();
				}
				// In this overload RecognizedWord is assigned before the TM_ERROR and TM_LCOFF
				// checks. A caller that catches the exception still sees the word. In the file
				// overload the word is assigned after the checks, so it is left unchanged when an
				// exception is thrown.
				RecognizedWord = sbWord.ToString();	
			}

			if (rc == TermCode.TM_ERROR && throwExceptions == true)
				throw new CTIException("PlayAndRecognizeWord");
			if (rc == TermCode.TM_LCOFF && throwHangUp == true)
				throw new HangupException("PlayAndRecognizeWord");

			return rc;
		}

		/// <summary>
		/// This function plays a prompt until a timeal is detected.  A audio detect is disabled
		/// prior to starting this operation
		/// </summary>
		/// <param name="chdev">The device to play the prompt over (SetHook device only)</param>
		/// <param name="source">The type of record. FILE=from a file. BUFFER=form a buffer</param>
		/// <param name="voice_format">The voice encoding of the recording</param>
		/// <param name="FileName">The name of the file to record</param>
		/// <param name="Fhandle">Not implemented</param>
		/// <param name="prompt_to_play">The prompt(s) to play until timeal is detected (aono)</param>
		/// <param name="digmask">List of additional DTMFs to terminate this function. AONO is always an input terminator</param>
		/// <param name="ClearDigitBuffer">0=clear DTMFs prior to prompt and after prompt, 3= leave in buffer</param>
		/// <param name="cspFileName">File to apply for audio detection</param>
		/// <param name="MaxTime">The maximum number of milliseconds to wait for caller to speak. Setting this to -1 disables this feature.</param>
		/// <param name="MaxSilence">The maximum number of milliseconds to wait when silence is detected. Setting this to -1 disables this feature.</param>
		/// <param name="bytes_recorded">Returns performance statistics</param>
		/// <param name="error_file">Errors are logged to this file. If file = NULL, then error logging is disabled.</param>
		public static TermCode PlayWithCSP(
			int chdev, 				// device to record
			Source source,			// voice, encoded data or silence
			VoiceFormat voice_format,	// VOC_16PCM, VOC_8ULAW, VOC_8ALAW, VOC_8BIT, VOC_IMA, or VOC_VOX
			string FileName,		// The name of the file to record
			int Fhandle,			// if greater than 0 file handle is passed in

			string prompt_to_play,	// prompt_to_play prior to recording
			string digmask,			// List of flush digits
			int ClearDigitBuffer,	// 0=leave in buffer, 1=flush, 2=detect digit after prompt_to_play
			string cspFileName,		// " csp name to enable when aono prompt_to_play is playing",
			int MaxTime,			// Terminate record if this many ms elapse
			decimal MaxSilence,			// Terminate recording on MaxSilence
			ref int bytes_recorded,		// returns performance statistics
			string error_file		// log any error to file
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::CTIPlayWithCSP Not Implemented in HmpElements - Returning Error");
				return TermCode.TM_ERROR;
			}
			// MaxSilence is converted with ConvertToCTI32MilliSecondsParam, but MaxTime is passed
			// as an int without conversion.
			TermCode rc = CTIPlayWithCSP(chdev, source, voice_format, FileName, Fhandle, prompt_to_play,
												 digmask, ClearDigitBuffer, cspFileName, MaxTime, cti.ConvertToCTI32MilliSecondsParam(MaxSilence),
												 ref bytes_recorded, error_file);
			if (rc == TermCode.TM_ERROR && throwExceptions == true)
				throw new CTIException("PlayWithCSP");
			if (rc == TermCode.TM_LCOFF && throwHangUp == true)
				throw new HangupException("PlayWithCSP");

			return rc;
		}

		/// <summary>
		/// This function plays the prompt until the audio energy of the callee is removed and then plays the
		/// prompt asynchronously.
		/// </summary>
		/// <param name="chdev">Device to play to, only supports SetHook device</param>
		/// <param name="source">Defines the type of play operation (buffer or vox file)</param>
		/// <param name="voice_format">The voice encoding of the prompt</param>
		/// <param name="FileName">Not implemented</param>
		/// <param name="Fhandle">Not implemented</param>
		/// <param name="prompt_to_play">List of 1 or more prompt(s) to play to the potential machine</param>
		/// <param name="digmask">DTMFs to flush from the input buffer</param>
		/// <param name="ClearDigitBuffer">0=clear DTMFs prior to prompt and after prompt, 3= leave in buffer</param>
		/// <param name="error_file">Errors are logged to this file. If file = NULL, then error logging is disabled.</param>
		/// <param name="bargeInKillTime">Time in milliseconds ot wait after the prompt completes (aono), before playing this prompt.</param>
		public static TermCode PlayToPotentialMachine(
			int chdev, 				// device to record_era
			Source source,			// voice, encoded data or silence
			VoiceFormat voice_format,	// VOC_16PCM, VOC_8ULAW, VOC_8ALAW, VOC_8BIT, VOC_IMA, or VOC_VOX
			string FileName,		// The name of the file to record_era
			int Fhandle,			// if greater than 0 file handle is passed in

			string prompt_to_play,	// prompt_to_play prior to recording
			string digmask,			// List of flush digits
			int ClearDigitBuffer,	// 0=leave in buffer, 1=flush, 2=detect digit after prompt_to_play

			string error_file,		// log any error to file
			int bargeInKillTime		// Play the prompt to the machine, stopping after this many ms
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::PlayToPotentialMachine Not Implemented in HmpElements - Returning Error");
				return TermCode.TM_ERROR;
			}
			// bargeInKillTime is passed to the native call unchanged.
			TermCode rc = CTIPlayToPotentialMachine(chdev, source, voice_format, FileName, Fhandle, prompt_to_play,
												 digmask, ClearDigitBuffer, error_file, bargeInKillTime);
			if (rc == TermCode.TM_ERROR && throwExceptions == true)
				throw new CTIException("PlayToPotentialMachine");
			if (rc == TermCode.TM_LCOFF && throwHangUp == true)
				throw new HangupException("PlayToPotentialMachine");

			return rc;
		}

		/// <summary>
		/// This function plays a prompt.  An input filter is then applied to the input.  If requested
		/// in JAC, a list of word is an input filter, otherwise a grammer file applies it
		/// is  the number of bytes to skip before the start of the buffer is reached
		/// 
		/// </summary>
		/// <param name="GrammerFile">The name of the JAC that specifies the words or phrase to listen for. Only JACs downloaded in real time are supported</param>
		/// <param name="chdev">The device to play the prompt over (SetHook)</param>
		/// <param name="ttsstr">The text string to speak</param>
		/// <param name="digmask">List of DTMFs to flush from input buffer prior to listening for input</param>
		/// <param name="ClearDigitBuffer">0=clear DTMFs prior to prompt and after prompt, 3= leave in buffer</param>
		/// <param name="EnableBargeIn">0=barge-in not allowed, 1=barge-in allowed</param>
		/// <param name="Timeout">The maximum number of milliseconds to wait for caller to speak. Setting this to -1 disables this feature.</param>
		/// <param name="error_file">Errors are logged to this file. If file = NULL, then error logging is disabled.</param>
		/// <param name="RecognizedWord">The recognized word</param>
		/// <param name="Score">Confidence score of the recognized word, 100=very good confidence</param>
		/// <param name="Voice">Name of voice to use, if NULL default voice is used.
		/// TTSLibrary=[Mon|Eli]				// Scansoft TTS library or Eloquent TTS library
		/// TTSDataCenter=[CT| NY]				// eloquent data center port to connect to
		/// TTSLanguage=[L1033-ENU | L1031-GER]	// language to use
		/// TTSVoice=[eloquent voice name]		// name of the eloquent voice to use
		/// Example: "TTSLibrary=Mon; TTSLanguage=L1033-ENU; TESVoice=Scottish";		// mono Library
		/// Example: "TTSLibrary=Eli; TTSDataCenter=CT; TTSLanguage=L1031-GER; TTSVoice=47f8"; // eloquent voice
		/// </param>
		public static TermCode PlayTTSAndRecognizeWord(
			string GrammerFile,			// " name of a file that specifies the grammer(s) to apply to recognition"
			int chdev, 					// device to record
			string ttsstr,				// TTS string to speak
			string digmask,				// List of flush digits
			int ClearDigitBuffer,		// 0=leave in buffer, 1=flush, 2=flush after prompt
			int EnableBargeIn,			// 0=barge-in not allowed, 1=barge in to stop the prompt
			int Timeout,				// Termination interval
			string error_file,			// log any error to file
			ref string RecognizedWord,	// Returs the word recgonized
			ref int Score,				// confidence level of recognized word, & will be -1 if the grammer fails
			string Voice				// Voice to apply to the TTS function call
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::PlayTTSAndRecognizeWord Not Implemented in HmpElements - Returning Error");
				return TermCode.TM_ERROR;
			}
			StringBuilder sbWord = new StringBuilder(100);
			// The Voice string is passed to the voice-aware native entry point. The overload
			// without Voice calls a different entry point.
			TermCode rc = CTIPlayTTSwVoiceAndRecognizeWord(GrammerFile, chdev, ttsstr,
												 digmask, ClearDigitBuffer, EnableBargeIn, Timeout, error_file, sbWord, ref Score,
												 Voice);

			// The exception messages name PlayAndRecognizeWord even though the method is
			// PlayTTSAndRecognizeWord. Logs and handlers that match on this text should expect
			// that name.
			if (rc == TermCode.TM_ERROR && throwExceptions == true)
				throw new CTIException("PlayAndRecognizeWord");
			if (rc == TermCode.TM_LCOFF && throwHangUp == true)
				throw new HangupException("PlayAndRecognizeWord");

			RecognizedWord = sbWord.ToString();
			return rc;
		}

		/// <summary>
		/// Same as abpve method, except supports wide character TTS string - Max length 2000 characters
		/// </summary>
		public static TermCode PlayTTSAndRecognizeWordW(
			string GrammerFile,			// " name of a file that specifies the grammer(s) to apply to recognition"
			int chdev, 					// device to record
			string ttsstr,				// TTS string to speak
			string digmask,				// List of flush digits
			int ClearDigitBuffer,		// 0=leave in buffer, 1=flush, 2=flush after prompt
			int EnableBargeIn,			// 0=barge-in not allowed, 1=barge in to stop the prompt
			int Timeout,				// Termination interval
			string error_file,			// log any error to file
			ref string RecognizedWord,	// Returs the word recgonized
			ref int Score,				// confidence level of recognized word, & will be -1 if the grammer fails
			string Voice				// Voice to apply to the TTS function call
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::PlayTTSAndRecognizeWordW Not Implemented in HmpElements - Returning Error");
				return TermCode.TM_ERROR;
			}
			StringBuilder sbWord = new StringBuilder(100);
			// This is the wide-character entry point. The summary limits the TTS string to 2000
			// characters, but nothing here checks that length.
			TermCode rc = CTIPlayTTSwVoiceAndRecognizeWordW(GrammerFile, chdev, ttsstr,
												 digmask, ClearDigitBuffer, EnableBargeIn, Timeout, error_file, sbWord, ref Score,
												 Voice);

			if (rc == TermCode.TM_ERROR && throwExceptions == true)
				throw new CTIException("PlayAndRecognizeWord");
			if (rc == TermCode.TM_LCOFF && throwHangUp == true)
				throw new HangupException("PlayAndRecognizeWord");

			RecognizedWord = sbWord.ToString();
			return rc;
		}

		/// <summary>
		/// This function plays a prompt.  An input filter is then applied to the input.  If requested
		/// in JAC, a list of word is an input filter, otherwise a grammer file applies it
		/// is  the number of bytes to skip before the start of the buffer is reached
		/// 
		/// </summary>
		/// <param name="GrammerFile">The name of the JAC that specifies the words or phrase to listen for. Only JACs downloaded in real time are supported</param>
		/// <param name="chdev">The device to play the prompt over (SetHook)</param>
		/// <param name="ttsstr">The text string to speak</param>
		/// <param name="digmask">List of DTMFs to flush from input buffer prior to listening for input</param>
		/// <param name="ClearDigitBuffer">0=clear DTMFs prior to prompt and after prompt, 3= leave in buffer</param>
		/// <param name="EnableBargeIn">0=barge-in not allowed, 1=barge-in allowed</param>
		/// <param name="Timeout">The maximum number of milliseconds to wait for caller to speak. Setting this to -1 disables this feature.</param>
		/// <param name="error_file">Errors are logged to this file. If file = NULL, then error logging is disabled.</param>
		/// <param name="RecognizedWord">The recognized word</param>
		/// <param name="Score">Confidence score of the recognized word, 100=very good confidence</param>
		public static TermCode PlayTTSAndRecognizeWord(
			string GrammerFile,			// " name of a file that specifies the grammer(s) to apply to recognition"
			int chdev, 					// device to record
			string ttsstr,				// TTS string to speak
			string digmask,				// List of flush digits
			int ClearDigitBuffer,		// 0=leave in buffer, 1=flush, 2=flush after prompt
			int EnableBargeIn,			// 0=barge-in not allowed, 1=barge in to stop the prompt
			int Timeout,				// Termination interval
			string error_file,			// log any error to file
			ref string RecognizedWord,	// Returs the word recgonized
			ref int Score				// confidence level of recognized word, & will be -1 if the grammer fails
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::PlayTTSAndRecognizeWord Not Implemented in HmpElements - Returning Error");
				return TermCode.TM_ERROR;
			}
			// The recognized word buffer holds 100 characters, the same as in the other
			// recognition overloads.
			StringBuilder sbWord = new StringBuilder(100);
			// This overload calls the entry point without a voice argument, so the back end
			// chooses the voice.
			TermCode rc = CTIPlayTTSAndRecognizeWord(GrammerFile, chdev, ttsstr,
												 digmask, ClearDigitBuffer, EnableBargeIn, Timeout, error_file, sbWord, ref Score);
			if (rc == TermCode.TM_ERROR && throwExceptions == true)
				throw new CTIException("PlayAndRecognizeWord");
			if (rc == TermCode.TM_LCOFF && throwHangUp == true)
				throw new HangupException("PlayAndRecognizeWord");

			RecognizedWord = sbWord.ToString();
			return rc;
		}

		/// <summary>
		/// This function plays a prompt.  An input filter is then applied to the input.  If requested
		/// in JAC, a list of word is an input filter, otherwise a grammer file applies it
		/// is  the number of bytes to skip before the start of the buffer is reached
		/// 
		/// Same as above, but handles wide-character TTS string
		///  Maximum length of 2000 characters
		/// </summary>
		/// <param name="GrammerFile">The name of the JAC that specifies the words or phrase to listen for. Only JACs downloaded in real time are supported</param>
		/// <param name="chdev">The device to play the prompt over (SetHook)</param>
		/// <param name="ttsstr">The text string to speak</param>
		/// <param name="digmask">List of DTMFs to flush from input buffer prior to listening for input</param>
		/// <param name="ClearDigitBuffer">0=clear DTMFs prior to prompt and after prompt, 3= leave in buffer</param>
		/// <param name="EnableBargeIn">0=barge-in not allowed, 1=barge-in allowed</param>
		/// <param name="Timeout">The maximum number of milliseconds to wait for caller to speak. Setting this to -1 disables this feature.</param>
		/// <param name="error_file">Errors are logged to this file. If file = NULL, then error logging is disabled.</param>
		/// <param name="RecognizedWord">The recognized word</param>
		/// <param name="Score">Confidence score of the recognized word, 100=very good confidence</param>
		public static TermCode PlayTTSAndRecognizeWordW(
			string GrammerFile,			// " name of a file that specifies the grammer(s) to apply to recognition"
			int chdev, 					// device to record
			string ttsstr,				// TTS string to speak
			string digmask,				// List of flush digits
			int ClearDigitBuffer,		// 0=leave in buffer, 1=flush, 2=flush after prompt
			int EnableBargeIn,			// 0=barge-in not allowed, 1=barge in to stop the prompt
			int Timeout,				// Termination interval
			string error_file,			// log any error to file
			ref string RecognizedWord,	// Returs the word recgonized
			ref int Score				// confidence level of recognized word, & will be -1 if the grammer fails
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::PlayTTSAndRecognizeWordW Not Implemented in HmpElements - Returning Error");
				return TermCode.TM_ERROR;
			}
			StringBuilder sbWord = new StringBuilder(100);
			// This is the wide-character call without a voice argument.
			TermCode rc = CTIPlayTTSAndRecognizeWordW(GrammerFile, chdev, ttsstr,
												 digmask, ClearDigitBuffer, EnableBargeIn, Timeout, error_file, sbWord, ref Score);
			if (rc == TermCode.TM_ERROR && throwExceptions == true)
				throw new CTIException("PlayAndRecognizeWord");
			if (rc == TermCode.TM_LCOFF && throwHangUp == true)
				throw new HangupException("PlayAndRecognizeWord");

			RecognizedWord = sbWord.ToString();
			return rc;
		}

		/// <summary>
		/// This function gets number of bytes played over a device, after playback is stopped/completed(CallProgress, DTMFs, hang up)
		/// </summary>
		/// <param name="chdev">The device handle of completed play/prompt.  Prompt/play must be complete</param>
		public static int GetBytesPlayed(
			int chdev
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::GetBytesPlayed Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			// The native byte count is returned with no exception check, so -1 may mean either an
			// error or an unsupported back end.
			int rc = CTIGetBytesPlayed(chdev);
			return rc;
		}

		/// <summary>
		/// This function sets the dial option, this has to be set prior to OriginateCall
		/// </summary>
		/// <param name="dialoption">Dial options can be DP or DT or DX_MF, or can be a pause, or can be options for
		/// call progress detection.  The following options are used to set call progress parameters</param>
		/// <returns></returns>
		public static int SetDialOption(
			string dialoption)
		{
			int rc = -1;
			// The option is set before dialing and takes no device handle, so it is passed to the
			// back end as a global setting.
			if (Library == CTI32NetLib.Library.HmpElements)
                rc = HmpInterface.SetDialOption(dialoption);
			else
				rc = CTISetDialOption(dialoption);
			return rc;
		}

		/// <summary>
		/// Get last cause value
		/// </summary>
		/// <param name="chdev">Voice channel device handle</param>
		/// <param name="message">Message updated with pertinent information</param>
		/// <returns></returns>
		public static int GetLastCauseValue(
			int chdev,		// (IN) the device handle of the voice device requiring info
			ref string message)	// (OUT) pertinent information
		{
			int rc = -1;
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				rc = HmpInterface.GetLastCauseValue(chdev, ref message);
			}
			else
			{
				// The cause text gets 50 characters. message is overwritten even if rc reports a
				// failure.
				StringBuilder sbMsg = new StringBuilder(50);
				rc = CTIGetLastCauseValue(chdev, sbMsg);
				message = sbMsg.ToString();
			}
			return rc;
		}

		/// <summary>
		/// This registers a tone definition under toneId on whichever back end is active. The
		/// result is returned without an exception check, so the caller must test rc.
		/// </summary>
		public static int SetGlobalTone(
			int toneId,			// (IN) a unique indentifier for this tone
			int freq1,			// (IN) the primary frequency
			int freq1dev,		// (IN) the device the primary tone will be played over - must be the same device as freq2
			int freq2,			// (IN) the secondary frequency
			int freq2dev,		// (IN) the device the secondary tone will be played over
			int ontime,			// (IN) the length of time that the device should play the tone
			int ontimedev,		// (IN) the device that the tone will be played over
			int offtime,		// (IN) the length of time that the device should not play the tone
			int offtimedev,		// (IN) the device that the tone will be played over
			int repeating,		// (IN) whether or not to repeat the tone after the off time
			int trailEdge		// (IN) whether or not the trailing edge of the tone should be smoothed (more expensive)
			)
		{
			int rc = -1;
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.SetGlobalTone(toneId, freq1, freq1dev, freq2, freq2dev, ontime, ontimedev, offtime, offtimedev, repeating, trailEdge);
			else
				rc = CTISetGlobalTone(toneId, freq1, freq1dev, freq2, freq2dev, ontime, ontimedev, offtime, offtimedev, repeating, trailEdge);
			return rc;
		}

		/// <summary>
		/// Method to get a tone digit, currently not implemented with HmpElements
		/// </summary>
		public static int GetToneDigit(
			int chdev
			)
		{
			// This returns -1 on HMP. On Dialogic the native value is passed through unchecked.
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::GetToneDigit Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			return CTIGetToneDigit(chdev);
		}

		/// <summary>
		/// Method to determine if a tone has completed
		/// 0 if the tone is still being played, 1 if the tone play was completed
		/// </summary>
		public static int IsToneComplete(
			int chdev,			// (IN) the device to play the tone to
			int toneId			// (IN) a unique indentifier for this tone
			)
		{
			// Besides the documented 0 and 1, -1 is returned on HMP, where this call is not
			// implemented.
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::IsToneComplete Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			return CTIIsToneComplete(chdev, toneId);
		}

		/// <summary>
		/// This function times how long a device is on a call/hook
		/// </summary>
		/// <param name="dev">device to time</param>
		public static int CallTime(
			int dev			// device to get amount of time on the device
			)
		{
			int rc = -1;
			// The elapsed call time is returned from whichever back end is active, with no error
			// check.
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.CallTime(dev);
			else
				rc = CTICallTime(dev);
			return rc;
		}

		/// <summary>
		/// This simple function is used to append a wav file to an already existing wav file by
		/// copying the bytes of the "fileToAppend" to the "fileToAppendTo"
		/// 
		/// A wav file always consists of a header of 44 bytes.  While appending, this function copies
		/// the bytes after the header and puts the header on top
		/// </summary>
		/// <param name="fileToAppendTo">Existing wav file</param>
		/// <param name="fileToAppend"> Wav file to be appended</param>
		public static int AppendToWave(
			string fileToAppendTo,
			string fileToAppend
			)
		{
			int rc = -1;
			// Both back ends handle the append. Failure is reported only through rc, never by an
			// exception.
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.AppendToWave(fileToAppendTo, fileToAppend);
			else
				rc = CTIAppendToWave(fileToAppendTo, fileToAppend);
			return rc;
		}

		/// <summary>
		/// This function send a plays a TTS statement over the audio path
		/// </summary>
		/// <param name="chdev">The voice device to play the text-to-speech string over (SetHook, Incoming, or Outbound)</param>
		/// <param name="TTSstr">The text-to-speech string to send</param>
		/// <param name="TermDigits">A list of DTMFs that will terminate the function upon detection.</param>
		/// <param name="ClearDigitBuffer">0=clear DTMFs prior to prompt and after prompt, 3= leave in buffer</param>
		/// <param name="error_file">Errors are logged to this file. If file = NULL, then error logging is disabled.</param>
		public static TermCode PlayTTS(
			int chdev,			// the voice device to play the TTS string over
			string TTSstr,			// the TTS string to convert
			string TermDigits,		// terminating digits
			int ClearDigitBuffer,	// 0 = Leave termination digits in DTMF buffer
			string error_file		// File to log any errors to - NULL if no error log file
			)
		{
			// On HMP the whole call is handed to PlayTTSW and returned from there. The TM_ERROR
			// and TM_LCOFF checks below run only on the Dialogic path.
			if (Library == CTI32NetLib.Library.HmpElements)
				return PlayTTSW(chdev, TTSstr, TermDigits, ClearDigitBuffer, error_file);
			TermCode rc = CTIPlayTTS(chdev, TTSstr, TermDigits, ClearDigitBuffer, error_file);
			if (rc == TermCode.TM_ERROR && throwExceptions == true)
				throw new CTIException("PlayTTS");
			if (rc == TermCode.TM_LCOFF && throwHangUp == true)
				throw new HangupException("PlayTTS");
			return rc;
		}

		/// <summary>
		/// This function puts the TTS string into a file
		/// </summary>
		/// <param name="TTSstr">The text-to-speech text string</param>
		/// <param name="outputFile">The file to create containing the TTS audio</param>
		/// <param name="voice" > Name of voice to use, if NULL default voice is used.
		/// TTSLibrary=[Mon|Eli]				// Scansoft TTS library or Eloquent TTS library
		/// TTSDataCenter=[CT| NY]				// eloquent data center port to connect to
		/// TTSLanguage=[L1033-ENU | L1031-GER]	// language to use
		/// TTSVoice=[eloquent voice name]		// name of the eloquent voice to use
		/// Example: "TTSLibrary=Mon; TTSLanguage=L1033-ENU; TESVoice=Scottish";		// mono Library
		/// Example: "TTSLibrary=Eli; TTSDataCenter=CT; TTSLanguage=L1031-GER; TTSVoice=47f8"; // eloquent voice
		/// </param>
		public static int FileTTS(
			string TTSstr,		// the TTS string to convert
			string outputFile,	// output file
			string voice		// Voice to use when converting the TTS
			)
		{
			int rc = -1;
			if (Library == CTI32NetLib.Library.HmpElements)
				rc = HmpInterface.FileTTSW(TTSstr, outputFile, voice);
			else
				rc = CTIFileTTSW(TTSstr, outputFile, voice);
			return rc;
		}

		/// <summary>
		/// Method to re-start the BChannel, if issued on first Unit of a span, starts all BChannels
		/// </summary>
		/// <param name="chdev">Voice device handle</param>
		public static int RestartBChannelChdev(
			int chdev			// (IN) Voice device handle
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::RestartBChannelChdev Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			int rc = CTIRestartBChannelChdev(chdev);
			// Any nonzero result counts as failure when throwExceptions is set.
			if (rc != 0 && throwExceptions == true)
				throw new CTIException("RestartBChannelChdev");

			return rc;
		}

		/// <summary>
		/// Method to send all log files from the previous 7 days to a NT User, using cti_settings.ini to set
		/// the mail server and email servers.
		/// 
		/// Method will email the NT userid@company.example
		/// 
		/// Where userid is the NT UserID
		/// and company is set in the cti_settings.ini file in the section [EMAIL]
		/// You can set mailTo to be the NT userid.  Method appends @companyName in CTI32 private profile [EMAIL]
		/// 
		/// 
		/// [EMAIL]
		/// mailServer=mailhost	;Pointer to the Mail Server to be used
		/// mailFrom=supiervisor		;This is the user that Emails are sent from on mailServer
		/// mailTo=UserName			;This is the user the emails will be sent to @companyName
		/// companyName=@company.example	;Company name
		///</summary>
		public static int ZipAndSendLogs(
			string send_to,		// NT userid, email id appended in CTI32 private profile as send_to@EmailDomain=.....
			string mail_server,	// if not null, over ride profile setting of mail server
			string mail_from		// if not null, over ride profile setting
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::ZipAndSendLogs Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			int rc = CTIZipAndSendLogs(send_to, mail_server, mail_from);
			// The exception text is CTIZipAndSendLogs, which differs from the method name.
			if (rc != 0 && throwExceptions == true)
				throw new CTIException("CTIZipAndSendLogs");

			return rc;
		}

		/// <summary>
		/// Method to send the CTI32 statitics report out to a NT User, using cti_settings.ini to set
		/// the mail server and email servers.
		/// 
		/// Method will email the NT userid@company.example
		/// 
		/// Where userid is the NT UserID
		/// and company is set in the cti_settings.ini file in the section [EMAIL]
		/// You can set mailTo to be the NT userid.  Method appends @companyName in CTI32 private profile [EMAIL]
		/// 
		/// 
		/// [EMAIL]
		/// mailServer=mailhost	;Pointer to the Mail Server to be used
		/// mailFrom=supiervisor		;This is the user that Emails are sent from on mailServer
		/// mailTo=UserName			;This is the user the emails will be sent to @companyName
		/// companyName=@company.example	;Company name
		///</summary>
		public static int SendStatsReport(
			int Year,			// year of report to send out
			int Month,			// month of report to send out
			int Day,			// day of report to send out
			string send_to,		// NT userid, email id appended in CTI32 private profile as send_to@EmailDomain=.....
			int include_attachment,		// If FALSE, the report is not attached, if TRUE, the report is attached
			string mail_server,	// if not null, over ride profile setting of mail server
			string mail_from		// if not null, over ride profile setting
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::SendStatsReport Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			// Year, Month and Day are passed unchecked as separate integers. Nothing here checks
			// that they form a valid date.
			int rc = CTISendStatsReport(Year, Month, Day, send_to, include_attachment, mail_server, mail_from);
			if (rc != 0 && throwExceptions == true)
				throw new CTIException("SendStatsReport");

			return rc;
		}

		/// <summary>
		/// Method to send a D Channel trace to an NT User, using cti_setting.ini to set
		/// the mail server and email servers.
		/// 
		/// Method will email the NT userid@company.example
		/// 
		/// Where userid is the NT UserID
		/// and company is set in the cti_settings.ini file in the section [EMAIL]
		/// You can set mailTo to be the NT userid.  Method appends @companyName in CTI32 private profile [EMAIL]
		/// 
		/// 
		/// [EMAIL]
		/// mailServer=mailhost	;Pointer to the Mail Server to be used
		/// mailFrom=supiervisor		;This is the user that Emails are sent from on mailServer
		/// mailTo=UserName			;This is the user the emails will be sent to @companyName
		/// companyName=@company.example	;Company name
		///</summary>
		public static int DChannelTrace(
			int brdnum,			// the brdnum of the span to capture
			string send_to,		// NT userid, email id appended in CTI32 private profile as send_to@EmailDomain=.....
			string mail_server,	// if not null, over ride profile setting of mail server
			string mail_from		// if not null, over ride profile setting
			)
		{
			if (Library == CTI32NetLib.Library.HmpElements)
			{
				LogMessage("cti::DChannelTrace Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			// Unlike the other email methods, this one never throws. A nonzero rc must be checked
			// by the caller.
			int rc = CTIDChannelTrace(brdnum, send_to, mail_server, mail_from);
			return rc;
		}
	}
}
