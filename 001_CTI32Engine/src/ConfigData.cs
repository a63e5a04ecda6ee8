/*
 * Plain data holders for the engine's settings and for per-board, per-port, per-channel and
 * dial-mask state, with no logic beyond default values and one pass-through property. ConfigData
 * is the root object: it holds arrays of BoardData, ChannelData, MsiBoardData, MsiPortData and
 * DialMask. Each array's count is kept in a separate field (numBoards, numPorts, msiNumBoards,
 * msiNumPorts, numDialMasks), and nothing here ties a count to its array's length.
 */
using System;
using System.Xml;
using CTI32NetLib;
using System.Collections;


namespace CTI32Engine
{
	public class ConfigData
	{
		public string logFile;
		public int logMaxSize;
		public int logLevel;
		public bool logDisable;
		public string databaseConnectString;
		public int numBoards;
		public string ctiLogName;
		public int ctiLogOption;
		public int pauseBeforeExecution;
		public cti.VoiceFormat vFormat;
		public bool lookForAnalogCallerID;
		public int perfectCall;

		public string vapFileName;

		public string defaultDLL;
		public string defaultMethod;
		public string defaultType;

		public string dnisMethod;
		/// <summary>
		/// Defaults to 1 rather than 0; every other int setting here starts at 0 unless it is
		/// assigned.
		/// </summary>
		public int analogRingCount = 1;

		/// <summary>
		/// These three start as empty strings, while defaultDLL, dispatchDLL and the other DLL and
		/// method names start as null.
		/// </summary>
		public string dnisExtDLL = "";
		public string dnisExtMethod = "";
		public string dnisExtType = "";

		public bool sendStatsReport;


		public string dispatchDLL;
		public string dispatchMethod;
		public string dispatchStopMethod;
		public string dispatchType;

		public int delayAfterAnswer;

		public string emailServer;
		public string emailTo;
		public string emailFrom;

		public int pauseBetweenCallsMilliseconds;
		public int timeBetweenTouchTones;
		public int lengthOfTouchTone;


		public BoardData[] boardData;
		public ChannelData[] channelData;
		public int numPorts;

		/// <summary>
		/// Not created here, so it must be assigned before anything locks on it, because lock on a
		/// null reference throws ArgumentNullException. The same holds for statsSyncVar.
		/// </summary>
		public object syncVar;

		public XmlDocument origConfig;

		public DbConnection dbConnection;

		public Log log;
		public Engine eng;

		public string serverName;
		public string serverLogin;
		public string serverPassword;
		public int serverIpPort;
		public int serverUserDefinedFields;
		public int serverNumPorts;

		public bool useGlobalCall;
		public string globalCallProtocol;
		public string casDialMask;

		public MsiBoardData[] msiBoardData;
		public MsiPortData[] msiPortData;
		public int msiNumBoards;
		public int msiNumPorts;

		public DialMask[] dialMask;
		/// <summary>
		/// Starts at 0. It is kept apart from dialMask.Length, so whoever fills dialMask must set
		/// it as well.
		/// </summary>
		public int numDialMasks = 0;

		public int numFaxPorts = 0;

		[Obsolete("faxPorts is obsolete.  Fax ports are now maintained by CTI32.DLL")]
		public FaxPorts[] faxPorts;
		/// <summary>
		/// An ordinary counter; it is not covered by the Obsolete mark on faxPorts.
		/// </summary>
		public int nextFaxPort = 0;

		public string xmlFile;
		public string callDetailConnectionString = "";
		public bool autoAnswerIncomingCall;

		public string dialMethod;

		/// <summary>
		/// A non-generic Queue. It is not synchronized by itself, and items come out typed as
		/// object.
		/// </summary>
		public Queue dispatchUserQueue;

		public object statsSyncVar;

		public int flashTime;
		public bool setChannelState;

		public bool useDllCache;

		public int useQualificationTemplates;

		public bool stopEngineOnCriticalFailure;

		public bool useSqlServer;

		public bool useAutoConfiguration;

		public bool useResourcePooling;

		public bool useHmpElements;

