using System;
using System.Runtime.InteropServices;
using HmpElements.Interface;

namespace CTI32NetLib {
	public partial class cti {		
		public static string netLibVersion = "4.7.2";

		public static bool throwExceptions = false;
		public static bool throwHangUp = true;

		/// <summary>
		/// Read on every call to pick the backend, so changing it affects all channels and any
		/// calls that follow.
		/// </summary>
		public static Library Library = Library.CTI32;

		#region TDD/TTY Methods
		/// <summary>
		/// Enables TTY detection.
		/// </summary>
		/// <param name="chdev">channel device handle to start the detection on.</param>
		/// <param name="voice_format">voice format for the play and record operation.</param>
		/// <returns>CTI_SUCCESS/CTI_ERROR/CTI_FAIL</returns>
		public static int StartTDDDetection(int chdev, int voice_format) {
			// HmpElements has no TDD support, so the call returns -1 and never reaches the native
			// driver.
			if (Library == Library.HmpElements) {
				LogMessage("cti::StartTDDDetection Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			// The native return code is passed through unchanged.
			int retVal = CTIStartTDDDetection(chdev, voice_format);
			return retVal;
		}

		/// <summary>
		/// Disables TTY detection.
		/// </summary>
		/// <param name="chdev">channel device handle to stop the detection on.</param>
		/// <returns>CTI_SUCCESS/CTI_ERROR/CTI_FAIL</returns>
		public static int StopTDDDetection(int chdev) {
			// As with the start call, HmpElements mode returns -1 without touching the channel.
			if (Library == Library.HmpElements) {
				LogMessage("cti::StopTDDDetection Not Implemented in HmpElements - Returning Error");
				return -1;
			}
			int retVal = CTIStopTDDDetection(chdev);
			return retVal;
		}
		#endregion


		/// <summary>
		/// Sends a SIP option method request to a specified URI and return the response.  
		/// NOTE: Only implemented in HmpElements Mode.
		/// </summary>
		/// <param name="destinationUri">Destination URI</param>
		/// <param name="sourceUri">Source URI (from)</param>
		/// <param name="acceptHeaderValue">e.g. "application/sdp"</param>
		/// <param name="headers">text headers contained in the response</param>
		/// <param name="sdp">sdp contained in the response</param>
		/// <returns>CTI2_STATUS.CTI2_STATUS_SUCCESS if successful, or an error.</returns>
		public static int SendSipOptionsRequest(HmpUri destinationUri, HmpUri sourceUri, string acceptHeaderValue, out string[] headers, out string[] sdp) {
			// Out parameters must be assigned on every path, so the Dialogic branch returns -1
			// with both arrays left null.
			headers = null;
			sdp = null;
			
			if (Library == Library.HmpElements) {
				if (sourceUri == null) {
					// With no source given, the request is sent from the destination's own
					// identity. A null destinationUri throws NullReferenceException here or on the
					// copy below.
					sourceUri = new HmpUri(destinationUri.DisplayName, destinationUri.User, destinationUri.Password, destinationUri.Host, destinationUri.Port);
				}

				// The interface library takes its own HmpUri type, so each field is copied across
				// one by one rather than passing this class.
				HmpElements.Interface.HmpUri hmpDestinationUri = new HmpElements.Interface.HmpUri();
				hmpDestinationUri.DisplayName = destinationUri.DisplayName;
				hmpDestinationUri.Host = destinationUri.Host;
				hmpDestinationUri.Password = destinationUri.Password;
				hmpDestinationUri.Port = destinationUri.Port;
				hmpDestinationUri.User = destinationUri.User;
				
				HmpElements.Interface.HmpUri hmpSourceUri = new HmpElements.Interface.HmpUri();
				hmpSourceUri.DisplayName = sourceUri.DisplayName;
				hmpSourceUri.Host = sourceUri.Host;
				hmpSourceUri.Password = sourceUri.Password;
				hmpSourceUri.Port = sourceUri.Port;
				hmpSourceUri.User = sourceUri.User;

				// The headers and sdp arrays are whatever HmpInterface assigns; on failure they
				// need not be non-null.
				return HmpInterface.SendSipOptionsRequest(hmpDestinationUri, hmpSourceUri, acceptHeaderValue, out headers, out sdp);
			} else {
				LogMessage("cti::SendOptionsRequest Not Implemented in Dialogic Mode");
				return -1;
			}
		}

		/// <summary>
		/// Returns the call timers logged for the specified channel.
		/// </summary>
		/// <param name="dev">channel device.</param>
		/// <param name="callStart">Call Start Time (Channel Opened in HmpElements / Dialing)</param>
		/// <param name="callEnd">Call End Time (Channel Closed)</param>
		/// <param name="callConnected">Call Connected Time (Answered)</param>
		/// <param name="reservedTimer1">Reserved for customer use.</param>
		/// <param name="reservedTimer2">Reserved for customer use.</param>
		/// <param name="reservedTimer3">Reserved for customer use.</param>
		/// <returns></returns>
		public static int SipGetCallTimers(int dev, out DateTime callStart, out DateTime callEnd, out DateTime callConnected, out DateTime reservedTimer1, out DateTime reservedTimer2, out DateTime reservedTimer3) {
			// On the Dialogic path every timer stays DateTime.MinValue, which marks it as not
			// filled in.
			callStart = DateTime.MinValue;
			callEnd = DateTime.MinValue;
			callConnected = DateTime.MinValue;
			reservedTimer1 = DateTime.MinValue;
			reservedTimer2 = DateTime.MinValue;
			reservedTimer3 = DateTime.MinValue;

			if (Library == Library.HmpElements) {
				// The return code comes straight from HmpInterface; only the Dialogic branch
				// returns -1 here.
				return HmpInterface.SipGetCallTimers(dev, out callStart, out callEnd, out callConnected, out reservedTimer1, out reservedTimer2, out reservedTimer3);
			} else {
				LogMessage("cti::SipGetCallTimers Not Implemented in Dialogic Mode");
				return -1;
			}
		}
		
		/// <summary>
		/// Called to convert decimal seconds into milliseconds which CTIStartTone expects
		/// Handles special cases that need to just be passed to cti32.dll unchanged
		/// </summary>
		/// <param name="input">decimal seconds or one of three special case values</param>
		/// <returns>integer milliseconds value</returns>
		internal static int ConvertToCTI32MilliSecondsParam(decimal input) {
			// Special value that directs function to leave the tone on until something
			// else causes it to stop
			if (input < 0) {
				// Convert.ToInt32 rounds a decimal to the nearest even integer, so a negative
				// fraction such as -1.5 gives -2.
				return Convert.ToInt32(input);
			}

			// Whole number seconds, including the special value 3000 (forever),
			// are passed in unchanged
			if (Math.Truncate(input) == input) {
				// A whole number such as 2 or 3000 is returned as a count of seconds, not
				// milliseconds, so 2 stays 2; a value above Int32.MaxValue throws
				// OverflowException.
				return Convert.ToInt32(input);
			}

			// Otherwise they must have wanted a fractional number of seconds and we just
			// make it a negative number of milliseconds as expected
			return Convert.ToInt32(input * -1000);
		}

		#region Interop Declarations
		
		public delegate int CSPCB (int chdev, int _event, uint buf, uint len);

		/// <summary>
		/// The string is marshalled as an ANSI char pointer in both directions.
		/// </summary>
		internal delegate int IPMCIVLCB ([In, Out, MarshalAs(UnmanagedType.LPStr)] string command);

		public delegate int u_read (int fh, uint buffer, uint cnt);
		public delegate int u_seek (int fh, int offset, int whence);
		public delegate int u_write (int fh, uint buffer, uint cnt);

		#endregion

		#region Basic Definitions
		
		public enum StatCommand {
			CTIENABLESTATS = 0,
			CTIDISABLESTATS = 1,
			CTISTATSCHANNEL = 2,
			CTISTATSERROR = 3,
			CTISTATSDNIS = 4,
			CTISTATSANI = 5,
		};

		/*
		 * drv2_ox.h  
		 * contains general defines used in main programs
		 */
		public enum TermCode {
			/// <summary>
			/// Except for TM_OTHER_ERROR, each code is a separate bit, so a termination result may
			/// combine several of them.
			/// </summary>
			TM_NORMTERM	=	0x0,	/* normal termination */
			TM_MAXDTMF	=	0x1,
			TM_MAXSIL	=	0x2,	/* max silence */
			TM_MAXNOSIL	=	0x4,	/* max nosilence */
			TM_LCOFF	=	0x8,	/* disconnect */
			TM_IDDTIME	=	0x10,	/* inter digit delay time */
			TM_MAXTIME	=	0x20,
			TM_DIGIT	=	0x40,
			TM_PATTERN	=	0x80,
			TM_USRSTOP	=	0x100,
			TM_EOD		=	0x200,	/* end of data (plays only) */		
			TM_TONE		=	0x2000,	/* disctreet call progress tone */			
			TM_BARGEIN	=	0x8000,	/* outdial aborted */		
			TM_ERROR	= 	0x80000,	/* stop due to some error */
			/// <summary>
			/// Unlike the other members, this is not a single bit: -1 sets every bit, so a flag
			/// test on it matches any mask.
			/// </summary>
			TM_OTHER_ERROR = -1,	/* stops due to error */
			TM_BEEPDETECTED = 0x800000 /* beep detected */
		};
		
		/*
		 * OffHook/OnHook definition
		 */
		public enum HookState {
			ONHOOK = 0,
			OFFHOOK = 1,
		};

		/*
		 * Device types supported
		 */
		public enum DevType {
			SC_VOX = 1,
			SC_LSI = 2,
			SC_DTI = 3,
			SC_FAX = 4,
			SC_MSI = 5,
			SC_SIP_NATIVE = 50,
		};

		/* route enumerators */
		public enum RouteEnum {
		    DOROUTE = 0,
		    UNROUTE = 1,
		};

		/* 
		 *  IO Direction defines
		 */
		public enum TwoWay {
		    IN    = 0,
		    OUT   = 1,
		    INOUT = 2
		};

		/*
		 * This enum is to be assigned to CTIcntrl variabel source whenever 
		 * source is not CTI_UIO.
		 */
		public enum Source {
			/// <summary>
			/// Negative, so it can never be confused with the file and memory sources, which count
			/// up from 0.
			/// </summary>
			CTI_UIO				= -1, /* For CTI_DATA structure only. */
			CTI_FILE 			= 0,
			CTI_VAP  			= 1, 
			CTI_MEMORY_VAP 		        = 2,
			CTI_MEMORY			= 3,
			CTI_VAP_INDEX_IN_MEMORY = 4
		};

		/// <summary>
		/// The access modes 0, 1 and 2 are values, not bits, and are combined by OR with the higher
		/// flags.
		/// </summary>
		public enum FileFlags {
			O_RDONLY	= 0x0000,  /* open for reading only */
			O_WRONLY	= 0x0001,  /* open for writing only */
			O_RDWR		= 0x0002,  /* open for reading and writing */
			O_APPEND	= 0x0008,  /* writes done at eof */
			O_CREAT		= 0x0100,  /* create and open file */
			O_TRUNC		= 0x0200,  /* open and truncate */
			O_EXCL		= 0x0400,  /* open only if file doesn't already exist */
			O_TEXT		= 0x4000,  /* file mode is text (translated) */
			O_BINARY	= 0x8000   /* file mode is binary (untranslated) */
		};

		/* data transfer format type - ftype in CTIcntrl */
		public enum VoiceFormat {
			Kbps24		=   0,
			Kbps32		=   1,
			Kbps64		=   2,
			WAV = 		    3,		/* microsoft standard format	     */
			/// <summary>
			/// The byte rate is the sample rate times bits per sample over 8, so 6k times 16 / 8
			/// gives 12k bytes per second.
			/// </summary>
			Wave6 =	        4,		/* 6k sample/sec: 16 bits/sample = 12k bytes/second */
			Wave8 =		    5,		/* 8k sample/sec: 8 bits/sample  = 8k bytes/second */
			Wave11 =	    6,		/* 11k sample/sec: 8 bits/sample = 11k bytes/second */
			G726 =	        7,		/* 8k sample/sec: 4 bits/sample, 32 kbps          */
			GSM610 =	    8,
			GSM11 = 		9,
			Wave8Mulaw =	10,		/* 8k sample/sec: 8 bits/sample  = 8k bytes/second */
			Wave11Mulaw =	11,		/* 11k sample/sec: 8 bits/sample = 11k bytes/second */
			Wave8Alaw =		12,		/* 8k sample/sec: 8 bits/sample  = 8k bytes/second */
			Wave11Alaw =	13,		/* 11k sample/sec: 8 bits/sample = 11k bytes/second */
			Vox8Mulaw =		14,		/* 8K sample/sec: 8 bits/sample = 8k bytes/second */
			Wave8X16 =      15,     /* 8k sample/sec: 16 bits/sample = 16k bytes/second */
			TrueSpeech =    16
		};

		/* INCD circuit types supported... */
		public enum LineType {
			ANALOG = 0,
			T1,
			PRI,
			MSI,
			PBX
		};

		/* Values that should be assigned to CT_TRKGAVAIL by the client application. */
		public enum ISDNState {
			ISDNNULL          = 0,
			ISDNACCEPTED      = 1,
			ISDNALERTING      = 2,
			ISDNCONNECTED     = 3,
			ISDNDIALING       = 4,
			ISDNDISCONNECTED  = 5,
			ISDNIDLE          = 6,
			ISDNOFFERED       = 7,
			ISDNUNAUTHORIZED  = 8,
			ISDNTASKFAIL      = 9,
			ISDNDROPPING      = 10,
			ISDNRELEASING     = 11
		};

		#endregion
		#region OutDial Result
		public enum DialResult {
			CR_FAIL =       -1,
			/// <summary>
			/// A failed dial is negative and the connect results are positive, so the sign alone
			/// separates a failure from a connect.
			/// </summary>
			CR_SUCCESS =    	0,
			CON_CAD     =    	1,
			CON_LPC     =    	2,
			CON_PVD     =    	3,
			CON_PAMD     =    	4,
			CR_BUSY   =      7,
  			/// <summary>
  			/// Values 5 and 6 are not defined here.
  			/// </summary>
  			CR_NOANS  =      8,
  			CR_NORB   =      9,
  			CR_CNCT   =     10,
  			CR_CEPT   =     11,
  			CR_STOPD  =     12,
  			/// <summary>
  			/// The outcomes that DialWorker tells apart beyond the CR_ codes: rang without an
  			/// answer, disconnected, a network error, and hung up.
  			/// </summary>
  			Rings     =     13,
  			Disconnect =    14,
  			NetworkError =  15,
  			Hangup    =     16,
  			CR_NODIALTONE = 17, 
			CR_FAXTONE = 18, 
			CR_ERROR  =    256,
		};

		#endregion		
		#region SetParm List
		public enum Parm {
			DXBD_FLASHCHR  =0x20800301,
			DXBD_INITDLY  =0x20800302,
			DXBD_MINPDON  =0x20800303,
			DXBD_MINPDOFF =0x20800304,
			DXBD_TTDATA =0x20800305,
			DXBD_MINSLON =0x20800306,
			DXBD_MINSLOFF=0x20800307,
			DXBD_MINTION =0x20800308,
			DXBD_MINTIOFF=0x20800309,
			DXBD_R_EDGE  =0x2080030A,
			DXBD_FLASHTM =0x20800401,
			DXBD_PAUSETM =0x20800402,
			DXBD_MINOFFHKTM =0x20800403,
			DXBD_P_MK =0x20800404,
			DXBD_P_BK =0x20800405,
			DXBD_P_IDD =0x20800406,
			DXBD_T_IDD =0x20800407,
			DXBD_OFFHDLY=0x20800408,
			DXBD_R_ON =0x20800409,
			DXBD_R_OFF =0x2080040A,
			DXBD_R_IRD =0x2080040B,
			DXBD_S_BNC =0x2080040C,
			DXBD_MINIPD= 0x2080040D,
			DXBD_MINLCOFF=0x2080040E,
			DXBD_MAXPDOFF=0x2080040F,
			DXBD_MINISL=0x20800410,
			DXBD_MAXSLOFF=0x20800411,
			DXBD_HWTYPE=0x20800601,
			DXBD_CHNUM=0x20800602,
			DXBD_SYSCFG=0x20800604,
			DXBD_MFMINON =0x22000101, 
			DXBD_MFTONE =0x22000102, 
			DXBD_MFDELAY=0x22000103, 
			DXBD_MFLKPTONE=0x22000104, 
			DXBD_TEMPLATE=0x00000988, 
			DXCH_DTMFTLK = 0x20000101,	/* input only, dtmf termination level */
			DXCH_DTMFDEB = 0x20000201,	/* input only, debounce time for DTMFs */
			DXCH_DTINITSET = 0x20000203,
			DXCH_WINKDLY = 0x20000204,	/* input only, incoming wink delay */
			DXCH_WINKLEN = 0x20000205,
   		    DXCH_MINRWINK =	0x20000206,	/* minimum outgoing wink durn supported */
			DXCH_MAXRWINK =	0x20000207,	/* maximum outgoing wink durn supported */
			DXCH_TTDATA = 0x20000208,
			DXCH_T_IDD = 0x20000209,
			DXCH_ADSIALERT_LENGTH = 0x2000020d,
			DXCH_ADSIALERT_ACK = 0x2000020e,
			DXCH_ADSIACK_LENGTH = 0x2000020f,
			DXCH_ADSIACK_FSK = 0x20000210,
			DXCH_ADSIALERT_AMPL = 0x20000211,
			DXCH_MFMODE = 0x22000201, 
			DXCH_MFDIAG = 0x22000202,
			DXCH_PLAYDRATE = 0x21000E01,
			DXCH_RECRDRATE = 0x21000E02,
			DXCH_DFLAGS = 0x20000801,
			DXCH_RINGCNT = 0x28000001,
			DXCH_CALLID = 0x20000E04,
			DXCH_AUDIOLINEIN = 0x20000E05,
			DXCH_DIGBUFMODE = 0x30000002,
			DXCH_XFERBUFSIZE = 0x30000003,
			DXCH_RXDATABUFSIZE = 0x30000004,
			DXCH_TXDATABUFSIZE = 0x30000005,
			DXCH_NUMRXBUFFERS = 0x30000006,
			DXCH_NUMTXBUFFERS = 0x30000007,
			DXCH_VARNUMBUFFERS = 0x30000010,
			/// <summary>
			/// The DTG_ values are small indexes in a separate numbering from the DXBD_ and DXCH_
			/// tags.
			/// </summary>
			DTG_MINPDON = 0,
			DTG_MINPDOFF = 1,
			DTG_MAXPDOFF = 2,
			DTG_MINIPD = 3,
			DTG_P_MK = 4,
			DTG_P_BK = 5,
			DTG_P_IDD = 6,
			DTG_PDDLFTIM = 7,
			DTG_PDFLASH = 8,
			DTG_CABTYPE = 9,
			/// <summary>
			/// DTG_OOFMAX and DTG_FECRMAX share the value 10, so converting 10 back to a name may
			/// give either one.
			/// </summary>
			DTG_OOFMAX = 10,/*redefined with different tag name*/
			DTG_FECRMAX = 10,/*redefined with different tag name*/
			/// <summary>
			/// DTG_ESECMAX and DTG_FECSMAX share the value 11, and DTG_DVPRMMAX below shares 30
			/// with DTG_SEIZESIG.
			/// </summary>
			DTG_ESECMAX = 11,/*redefined with different tag name*/
			DTG_FECSMAX = 11,/*redefined with different tag name*/
			DTG_BPVCMAX = 12,
			DTG_RDEBON = 13,
			DTG_RDEBOFF = 14,
			DTG_PCDEAD = 15,
			DTG_RCVTOL = 16,
			DTG_RCVTOH = 17,
			DTG_CODESUPR = 18,
			DTG_WINKMAX = 19,
			DTG_REDTIME = 20,
			DTG_RCOVRTM = 21,
			DTG_PDPSTIM = 22,
			DTG_WINKMIN = 23,
			DTG_WINKLEN = 24,
			DTG_PREWINK = 25,
			DTG_CRCENABL = 26,
			DTG_CECRMAX = 27,
			DTG_ECRRSTTM = 28,
			DTG_RXTXIDLE = 29,
			DTG_SEIZESIG = 30,
			DTG_DVPRMMAX = 30,/*redefined with different tag name*/

			DTG_SETCLK = 0x80,
			DTG_SETBDMD = 0x81,
			DTG_IDLTYP = 0x82,
			DTG_DSERRC = 0x83,
			DTG_ENERRC = 0x84
		};
		
		public enum ConfAttrib {
			MSCA_NULL	= 0,
			MSCA_ND		= 1,
			MSCA_NN		= 2,
			MSCA_NDOFF	= 4,
		};
		
		public enum ConfChanAttr {                                      
			MSPA_NULL	= 0,
			MSPA_RO		= 1,
			MSPA_TARIFF	= 2,
			MSPA_DIG	= 4,
			MSPA_COACH	= 8,
			MSPA_PUPIL	= 16,
			MSPA_NOAGC	= 32,
			MSPA_ECHOXCLEN = 64,
			MSPA_BROADCASTEN = 128,
			MSPA_MODENULL = 256,
			/// <summary>
			/// This has the same value as MSPA_RO, and MSPA_MODEFULLDUPLX equals MSPA_NULL, so a
			/// mode flag cannot be told apart from those attributes by its value.
			/// </summary>
			MSPA_MODERECVONLY = 1,
			MSPA_MODEXMITONLY = 512,
			MSPA_MODEFULLDUPLX = 0,
			MSPA_PARTYTONECLAMP = 1024,
			MSPA_OUTPUTVOLABS = 2048,
			MSPA_OUTPUTVOLRELCUR = 4096,
		};

		#endregion

		#region HMP SIP API

		public class HmpUri {
			private string m_DisplayName;
			public string DisplayName {
				get { return m_DisplayName; }
				set { m_DisplayName = value; }
			}
			
			private string m_User;
			public string User {
				get { return m_User; }
				set { m_User = value; }
			}
			
			private string m_Password;
			public string Password {
				get { return m_Password; }
				set { m_Password = value; }
			}
			
			/// <summary>
			/// A URI built with the empty constructor whose Host is never set carries this text as
			/// its host, and SendSipOptionsRequest sends it as-is.
			/// </summary>
			private string m_Host = "HmpUriError";
			public string Host {
				get { return m_Host; }
				set { m_Host = value; }
			}
						
			private int m_Port;
			public int Port {
				get { return m_Port; }
				set { m_Port = value; }
			}
			

			/// <summary>
			/// Initializes a uri record
			/// </summary>
			public HmpUri() {}

			/// <summary>
			/// Stores the arguments as given. A null host replaces the default marker with null.
			/// </summary>
			public HmpUri(string displayName, string user, string password, string host, int port) {
				m_DisplayName = displayName;
				m_User = user;
				m_Password = password;
				m_Host = host;
				m_Port = port;
			}
		}

		#endregion
    }
}
