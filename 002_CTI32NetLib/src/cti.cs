/*
 * Exposes static telephony channel operations: start and stop, voice ports, hook control, playing
 * and recording, digit collection, dialing and email. Each operation picks a backend from the
 * Library setting, calling HmpInterface when it is HmpElements and the CTI-prefixed functions
 * otherwise. Most methods then turn result codes into exceptions: TM_ERROR or a failure code
 * raises CTIException when throwExceptions is set, and TM_LCOFF raises HangupException when
 * throwHangUp is set. Overloads taking byte[] pin the array while the CTI function runs. Three
 * static events keep their handler lists in shared fields updated without locks, and LogMessage
 * formats text for the current log handlers.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;

using HmpInterface = HmpElements.Interface;

namespace CTI32NetLib
{
	public partial class cti
	{
		/// <summary>
		/// Custom add and remove accessors update logMessageHandlers with a compare-and-swap loop,
		/// so handlers can be added or removed from several threads without taking a lock.
		/// </summary>
		public static event LogMessageEvent LogMessageEvent

		{

			add
			{
				LogMessageEvent current, updated;
				// Each pass takes a snapshot of the field and builds a new delegate from it.
				// CompareExchange stores the new delegate only if the field still holds that
				// snapshot. If another thread swapped in a different list meanwhile, the loop
				// retries from that list, so no concurrent subscription is lost.
				do
				{
					current = logMessageHandlers;
					// Combine with a null current yields value itself, so the first subscriber
					// becomes the whole invocation list.
					updated = (LogMessageEvent) System.Delegate.Combine(current, value);
				}
				while (Interlocked.CompareExchange(ref logMessageHandlers, updated, current) != current);
			}

			remove
			{
				LogMessageEvent current, updated;
				do
				{
					current = logMessageHandlers;
					// Remove drops the last occurrence of value from the list. Removing the only
					// handler leaves null, and removing a handler that was never added leaves the
					// list unchanged.
					updated = (LogMessageEvent) System.Delegate.Remove(current, value);
				}
				while (Interlocked.CompareExchange(ref logMessageHandlers, updated, current) != current);
			}

		}

		/// <summary>
		/// Same lock-free add and remove pattern as LogMessageEvent, applied to ctiRouteHandlers.
		/// </summary>
		public static event OnCtiRoute OnCtiRoute

		{

			add
			{
				OnCtiRoute current, updated;
				do
				{
					// A fresh read on every pass matters here: reusing a stale value would make
					// the CompareExchange check fail forever.
					current = ctiRouteHandlers;
					updated = (OnCtiRoute) System.Delegate.Combine(current, value);
				}
				while (Interlocked.CompareExchange(ref ctiRouteHandlers, updated, current) != current);
			}

			remove
			{
				OnCtiRoute current, updated;
				do
				{
					current = ctiRouteHandlers;
					updated = (OnCtiRoute) System.Delegate.Remove(current, value);
				}
				while (Interlocked.CompareExchange(ref ctiRouteHandlers, updated, current) != current);
			}

		}

		/// <summary>
		/// Same lock-free pattern again, applied to ctiHalfRouteHandlers.
		/// </summary>
		public static event OnCtiHalfRoute OnCtiHalfRoute

		{

			add
			{
				OnCtiHalfRoute current, updated;
				do
				{
					current = ctiHalfRouteHandlers;
					updated = (OnCtiHalfRoute) System.Delegate.Combine(current, value);
				}
				while (Interlocked.CompareExchange(ref ctiHalfRouteHandlers, updated, current) != current);
			}

			remove
			{
				OnCtiHalfRoute current, updated;
				do
				{
					current = ctiHalfRouteHandlers;
					updated = (OnCtiHalfRoute) System.Delegate.Remove(current, value);
				}
				while (Interlocked.CompareExchange(ref ctiHalfRouteHandlers, updated, current) != current);
			}

		}

		/// <summary>
		/// The private constructor stops callers from creating instances; every member shown is
		/// static.
		/// </summary>
		private cti()
		{
		}

		/// <summary>
		/// Formats the text and hands the result to every subscribed log handler. With no
		/// subscribers the message is dropped.
		/// </summary>
		internal static void LogMessage(string s, params object[] args)
		{
			// Formatting runs before the handler check, so a malformed format string throws
			// FormatException even when nobody listens. For example, LogMessage("port {0}", 3)
			// produces "port 3".
			string logMsg = string.Format(s, args);
			// The field is read once, so a handler removed on another thread cannot leave it null
			// between the check and the call.
			LogMessageEvent handlers = logMessageHandlers;
			if (handlers!=null)
				handlers(logMsg);
		}


		/// <summary>
		/// Returns the CTI result unchanged and never converts a failure into an exception. The
		/// HmpElements backend always reports -1 without sending anything.
		/// </summary>
		public static int SendEmail(string to,string from,string sub,string msg,string attachment,string mail_server)
		{
			if (Library == Library.HmpElements)
			{
				cti.LogMessage("cti::SendEmail Not Implemented in HmpElements - Returning Error");
				return -1;
			}

			// A nonzero result is handed back as is even when throwExceptions is set, so callers
			// must check it themselves.
			int ret = CTISendEmail(to, from, sub, msg, attachment, mail_server);
			return ret;
		}

		//Start
		public static int Start(string logfile_name, int screen_flag, string path_to_deadairfiles, int DoSetChannelState)
		{
			if (Library == Library.HmpElements)
			{
				// The HmpElements path reports 0; a failed connection or a second start throws
				// from HmpInterface itself.
				HmpInterface.Start();
				return 0;
			}

			// Any nonzero result counts as failure. With throwExceptions set it becomes a
			// CTIException; otherwise the code goes back to the caller.
			int ret = CTIStart(logfile_name, screen_flag, path_to_deadairfiles, DoSetChannelState);
			if (ret != 0 && throwExceptions)
			{
				throw new CTIException("Start");
			}
			return ret;			
		}

		//Stop
		public static int Stop()
		{
			// The HmpElements path always returns 0, so a caller checking the return value sees
			// success unless HmpInterface.Stop throws.
			if(Library==Library.HmpElements)
			{
				HmpInterface.Stop();
				return 0;
			}

			int ret = CTIStop();
			// Like Start, any nonzero code counts as a failure here.
			if (ret!=0 && throwExceptions)
			{
				throw new CTIException("Stop");
			}

			return ret;			
		}

		//CheckLicense
		public static int CheckLicense()
		{
			// Reports success on HmpElements without any check, so callers that proceed on a zero
			// result continue on that backend.
			if (Library == Library.HmpElements)
			{
				cti.LogMessage("cti::CheckLicense Not Implemented in HmpElements - Returning Success");
				return 0;
			}

			// The CTI license result is returned without exception conversion, even when
			// throwExceptions is set.
			int ret = CTICheckLicense();			
			return ret;					
		}

		//OpenVoicePort
		public static int OpenVoicePort(string portname,int board,int perfectcall)
		{
			// Only -1 counts as failure here, unlike CloseVoicePort, where any nonzero result
			// does. Every other value is returned as is.
			int ret = -1;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.OpenVoicePort(portname,board,perfectcall);
			}
			else
			{
				ret = CTIOpenVoicePort(portname,board,perfectcall);
			}
			
			if(ret==-1 && throwExceptions)
			{
				throw new CTIException("OpenVoicePort");
			}

			return ret;
		}

		//CloseVoicePort
		public static int CloseVoicePort(int chdev)
		{
			int ret = -1;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.CloseVoicePort(chdev);
			}
			else
			{
				ret = CTICloseVoicePort(chdev);
			}
			// Any nonzero result is a failure, so a backend returning a positive code also throws
			// when throwExceptions is set.
			if(ret!=0 && throwExceptions)
			{
				throw new CTIException("CloseVoicePort");
			}

			return ret;
		}

		//SetHook
		public static int SetHook(int chdev,cti.HookState hook)
		{
			// Neither SetHook overload converts results into exceptions; the caller must check the
			// returned code.
			int ret = -1;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.SetHook(chdev,hook);
			}
			else
			{
				// The CTI backend takes an integer state: OFFHOOK maps to 1 and every other
				// HookState maps to 0. HmpInterface receives the enum itself.
				int state = 0;
				if(hook==HookState.OFFHOOK)
				{
					state = 1;
				}

				ret = CTISetHook(chdev,state);
			}

			return ret;
		}

		/// <summary>
		/// Uses the same hook mapping as the two-argument overload and also forwards causeCode,
		/// through CTISetHookEx on the CTI backend.
		/// </summary>
		public static int SetHook(int chdev,cti.HookState hook, int causeCode)
		{
			int ret = -1;
			if (Library==Library.HmpElements)
			{
				ret = HmpInterface.SetHook(chdev, hook, causeCode);
			}
			else
			{
				int state = 0;
				if(hook==HookState.OFFHOOK)
				{
					state = 1;
				}

				ret = CTISetHookEx(chdev,state,causeCode);
			}

			return ret;
		}



		//Play (MemPtr)
		public static cti.TermCode Play(int chdev,cti.Source source,cti.VoiceFormat voice_format,string FileName,int Fhandle,string prompt_to_play,string digmask,int ClearDigitBuffer,string error_file)
		{			
			cti.TermCode ret = cti.TermCode.TM_ERROR;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.Play(chdev,source,voice_format,FileName,Fhandle,prompt_to_play,digmask,ClearDigitBuffer,error_file);
			}
			else
			{
				ret = CTIPlay(chdev,source,voice_format,FileName,Fhandle,prompt_to_play,digmask,ClearDigitBuffer,error_file);
			}

			// TM_ERROR raises CTIException only when throwExceptions is set, and TM_LCOFF raises
			// HangupException only when throwHangUp is set. Every other TermCode is returned to
			// the caller, as are these two when their flag is clear.
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("Play");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("Play");
			}

			return ret;
		}

		//Play (byte[])
		public static cti.TermCode Play(int chdev,cti.Source source,cti.VoiceFormat voice_format,byte[] buffer,int Fhandle,string prompt_to_play,string digmask,int ClearDigitBuffer,string error_file)
		{
			// No initial value is needed because both branches assign ret before the checks read
			// it.
			cti.TermCode ret;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.Play(chdev,source,voice_format,buffer,Fhandle,prompt_to_play,digmask,ClearDigitBuffer,error_file);
			}
			else
			{
				// Pinning stops the garbage collector from moving the array while CTIPlay works on
				// its raw address. The address is valid only until Free, so the native side must
				// be done with it when the call returns.
				GCHandle handle = GCHandle.Alloc(buffer,GCHandleType.Pinned);
				try
				{
					IntPtr localBuffer = handle.AddrOfPinnedObject();
					ret = CTIPlay(chdev,source,voice_format,localBuffer,Fhandle,prompt_to_play,digmask,ClearDigitBuffer,error_file);
				}
				finally
				{
					// Free runs in finally so the pin is released even if the call throws. A
					// pinned handle that is never freed keeps the array fixed in memory.
					handle.Free();
				}
			}

			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("Play");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("Play");
			}

			return ret;
		}

		//WaitForRing
		public static int WaitForRing(int chdev,int NumRings,int Timeout)
		{
			// Returns the backend result without exception conversion, whatever throwExceptions
			// and throwHangUp are set to.
			int ret = -1;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.WaitForRing(chdev,NumRings,Timeout);
			}
			else
			{
				ret = CTIWaitForRing(chdev,NumRings,Timeout);
			}

			return ret;
		}

		//GetDigits
		public static cti.TermCode GetDigits(int chdev,int MaxDigits,decimal MaxTime,decimal IDDTimeout,string TermDigits,ref string buffer,int ClearDigitBuffer)
		{
			cti.TermCode ret = TermCode.TM_ERROR;
			if(Library==Library.HmpElements)
			{
				// HmpElements receives the decimal times unchanged and true for
				// InterDigitTimeoutStartsAfterFirstDigit; this overload offers no other choice for
				// that flag.
				ret = HmpInterface.GetDigits(chdev,MaxDigits,MaxTime,IDDTimeout,TermDigits,ref buffer,ClearDigitBuffer,true);
			}
			else
			{
				// The CTI backend writes digits into a StringBuilder with an initial capacity of
				// 100. Its contents replace buffer after the call, so any text the caller passed
				// in is discarded.
				StringBuilder sb = new StringBuilder(100);
				// Convert.ToInt32 rounds a decimal to the nearest integer, with ties going to
				// even: a MaxTime of 2.5 becomes 2 and 3.5 becomes 4. A value outside the int
				// range throws OverflowException before any backend call.
				ret = CTIGetDigits(chdev,MaxDigits,Convert.ToInt32(MaxTime),Convert.ToInt32(IDDTimeout),TermDigits,sb,ClearDigitBuffer);
				buffer = sb.ToString();
			}
																			
			if(ret==cti.TermCode.TM_ERROR  && throwExceptions)
			{
				throw new CTIException("GetDigits");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("GetDigits");
			}
			return ret;
		}

		/// <summary>
		/// Takes integer timeouts and lets the caller choose when the inter-digit timeout starts;
		/// only HmpElements acts on it.
		/// </summary>
		public static cti.TermCode GetDigits(int chdev, int MaxDigits, int MaxTime, int IDDTimeout, string TermDigits, ref string buffer, int ClearDigitBuffer, bool InterDigitTimeoutStartsAfterFirstDigit)
		{
			cti.TermCode ret = TermCode.TM_ERROR;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.GetDigits(chdev, MaxDigits, MaxTime, IDDTimeout, TermDigits, ref buffer, ClearDigitBuffer, InterDigitTimeoutStartsAfterFirstDigit);
			}
			else
			{
				// No backend call is made, so ret stays TM_ERROR and buffer is left untouched.
				// This path throws CTIException when throwExceptions is set and otherwise returns
				// TM_ERROR.
				cti.LogMessage("cti::GetDigits() Overload w InterDigitTimeoutStartsAfterFirstDigit Not Implemented in CTI32 - Returning Error");
			}
																			
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("GetDigits");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("GetDigits");
			}
			return ret;
		}

		/// <summary>
		/// Returns the backend count directly, with no exception conversion.
		/// </summary>
		public static int DigitBufferCount(int chdev)
		{
			if(Library==Library.HmpElements)
			{
				return HmpInterface.DigitBufferCount(chdev);
			}

			return CTIDigitBufferCount(chdev);
		}

		//Record (MemPtr)
		public static cti.TermCode Record(int chdev,cti.Source source,cti.VoiceFormat voice_format,string FileName,int Fhandle,int prompt,int MaxTime,decimal MaxSilence,string digmask,int ClearDigitBuffer,int beep,string error_file,ref int bytes_recorded,ref int talk_time)
		{
			cti.TermCode ret = cti.TermCode.TM_ERROR;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.Record(chdev,source,voice_format,FileName,Fhandle,prompt,MaxTime,MaxSilence,digmask,ClearDigitBuffer,beep,error_file,ref bytes_recorded,ref talk_time);
			}
			else
			{
				// bytes_recorded and talk_time are passed by reference for the backend to write
				// into. The CTI call receives MaxSilence only after
				// ConvertToCTI32MilliSecondsParam, while the HmpElements call above receives the
				// decimal itself.
				ret = CTIRecord(chdev,source,voice_format,FileName,Fhandle,prompt,MaxTime,ConvertToCTI32MilliSecondsParam(MaxSilence),digmask,ClearDigitBuffer,beep,error_file,ref bytes_recorded,ref talk_time);
			}
			
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("Record");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("Record");
			}

			return ret;
		}

		//Record (byte[])
		public static cti.TermCode Record(int chdev,cti.Source source,cti.VoiceFormat voice_format,byte[] buffer,int Fhandle,int prompt,int MaxTime,decimal MaxSilence,string digmask,int ClearDigitBuffer,int beep,string error_file,ref int bytes_recorded,ref int talk_time)
		{
			cti.TermCode ret;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.Record(chdev,source,voice_format,buffer,Fhandle,prompt,MaxTime,ConvertToCTI32MilliSecondsParam(MaxSilence),digmask,ClearDigitBuffer,beep,error_file,ref bytes_recorded,ref talk_time);
			}
			else
			{
				// The array stays pinned for the whole recording call, as in the byte[] Play
				// overload, and is released in finally.
				GCHandle handle = GCHandle.Alloc(buffer,GCHandleType.Pinned);
				try
				{
					IntPtr localBuffer = handle.AddrOfPinnedObject();
					ret = CTIRecord(chdev,source,voice_format,localBuffer,Fhandle,prompt,MaxTime,ConvertToCTI32MilliSecondsParam(MaxSilence),digmask,ClearDigitBuffer,beep,error_file,ref bytes_recorded,ref talk_time);
				}
				finally
				{
					handle.Free();
				}
			}

			// Same error and hangup checks as Play, applied to the recording result.
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("Record");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("Record");
			}

			return ret;
		}

		//PlayError
		public static cti.TermCode PlayError(int chdev,string system_error_file,cti.VoiceFormat voice_format)
		{
			// Only the CTI backend plays this. HmpElements logs and returns TM_ERROR before the
			// exception checks, so it never throws, even with throwExceptions set.
			if(Library==Library.HmpElements)
			{
				cti.LogMessage("cti::PlayError Not Implemented in HmpElements - Returning Error");
				return cti.TermCode.TM_ERROR;
			}

			cti.TermCode ret = CTIPlayError(chdev,system_error_file,voice_format);
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayError");
			}

			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayError");
			}

			return ret;
		}

		//PlayNumber (MemPtr)
		public static cti.TermCode PlayNumber(int chdev,cti.Source source,cti.VoiceFormat voice_format,string MemPtr,int Fhandle,string str,string format_spoken,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			cti.TermCode ret = cti.TermCode.TM_ERROR;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.PlayNumber(chdev,source,voice_format,MemPtr,Fhandle,str,format_spoken,TermDigits,ClearDigitBuffer,error_file);
			}
			else
			{
				ret = CTIPlayNumber(chdev,source,voice_format,MemPtr,Fhandle,str,format_spoken,TermDigits,ClearDigitBuffer,error_file);
			}

			// Same TM_ERROR and TM_LCOFF checks as Play.
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayNumber");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayNumber");
			}

			return ret;
		}

		//PlayNumber (byte[])
		public static cti.TermCode PlayNumber(int chdev,cti.Source source,cti.VoiceFormat voice_format,byte[] buffer,int Fhandle,string str,string format_spoken,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			cti.TermCode ret;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.PlayNumber(chdev,source,voice_format,buffer,Fhandle,str,format_spoken,TermDigits,ClearDigitBuffer,error_file);
			}
			else
			{
				// Pinned only on the CTI path, because HmpInterface takes the managed array
				// directly.
				GCHandle handle = GCHandle.Alloc(buffer,GCHandleType.Pinned);
				try
				{
					IntPtr localBuffer = handle.AddrOfPinnedObject();
					ret = CTIPlayNumber(chdev,source,voice_format,localBuffer,Fhandle,str,format_spoken,TermDigits,ClearDigitBuffer,error_file);
				}
				finally
				{
					handle.Free();
				}
			}

			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayNumber");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayNumber");
			}

			return ret;
		}

		//PlayNumberSpanish (MemPtr)
		public static cti.TermCode PlayNumberSpanish(int chdev,cti.Source source,cti.VoiceFormat voice_format,string MemPtr,int Fhandle,string str,string format_spoken,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			// HmpElements returns TM_ERROR at once and skips the exception checks below,
			// regardless of throwExceptions.
			if(Library==Library.HmpElements)
			{
				cti.LogMessage("cti::PlayNumberSpanish Not Implemented in HmpElements - Returning Error");
				return cti.TermCode.TM_ERROR;
			}

			cti.TermCode ret = CTIPlayNumberSpanish(chdev,source,voice_format,MemPtr,Fhandle,str,format_spoken,TermDigits,ClearDigitBuffer,error_file);
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayNumber");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayNumber");
			}

			return ret;
		}

		//PlayNumberSpanish (byte[])
		public static cti.TermCode PlayNumberSpanish(int chdev,cti.Source source,cti.VoiceFormat voice_format,byte[] buffer,int Fhandle,string str,string format_spoken,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			if(Library==Library.HmpElements)
			{
				cti.LogMessage("cti::PlayNumberSpanish Not Implemented in HmpElements - Returning Error");
				return cti.TermCode.TM_ERROR;
			}

			cti.TermCode ret;
			// Only the CTI path exists here, so once the HmpElements check has passed the array is
			// always pinned.
			GCHandle handle = GCHandle.Alloc(buffer,GCHandleType.Pinned);
			try
			{
				IntPtr localBuffer = handle.AddrOfPinnedObject();
				ret = CTIPlayNumberSpanish(chdev,source,voice_format,localBuffer,Fhandle,str,format_spoken,TermDigits,ClearDigitBuffer,error_file);
			}
			finally
			{
				handle.Free();
			}

			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayNumber");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayNumber");
			}

			return ret;
		}

		//PlayOrdinal (MemPtr)
		public static cti.TermCode PlayOrdinal(int chdev,cti.Source source,cti.VoiceFormat voice_format,string MemPtr,int Fhandle,string str,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			cti.TermCode ret = cti.TermCode.TM_ERROR;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.PlayOrdinal(chdev,source,voice_format,MemPtr,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}
			else
			{
				ret = CTIPlayOrdinal(chdev,source,voice_format,MemPtr,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}

			// Same TM_ERROR and TM_LCOFF checks as Play.
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayOrdinal");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayOrdinal");
			}

			return ret;
		}

		//PlayOrdinal (byte[])
		public static cti.TermCode PlayOrdinal(int chdev,cti.Source source,cti.VoiceFormat voice_format,byte[] buffer,int Fhandle,string str,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			cti.TermCode ret;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.PlayOrdinal(chdev,source,voice_format,buffer,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}
			else
			{
				// Pinned for the length of CTIPlayOrdinal and freed in finally, as in the other
				// byte[] overloads.
				GCHandle handle = GCHandle.Alloc(buffer,GCHandleType.Pinned);
				try
				{
					IntPtr localBuffer = handle.AddrOfPinnedObject();
					ret = CTIPlayOrdinal(chdev,source,voice_format,localBuffer,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
				}
				finally
				{
					handle.Free();
				}
			}

			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayOrdinal");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayOrdinal");
			}

			return ret;
		}

		//PlayDate (MemPtr)
		public static cti.TermCode PlayDate(int chdev,cti.Source source,cti.VoiceFormat voice_format,string MemPtr,int Fhandle,string str,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			cti.TermCode ret = cti.TermCode.TM_ERROR;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.PlayDate(chdev,source,voice_format,MemPtr,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}
			else
			{
				ret = CTIPlayDate(chdev,source,voice_format,MemPtr,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}

			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayDate");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayDate");
			}

			return ret;
		}

		//PlayDate (MemPtr) w codec
		public static cti.TermCode PlayDate(int chdev,cti.Source source,Codec codec,string MemPtr,int Fhandle,string str,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			// This overload takes a Codec instead of a VoiceFormat and is implemented only on
			// HmpElements.
			cti.TermCode ret = cti.TermCode.TM_ERROR;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.PlayDate(chdev,source,codec,MemPtr,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}
			else
			{
				// Returns TM_ERROR directly, so unlike the unsupported GetDigits overload it never
				// throws, even when throwExceptions is set.
				cti.LogMessage("cti::PlayDate with codec Not Implemented in CTI32 - Returning Error");
				return TermCode.TM_ERROR;
			}

			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayDate");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayDate");
			}

			return ret;
		}

		//PlayDate (byte[])
		public static cti.TermCode PlayDate(int chdev,cti.Source source,cti.VoiceFormat voice_format,byte[] buffer,int Fhandle,string str,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			cti.TermCode ret;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.PlayDate(chdev,source,voice_format,buffer,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}
			else
			{
				// Pinned for the length of CTIPlayDate and freed in finally.
				GCHandle handle = GCHandle.Alloc(buffer,GCHandleType.Pinned);
				try
				{
					IntPtr localBuffer = handle.AddrOfPinnedObject();
					ret = CTIPlayDate(chdev,source,voice_format,localBuffer,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
				}
				finally
				{
					handle.Free();
				}
			}
			
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayDate");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayDate");
			}

			return ret;
		}

		//PlayDateSpanish (MemPtr)
		public static cti.TermCode PlayDateSpanish(int chdev,cti.Source source,cti.VoiceFormat voice_format,string MemPtr,int Fhandle,string str,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			// As with the other Spanish variants, HmpElements returns TM_ERROR before any
			// exception check.
			if(Library==Library.HmpElements)
			{
				cti.LogMessage("cti::PlayDateSpanish Not Implemented in HmpElements - Returning Error");
				return TermCode.TM_ERROR;
			}

			cti.TermCode ret = CTIPlayDateSpanish(chdev,source,voice_format,MemPtr,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayDate");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayDate");
			}

			return ret;
		}

		//PlayDateSpanish (byte[])
		public static cti.TermCode PlayDateSpanish(int chdev,cti.Source source,cti.VoiceFormat voice_format,byte[] buffer,int Fhandle,string str,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			if(Library==Library.HmpElements)
			{
				cti.LogMessage("cti::PlayDateSpanish Not Implemented in HmpElements - Returning Error");
				return TermCode.TM_ERROR;
			}

			cti.TermCode ret;
			// The array is pinned for CTIPlayDateSpanish and released in finally, even if that
			// call throws.
			GCHandle handle = GCHandle.Alloc(buffer,GCHandleType.Pinned);
			try
			{
				IntPtr localBuffer = handle.AddrOfPinnedObject();
				ret = CTIPlayDateSpanish(chdev,source,voice_format,localBuffer,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}
			finally
			{
				handle.Free();
			}

			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayDate");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayDate");
			}

			return ret;
		}

		//PlayTime (MemPtr)
		public static cti.TermCode PlayTime(int chdev,cti.Source source,cti.VoiceFormat voice_format,string MemPtr,int Fhandle,string str,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			cti.TermCode ret = cti.TermCode.TM_ERROR;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.PlayTime(chdev,source,voice_format,MemPtr,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}
			else
			{
				ret = CTIPlayTime(chdev,source,voice_format,MemPtr,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}

			// Same TM_ERROR and TM_LCOFF checks as Play.
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayTime");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayTime");
			}

			return ret;
		}

		//PlayTime (byte[])
		public static cti.TermCode PlayTime(int chdev,cti.Source source,cti.VoiceFormat voice_format,byte[] buffer,int Fhandle,string str,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			cti.TermCode ret;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.PlayTime(chdev,source,voice_format,buffer,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}
			else
			{
				GCHandle handle = GCHandle.Alloc(buffer,GCHandleType.Pinned);
				try
				{
					IntPtr localBuffer = handle.AddrOfPinnedObject();
					ret = CTIPlayTime(chdev,source,voice_format,localBuffer,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
				}
				finally
				{
					handle.Free();
				}
			}
																			
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayTime");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayTime");
			}

			return ret;
		}

		//PlayTimeSpanish (MemPtr)
		public static cti.TermCode PlayTimeSpanish(int chdev,cti.Source source,cti.VoiceFormat voice_format,string MemPtr,int Fhandle,string str,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			if(Library==Library.HmpElements)
			{
				// HmpElements logs and returns TM_ERROR without reaching the exception checks.
				cti.LogMessage("cti::PlayTimeSpanish Not Implemented in HmpElements - Returning Error");
				return cti.TermCode.TM_ERROR;
			}

			cti.TermCode ret = CTIPlayTimeSpanish(chdev,source,voice_format,MemPtr,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
																			
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayTime");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayTime");
			}

			return ret;
		}

		//PlayTimeSpanish (byte[])
		public static cti.TermCode PlayTimeSpanish(int chdev,cti.Source source,cti.VoiceFormat voice_format,byte[] buffer,int Fhandle,string str,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			if(Library==Library.HmpElements)
			{
				cti.LogMessage("cti::PlayTimeSpanish Not Implemented in HmpElements - Returning Error");
				return cti.TermCode.TM_ERROR;
			}

			cti.TermCode ret;
			// The array is pinned only while CTIPlayTimeSpanish runs and freed in finally.
			GCHandle handle = GCHandle.Alloc(buffer,GCHandleType.Pinned);
			try
			{
				IntPtr localBuffer = handle.AddrOfPinnedObject();
				ret = CTIPlayTimeSpanish(chdev,source,voice_format,localBuffer,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}
			finally
			{
				handle.Free();
			}

			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayTime");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayTime");
			}

			return ret;
		}

		//PlayChars (MemPtr)
		public static cti.TermCode PlayChars(int chdev,cti.Source source,cti.VoiceFormat voice_format,string MemPtr,int Fhandle,string str,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			cti.TermCode ret = cti.TermCode.TM_ERROR;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.PlayChars(chdev,source,voice_format,MemPtr,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}
			else
			{
				ret = CTIPlayChars(chdev,source,voice_format,MemPtr,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}

			// Same TM_ERROR and TM_LCOFF checks as Play.
			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayChars");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayChars");
			}

			return ret;
		}

		//PlayChars (byte[])
		public static cti.TermCode PlayChars(int chdev,cti.Source source,cti.VoiceFormat voice_format,byte[] buffer,int Fhandle,string str,string TermDigits,int ClearDigitBuffer,string error_file)
		{
			cti.TermCode ret;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.PlayChars(chdev,source,voice_format,buffer,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
			}
			else
			{
				// Pinned for the length of CTIPlayChars and released in finally.
				GCHandle handle = GCHandle.Alloc(buffer,GCHandleType.Pinned);
				try
				{
					IntPtr localBuffer = handle.AddrOfPinnedObject();
					ret = CTIPlayChars(chdev,source,voice_format,localBuffer,Fhandle,str,TermDigits,ClearDigitBuffer,error_file);
				}
				finally
				{
					handle.Free();
				}
			}

			if(ret==cti.TermCode.TM_ERROR && throwExceptions)
			{
				throw new CTIException("PlayChars");
			}
			if(ret == cti.TermCode.TM_LCOFF && throwHangUp)
			{
				throw new HangupException("PlayChars");
			}

			return ret;
		}


		//Dial
		public static cti.DialResult Dial(int chdev,string dialstr,int call_progress,decimal maxtime,string originating_phone_number)
		{
			// Returns a DialResult rather than a TermCode, so the hangup check used by the play
			// methods does not apply.
			cti.DialResult ret = cti.DialResult.CR_ERROR;
			if(Library==Library.HmpElements)
			{
				ret = HmpInterface.Dial(chdev,dialstr,call_progress,maxtime,originating_phone_number);				
			}
			else
			{
				// maxtime is rounded to an int the same way as in GetDigits; for example, 30.5
				// becomes 30 and 31.5 becomes 32. HmpElements receives the decimal unchanged.
				ret = CTIDial(chdev,dialstr,call_progress,Convert.ToInt32(maxtime),originating_phone_number);				
			}

			// Both CR_ERROR and CR_FAIL raise CTIException when throwExceptions is set, and
			// throwHangUp is never consulted. Every other DialResult is returned to the caller.
			if(ret==cti.DialResult.CR_ERROR && throwExceptions)
			{
				throw new CTIException("Dial");
			}
			if(ret==cti.DialResult.CR_FAIL && throwExceptions)
			{
				throw new CTIException("Dial");
			}

			return ret;
		}

	}
}