		/// <summary>
		/// Empty by default rather than null.
		/// </summary>
		public string ignoreResources = "";

	}

	/// <summary>
	/// One channel's record. It mixes fixed settings (device handles, line type, default DID) with
	/// per-call values (did, ani, call times, transfer state) that change as calls are handled.
	/// </summary>
	public class ChannelData
	{
		public Log log;
		public int chdev;
		public int t1dev;
		public int lineType;
		public string defaultDID;
		public string did;
		public string ani;
		public string callerIDName;
		public string openName;
		public string t1Name;
		public int port;
		public int vapHandle;
		public int shutdown;
		public int twoWay;
		public object syncVar;
		public DbConnection dbConnection;
		public string mask;
		public bool isOutbound;
		public string module;
		public string method;
		public string namespaceDotClass;
		public object userData;
		public DateTime startWait;
		public DateTime callStart;
		public DateTime callEnd;
		public int transferState;
		public int inboundReady;
		
		public CallBack incomingCall;

		public int callNumber;

		public string dialMask;

		public int index;

		public string rawDigits;

		/// <summary>
		/// Starts unsignaled. Each Set releases one waiting thread, and the event then resets by
		/// itself.
		/// </summary>
		internal System.Threading.AutoResetEvent threadEvent = new System.Threading.AutoResetEvent(false);

		/// <summary>
		/// Starts true, so a new channel counts as busy until some code clears this flag.
		/// </summary>
		public bool busy = true;

		public bool isRecording;

		public int recordedByPort;
		
		public int busyOutStatus;

		public string globalCallProtocol;

		public string casDialMask;

		public string ipMediaDevice;

		/// <summary>
		/// Each call-detail time starts at DateTime.MinValue, so a time that was never assigned
		/// reads as MinValue rather than as a real moment.
		/// </summary>
		internal DateTime callDetailStart      = DateTime.MinValue;
		internal DateTime callDetailEnd        = DateTime.MinValue;
		internal DateTime callDetailOffHook    = DateTime.MinValue;
		internal DateTime callDetailOnHook     = DateTime.MinValue;
		internal string   callDetailDialedNumber;
		internal int      callDetailCallProgress;
		internal int      callDetailMaxTime;
		internal string   callDetailOrigiantingPhoneNumber;
		internal DateTime callDetailDialStart  = DateTime.MinValue;
		internal DateTime callDetailDialEnd    = DateTime.MinValue;
		internal cti.DialResult callDetailDialResult;
		

		public OnDial onDial;
		public OnDialComplete onDialComplete;
		public OnSetHook onSetHook;

		/// <summary>
		/// Public, like the property below, so both routes read and write the same string without
		/// any check.
		/// </summary>
		public string m_callDetailUserData;

		public string callDetailUserData
		{
			get
			{
				return(m_callDetailUserData);
			}
			set
			{
				m_callDetailUserData = value;
			}
		}

		public bool preRouted;

		public VoxChannel voxChannel;

	}

	public class BoardData
	{
		public int id;
		public string boardName;
		public int boardLineType;
		public int numPorts;
		public int dev;
		public int boardType;
		public string globalCallProtocol;
		public string casDialMask;
	}

	public class MsiPortData
	{
		public int msidev;
		public string openName;
		public int port;
		public int currentVolume;
		public int connectDev;
		public CTI32NetLib.cti.DevType connectDevType;
	}

	public class MsiBoardData
	{
		public int id;
		public string boardName;
		public int numPorts;
		public int dev;
	}

	public class DialRule
	{
		public string source;
		public string destination;
	}

	/// <summary>
	/// numRules is kept apart from dialRule.Length, in the same way as the counts in ConfigData.
	/// </summary>
	public class DialMask
	{
		public string id;
		public int numRules;
		public DialRule[] dialRule;
	}

	public class FaxPorts
	{
		public bool busy;
		public bool disabled;
	}

	public class UserQueueData
	{
		public DateTime enterTime;
		public string parm1;
		public string parm2;
		public string parm3;
		public string parm4;
		public string parm5;
	}

}
