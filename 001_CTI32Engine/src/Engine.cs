/*
 * Runs a telephony engine on top of the cti library. Start loads an XML configuration into a
 * ConfigData, then StartSystem runs on its own thread: it opens the database, boards, ports, MSI
 * stations and pooled resources, and starts one LineThread per port plus optional stats and user
 * dispatch threads. Outbound callers reserve a free line under cfg.syncVar through
 * LaunchOutboundCall or a GetOutboundHandle overload; StartOutboundCall then fills that channel
 * and wakes its thread. ControlledStop waits for the line threads to report they are done before
 * asking the service to stop, while Stop tears everything down at once through StopSystem. The
 * static CtiEngineState tracks the lifecycle and raises EngineStateChange on each assignment;
 * Start proceeds only from Stopped, and a failed start returns the state to Stopped.
 */
using System;
using System.Collections;
using System.IO;
using System.Data;
using System.Data.Odbc;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Security.Permissions;
using System.Text;
using CTI32NetLib;
using CTI32BaseLibrary;

namespace CTI32Engine
{
	/// <summary>
	/// Owns one loaded configuration (cfg) and the threads started from it. The lifecycle state,
	/// its change event and gCfg are static, so they are shared by every Engine instance in the
	/// process.
	/// </summary>
	public class Engine
	{
        /// <summary>
        /// Starts as Stopped. It is written only through the CtiEngineState property, so each
        /// change raises EngineStateChange.
        /// </summary>
        private static CtiEngineState s_CtiEngineState = CtiEngineState.Stopped;
		/// <summary>
		/// Raised from StartSystem's catch block on the startup thread when startup fails, just
		/// before the state is set back to Stopped.
		/// </summary>
		public event ShuttingDown ShuttingDown;

        /// <summary>
        /// Created by LoadConfiguration from the Default section and null until then, which is why
        /// Start's catch block tests it before writing.
        /// </summary>
        private Log log;
        /// <summary>
        /// Replaced by a new ConfigData on each LoadConfiguration call; the same object is
        /// published in gCfg.
        /// </summary>
        private ConfigData cfg;
        /// <summary>
        /// Set only when StartSystem starts the stats thread. StopSystem tests it for null because
        /// a start that failed early, or has not reached that step, leaves it unset.
        /// </summary>
        private LineThread statThread;
        /// <summary>
        /// Assigned either by StartSystem or by DllManager_StartDispatch. StopSystem reads its
        /// shutdown field to warn when the dispatch thread did not finish.
        /// </summary>
        private LineThread userThread;
        /// <summary>
        /// Holds the text of the most recent failure caught in Start, StartSystem, ControlledStop
        /// or Stop, so callers can read it after the exception has gone.
        /// </summary>
        public string exception;
        /// <summary>
        /// Set by LoadConfiguration to the same object as cfg. This lets static helpers and the
        /// route event reach the configuration and, through its eng field, this engine.
        /// </summary>
        public static ConfigData gCfg;
        /// <summary>
        /// Filled by LoadConfiguration with the 1-based numbers of the fax ports to disable. Only
        /// the first disableFaxPortCount entries hold values.
        /// </summary>
        public int[] disableFaxPort;
        public int disableFaxPortCount;
        /// <summary>
        /// Set by the host. StopService only logs and returns unless this is true.
        /// </summary>
        public bool IsRunningAsService;
        /// <summary>
        /// Set in StartSystem from CTI32.INI. When true, GetFaxResource() and FreeFaxResource(int)
        /// refuse the request and return -1, so callers must pass the device explicitly.
        /// </summary>
        public bool ForceFaxResourceOverloads;

        /// <summary>
        /// Written to the log at startup next to the library version.
        /// </summary>
        private string version = "4.7.2";
        public Queue RecordingQueue = new Queue();

        //key == board name; value == VoiceResourceBoardEntry
        public Hashtable VoiceResourceBoards = new Hashtable();

		/// <summary>
		/// Subscribes to the library's static route event. The handler reads gCfg, so it relies on
		/// a configuration having been loaded by Start.
		/// </summary>
		public Engine()
		{
			cti.OnCtiRoute += new OnCtiRoute(cti_OnCtiRoute);
		}

		private void cti_OnCtiHalfRoute(cti.RouteEnum route, int dev1, cti.DevType type1, int timeslot)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Marks channels whose line device took part in a DOROUTE between two devices of type
		/// SC_SIP_NATIVE or SC_LSI. Routes of any other kind, or with any other device types,
		/// change nothing.
		/// </summary>
		private void cti_OnCtiRoute(cti.RouteEnum route, int dev1, cti.DevType type1, int dev2, cti.DevType type2)
		{
			if (route==cti.RouteEnum.DOROUTE)
			{
				if (type1==cti.DevType.SC_SIP_NATIVE || type1==cti.DevType.SC_LSI)
				{
					if (type2==cti.DevType.SC_SIP_NATIVE || type2==cti.DevType.SC_LSI)
					{
						//we have a full Vox route.
						foreach (ChannelData cd in gCfg.channelData)
						{
							// channelData is sized ten slots beyond the configured ports, and
							// those spare slots stay null, so they are skipped.
							if (cd!=null)
							{
								// Both ends are checked separately, so a route between two
								// configured channels flags both of them. One channel whose t1dev
								// equals both handles is flagged twice, which is harmless.
								if (cd.t1dev==dev1)
								{
									log.Write("Setting Preroute Flag for Dev: {0}",dev1);
									cd.preRouted=true;
								}
								if (cd.t1dev==dev2)
								{
									log.Write("Setting Preroute Flag for Dev: {0}",dev2);
									cd.preRouted=true;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Synchronously loads the configuration and wires up handlers, then hands the hardware
		/// start to a new thread running StartSystem. The caller sees Starting at return; Running
		/// or Stopped follows later from that thread.
		/// </summary>
		public void Start(string xmlFile)
		{
            bool starting = false;
            try
            {
                // Every state other than Stopped is refused, which also rejects a start while a
                // controlled or immediate stop is still in progress.
                if (CtiEngineState != CtiEngineState.Stopped)
                    throw new Exception("Service already running");

                CtiEngineState = CtiEngineState.Starting;
                // Records that this call moved the state. The catch block then resets the state
                // only for its own failures, and not for the "already running" refusal above.
                starting = true;

                //Load The Specified Configuration
                this.LoadConfiguration(xmlFile);

                // LoadConfiguration creates log and cfg. They are linked here so that code holding
                // only cfg can log, reach this engine and reload the same file later (LoadCap does
                // this).
                cfg.log = this.log;
                cfg.eng = this;
                cfg.xmlFile = xmlFile;

                log.Write("Configuration Loaded - {0}", xmlFile);

                log.Write("This is a VS2005 Build Of CTI32Engine");

                // The library mode is switched before StartSystem calls cti.Start, and the
                // library's own log messages are forwarded into the engine log.
                if (cfg.useHmpElements == true)
                {
                    log.Write("*** SYSTEM CONFIGURED FOR HMP ELEMENTS ***");
                    cti.Library = Library.HmpElements;
                    // Each handler is removed first, so a restart does not add it twice.
                    cti.LogMessageEvent -= new LogMessageEvent(cti_LogMessageEvent);
                    cti.LogMessageEvent += new LogMessageEvent(cti_LogMessageEvent);
                }

                log.Write("Machine Name: " + System.Environment.MachineName);

                //Tell me about unhandled expcetions that brought the domain down
                AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                // Removing the handler before adding it keeps a single subscription when the
                // engine is restarted in the same AppDomain.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

				// With the DLL cache, DllManager can ask the engine to start or stop the user
				// dispatch thread through these events. The same remove-then-add pattern keeps one
				// subscription each across restarts.
				if (cfg.useDllCache==true)
				{
					DllManager.Initialize(log);
					DllManager.StartDispatch-=new StartDispatch(DllManager_StartDispatch);
					DllManager.StartDispatch+=new StartDispatch(DllManager_StartDispatch);
					DllManager.StopDispatch-=new StopDispatch(DllManager_StopDispatch);
					DllManager.StopDispatch+=new StopDispatch(DllManager_StopDispatch);
				}

                log.Write("Starting Initialization Thread");

                // The hardware start runs on its own thread, so Start returns at once. The state
                // stays Starting until StartSystem ends and sets either Running or Stopped.
                ThreadStart ts = new ThreadStart(this.StartSystem);
                Thread t = new Thread(ts);
                t.Start();

                log.Write("StartSystem thread started");
            }
            catch (Exception e)
            {
                if (log != null)
                    log.Write("Exception: {0}", e.ToString());
                exception = e.ToString();
                // A start that failed here can be tried again.
                if (starting)
                    CtiEngineState = CtiEngineState.Stopped;
                // The rethrown exception carries the full text of the original exception, stack
                // trace included, as its message.
                throw new Exception(e.ToString());
            }
		}

        /// <summary>
        /// Forwards each library log message to the engine log. It is subscribed only when the
        /// HmpElements library is selected.
        /// </summary>
        private void cti_LogMessageEvent(string message)
        {
            log.Write(message);
        }

        //Tell me about unhandled expcetions that brought the domain down
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject can be any object, so message and stack trace are written only for
            // Exception instances. Exactly one level of inner exception is logged.
            if (e.ExceptionObject is Exception)
            {
                Exception x = (Exception)e.ExceptionObject;

                log.Write("Domain Level Unhandled Exception");
                log.Write("Ex: {0}\r\n{1}", x.Message, x.StackTrace);

                if (x.InnerException != null)
                {
                    log.Write("Inner Exception");
                    log.Write("InnerEx: {0}\r\n{1}", x.InnerException.Message, x.InnerException.StackTrace);
                }
            }
            else
            {
                log.Write("Domain Level Unhandled Exception - No Exception Object");
            }
        }

		/// <summary>
		/// Runs on its own thread. It connects the database, starts CTI, opens boards, then ports,
		/// then MSI devices and then pooled resources, and checks the combined open errors before
		/// starting fax and line threads. Any exception sends ShuttingDown, and the state returns
		/// to Stopped so the engine can be restarted.
		/// </summary>
		public void StartSystem()
		{
			int rq=0;
			int i=0;
			// Collects open failures, so every board, port and resource is still tried and logged
			// before the single throw that follows all the opens.
			bool AtLeastOneError=false;
			
            try
            {
                // The setting is in seconds; for example, 5 gives a 5000 ms sleep before anything
                // is opened.
                if (cfg.pauseBeforeExecution > 0)
                {
                    log.Write("Pausing {0} seconds", cfg.pauseBeforeExecution);
                    Thread.Sleep(cfg.pauseBeforeExecution * 1000);
                }

                // Reset first so a restart cannot keep a connection from an earlier run. A null
                // connection later means no database: the stats thread test and each channel's
                // dbConnection both depend on it.
                cfg.dbConnection = null;

                // An empty connect string skips the database entirely. LoadConfiguration reads
                // this key as required, so it is never null here.
                if (cfg.databaseConnectString.Length > 0)
                {
                    log.Write("Connecting to database");

                    cfg.dbConnection = new DbConnection(log);

                    if(true==cfg.useSqlServer)
                        cfg.dbConnection.connectionType = "SqlServer";
                    else
                        cfg.dbConnection.connectionType = "ODBC";

                    // Any nonzero return code ends startup through the catch block below.
                    rq = cfg.dbConnection.Connect(cfg.databaseConnectString);
                    log.Write("Connect rc: {0}", rq);
    
                    if (rq != 0)
                        throw new Exception("Database Failure");
                }
                else
                {
                    log.Write("Database connection bypassed");
                }

                //Start
                log.Write("Initializing CTI32 and waiting for Dialogic service to start . . .");
                log.Write("CTI32Engine Version: {0}", version);
				log.Write("CTI32NetLib Version: {0}", cti.netLibVersion);

                // The flag passed to cti.Start is 2 with GlobalCall and 0 without, plus one when
                // setChannelState is set. For example, GlobalCall with channel state gives 3, and
                // no GlobalCall without channel state gives 0.
                if (cfg.useGlobalCall == true)
                {
                    int flag = 2;
                    if (cfg.setChannelState == true)
                        flag = 3;
                    rq = cti.Start(cfg.ctiLogName, cfg.ctiLogOption, "", flag);
                }
                else
                {
                    int flag = 0;
                    if (cfg.setChannelState == true)
                        flag = 1;
                    rq = cti.Start(cfg.ctiLogName, cfg.ctiLogOption, "", flag);
                }

                if (rq != 0)
                {
                    // A return of -99 is reported as an expired demo licence; every other nonzero
                    // code gets the generic message.
                    if (rq == -99)
                    {
                        log.Write("DEMO License has expired");
                        exception = "DEMO License has expired";
                    }
                    else
                    {
                        log.Write("Exception: CTI Failed to Start");
                        exception = "CTI Failed to Start";
                    }

                    // Throwing with the stored text makes the catch block log it and record it
                    // again in exception.
                    throw new Exception(exception);
                }

                log.Write("CTI Started");

                string serviceInfo = cti.Version();
                log.Write(serviceInfo);

                //Enable Stats
                if (cfg.sendStatsReport)
                    cti.SetStatistic(cti.StatCommand.CTIENABLESTATS, -1, "");

                // LoadConfiguration turns a missing DialMethod into an empty string, so this test
                // only skips an unset option.
                if (cfg.dialMethod.Length > 0)
                    cti.SetDialOption(cfg.dialMethod);

				// Auto configuration loads the system resources. Without it, resource pooling on
				// the classic library only discovers them, and under HmpElements the pooled
				// VoxChannels are built later from the port list.
				if (this.cfg.useAutoConfiguration==true)
					CTI32Engine.SystemResources.Load();
				else
				{
					if (true==cfg.useResourcePooling && false==cfg.useHmpElements)
						CTI32Engine.SystemResources.DiscoverOnly();
				}

                //Open boards
                for (i = 0; i < cfg.numBoards; i++)
                {
                    // With GlobalCall, every board is opened as a GlobalCall device with the
                    // board's own protocol, whatever its configured line type.
                    if (cfg.useGlobalCall == true)
                    {
                        log.Write("Opening GC Board {0}. . .", cfg.boardData[i].boardName);
                        cfg.boardData[i].dev = cti.OpenGCPort(cfg.boardData[i].boardName, 1, cfg.boardData[i].globalCallProtocol);
                    }
                    else
                    {
                        // Analog and PBX boards are opened as voice boards. The other line types
                        // each have their own open call below, and exactly one of these blocks
                        // matches, because LoadConfiguration rejects unknown types.
                        if (cfg.boardData[i].boardLineType == (int)CtiLineTypes.Analog || cfg.boardData[i].boardLineType == (int)CtiLineTypes.PBX)
                        {
                            log.Write("Opening Analog Board {0}.", cfg.boardData[i].boardName);
                            cfg.boardData[i].dev = cti.OpenVoicePort(cfg.boardData[i].boardName, 1, 0);
							// This fixed value is written first. The shared block below writes the
							// same parameter again when timeBetweenTouchTones is positive, so the
							// configured value wins.
							cti.SetParmInt(cfg.boardData[i].dev,cti.Parm.DXBD_T_IDD,10);
							// Analog board handles go into VoiceResourceBoards, so the per-port
							// step below finds the board already present and does not open it a
							// second time.
							if (cfg.useQualificationTemplates > 0)
							{
								VoiceResourceBoardEntry vrbe = new VoiceResourceBoardEntry();
								vrbe.BoardName = cfg.boardData[i].boardName;
								vrbe.Handle = cfg.boardData[i].dev;
								lock(this.VoiceResourceBoards.SyncRoot)
								{
									this.VoiceResourceBoards.Add(cfg.boardData[i].boardName, vrbe);
								}
							}
                        }

                        if (cfg.boardData[i].boardLineType == (int)CtiLineTypes.T1)
                        {
                            log.Write("Opening T1 Board {0}.", cfg.boardData[i].boardName);
                            cfg.boardData[i].dev = cti.OpenT1Port(cfg.boardData[i].boardName, 1);
							cti.SetParmInt(cfg.boardData[i].dev,cti.Parm.DTG_SETBDMD,25);
							cti.SetParmInt(cfg.boardData[i].dev,cti.Parm.DTG_IDLTYP,10);
                        }

                        if (cfg.boardData[i].boardLineType == (int)CtiLineTypes.PRI)
                        {
                            log.Write("Opening ISDN PRI Board {0}.", cfg.boardData[i].boardName);
                            cfg.boardData[i].dev = cti.OpenISDNPort(cfg.boardData[i].boardName, 1);
                        }

                        if (cfg.boardData[i].boardLineType == (int)CtiLineTypes.MSI)
                        {
                            log.Write("Opening MSI Board {0}.", cfg.boardData[i].boardName);
                            cfg.boardData[i].dev = cti.OpenStation(cfg.boardData[i].boardName, 1);
                        }
                    }

                    // A negative handle marks a failed open. The loop continues so the remaining
                    // boards are still tried and logged.
                    if (cfg.boardData[i].dev < 0)
                        AtLeastOneError = true;

                    // Touch-tone and flash timing are applied to each non-MSI board handle,
                    // GlobalCall boards included. A setting of zero or less leaves the device
                    // default alone.
                    if (cfg.boardData[i].boardLineType != (int)CtiLineTypes.MSI)
                    {
                        if (cfg.timeBetweenTouchTones > 0)
                        {
                            cti.SetParmInt(cfg.boardData[i].dev, cti.Parm.DXBD_T_IDD, cfg.timeBetweenTouchTones);
                            this.log.Write("Time between Touchtones set to: {0}", cfg.timeBetweenTouchTones);
                        }

                        if (cfg.lengthOfTouchTone > 0)
                        {
                            cti.SetParmInt(cfg.boardData[i].dev, cti.Parm.DXBD_TTDATA, cfg.lengthOfTouchTone);
                            this.log.Write("Length of Touchtone set to: {0}", cfg.lengthOfTouchTone);
                        }

                        if (cfg.flashTime > 0)
                        {
                            cti.SetParmInt(cfg.boardData[i].dev, cti.Parm.DXBD_FLASHTM, cfg.flashTime);
                            this.log.Write("Flash Time set to: {0}", cfg.flashTime);
                        }
                    }
                }

                // Optional hook: the default DLL's type may provide BoardSetup(ConfigData). It is
                // called once, after the boards open and before the ports, and any failure is
                // logged while startup continues.
                if (cfg.defaultDLL.Length > 0 && cfg.defaultType.Length > 0)
                {
                    log.Write("Checking For Custom BoardSetup Code.");

                    try
                    {
						// Through the DLL cache, the call goes to DllManager with the
						// configuration as the single argument instead of being loaded by
						// reflection here.
						if (cfg.useDllCache==true)
						{
							object[] setupArgs=new object[1];
							setupArgs[0]=cfg;

							DllManager.InvokeCTIDllMethod(this.cfg.defaultDLL,
								this.cfg.defaultType,
								"BoardSetup",
								setupArgs,
								DllManager.CallType.Normal);
						}
						else
						{
							Type[] methParamType = new Type[1];
							// With throwOnError set to true, a missing ConfigData type throws into
							// the catch below instead of returning null.
							methParamType[0] = Type.GetType("CTI32Engine.ConfigData", true);

							Assembly dll=Assembly.LoadFrom(this.cfg.defaultDLL);
							Type myType = dll.GetType(this.cfg.defaultType, true);

                            // The lookup needs the exact parameter list, so a BoardSetup method
                            // with any other signature is treated as absent and only logged.
                            MethodInfo toExecute = myType.GetMethod("BoardSetup", methParamType);
                            if (toExecute != null)
                            {
                                // A new instance is created for this single call, so the type
                                // needs a public parameterless constructor.
                                object theInstance = Activator.CreateInstance(myType);

                                object[] setupArgs=new object[1];
                                setupArgs[0] = cfg;
                                log.Write("Calling Module: {0}:{1}", this.cfg.defaultDLL, "BoardSetup");
                                toExecute.Invoke(theInstance, setupArgs);
                            }
                            else
                            {
                                log.Write("No Custom BoardSetup Code Found.");
                            }
						}
                    }
                    catch (Exception excpn)
                    {
                        log.Write("Executing BoardSetup Code: {0}", excpn.ToString());
                    }
                }

                //Open ports
                bool voice = false;
                // The PerfectCall setting is passed on every voice open in this method, both for
                // ports and for pooled channels.
                int perf=cfg.perfectCall;

                for (i = 0; i < cfg.numPorts; i++)
                {
                    // -1 means no file is open. StopSystem closes the handle only when it is zero
                    // or more.
                    cfg.channelData[i].vapHandle = -1;
                    // Each channel gets its own lock object, the shared log and the shared
                    // database connection (possibly null) before its line thread exists.
                    cfg.channelData[i].syncVar = new Object();
                    cfg.channelData[i].log = this.log;
                    cfg.channelData[i].dbConnection = this.cfg.dbConnection;

                    // chdev stays -1 whenever no voice device is opened for the port, as happens
                    // with pooled non-analog ports or an empty Name.
                    cfg.channelData[i].chdev=-1;
					// Under pooling, non-analog ports get no fixed voice device. Analog ports
					// still open their own, and those handles are moved into the pool further
					// down.
					if (cfg.useResourcePooling==true && cfg.channelData[i].lineType != (int)CtiLineTypes.Analog )
					{
						cfg.channelData[i].chdev=-1;
						//Create a structure for the device, but don't actually open it yet
                        if (cfg.useHmpElements == true)
                        {
                            // The VoxChannel is only described here, named after the port's Name.
                            // It is opened or linked with the other pooled channels after all
                            // ports are processed.
                            SRLLib.SRLDEVICEINFO sInfo = new SRLLib.SRLDEVICEINFO();

                            sInfo.iDevType = SRLLib.VirtualDeviceType.TYPE_R4_VOX_CHANNEL;
                            sInfo.szDevName = cfg.channelData[i].openName;

                            VoxChannel vch = new VoxChannel(sInfo, null);
                            SystemResources.VoxChannels.Add(vch);
                        }
					}
					else
					{
						// An empty Name means the port has no voice device, so chdev stays -1 and
						// no route is made for it later.
						if (cfg.channelData[i].openName.Length>0)
						{
							if (cfg.useQualificationTemplates>0)
							{
								lock(this.VoiceResourceBoards.SyncRoot)
								{
									// The board name is the port name without its last two
									// characters; for example, "boardXC1" gives "boardX". A
									// one-character name makes Substring throw, which ends startup
									// through the outer catch.
									string vrBoardName=cfg.channelData[i].openName.Substring(0,cfg.channelData[i].openName.Length - 2);
									// Each voice board is opened once. Later ports on the same
									// board, and analog boards added during the board loop, reuse
									// the existing entry.
									if (false==this.VoiceResourceBoards.ContainsKey(vrBoardName))
									{
										VoiceResourceBoardEntry vrbe = new VoiceResourceBoardEntry();
										log.Write("Opening Voice Resource Board {0}.",vrBoardName);
										vrbe.BoardName = vrBoardName;
										vrbe.Handle = cti.OpenVoicePort(vrBoardName, 1, 0);
										// A failed open is still stored, with its negative handle.
										// Parameter setting and closing skip entries whose Handle
										// is below zero.
										if (vrbe.Handle < 0)
											AtLeastOneError=true;
										
										this.VoiceResourceBoards.Add(vrBoardName, vrbe);
									}


								}
							}

							log.Write("Opening Port {0} . . .", cfg.channelData[i].openName);
							// Opened with 0 as the second argument, where the board opens above
							// pass 1. The PerfectCall value goes along as the third argument.
							cfg.channelData[i].chdev = cti.OpenVoicePort(cfg.channelData[i].openName, 0, perf);

							if (cfg.channelData[i].chdev<0)
								AtLeastOneError=true;

							log.Write("{0} started - chdev: {1}", cfg.channelData[i].openName,cfg.channelData[i].chdev);
						}
					}

                    // GlobalCall ports open their call-control device from T1Name, whatever the
                    // line type.
                    if (cfg.useGlobalCall == true)
                    {
                        log.Write("Opening GlobalCall Port {0} . . .", cfg.channelData[i].t1Name);
                        if (cfg.channelData[i].ipMediaDevice == null)
                        {
                            //We didn't pass in a media device
                            cfg.channelData[i].t1dev = cti.OpenGCPort(cfg.channelData[i].t1Name, 0, cfg.channelData[i].globalCallProtocol);
                        }
                        else
                        {
                            //We Passed In A Media Device.  Modify CallControl with ~[ipMediaDevice].  
                            //Example: "SIP~IPM2:1"  Will open a GlobalCall CallControl device passing "IP Media Device|IPM2:1" for the media device.
                            cfg.channelData[i].t1dev = cti.OpenGCPort(cfg.channelData[i].t1Name, 0, cfg.channelData[i].globalCallProtocol + "~" + cfg.channelData[i].ipMediaDevice);
                        }

						// A failed call-control open is recorded, and the rest of the port setup
						// continues with the negative handle.
						if (cfg.channelData[i].t1dev<0)
							AtLeastOneError=true;

						// Only without pooling is the port's fixed voice device routed to its
						// call-control device. Pooled channels do not have one fixed to the port.
						if (false==cfg.useResourcePooling)
						{
							if (cfg.channelData[i].openName.Length>0)
								cti.Route(cti.RouteEnum.DOROUTE, cfg.channelData[i].chdev, cti.DevType.SC_VOX, cfg.channelData[i].t1dev, cti.DevType.SC_SIP_NATIVE);
						}
						
                        // Channel statistics are keyed by the call-control handle and labelled
                        // with the configured port number, not the array index.
                        cti.SetStatistic(cti.StatCommand.CTISTATSCHANNEL, cfg.channelData[i].t1dev, cfg.channelData[i].port.ToString());

                        //set cap only on callcontrol for outbound_only               
                        if (cfg.channelData[i].twoWay == (int)cti.TwoWay.OUT)
                            cti.SetCap(cfg.channelData[i].t1dev, "outbound_only", 1);
                    }
                    else
                    {
                        // T1 ports: the line device is opened, routed to the voice device when the
                        // port has one, put on hook and registered for statistics.
                        if (cfg.channelData[i].lineType == (int)CtiLineTypes.T1)
                        {
                            log.Write("Opening DTI Port {0} . . .", cfg.channelData[i].t1Name);
                            cfg.channelData[i].t1dev = cti.OpenT1Port(cfg.channelData[i].t1Name, 0);

                            if (cfg.channelData[i].t1dev < 0)
                                AtLeastOneError = true;

							if (cfg.channelData[i].openName.Length>0)
								cti.Route(cti.RouteEnum.DOROUTE, cfg.channelData[i].chdev, cti.DevType.SC_VOX, cfg.channelData[i].t1dev, cti.DevType.SC_SIP_NATIVE);

                            // Putting the trunk on hook leaves it idle before its line thread
                            // starts.
                            cti.SetHook(cfg.channelData[i].t1dev, cti.HookState.ONHOOK);
                            cti.SetStatistic(cti.StatCommand.CTISTATSCHANNEL, cfg.channelData[i].t1dev, cfg.channelData[i].port.ToString());

                            //set cap only on trunk for outbound_only               
                            if (cfg.channelData[i].twoWay == (int)cti.TwoWay.OUT)
                                cti.SetCap(cfg.channelData[i].t1dev, "outbound_only", 1);
                        }

                        // PRI ports follow the T1 steps except that no hook state is set here.
                        if (cfg.channelData[i].lineType == (int)CtiLineTypes.PRI)
                        {
                            log.Write("Opening DTI Port {0} . . .", cfg.channelData[i].t1Name);
                            cfg.channelData[i].t1dev = cti.OpenISDNPort(cfg.channelData[i].t1Name, 0);

                            if (cfg.channelData[i].t1dev < 0)
                                AtLeastOneError = true;

							if (cfg.channelData[i].openName.Length>0)
								cti.Route(cti.RouteEnum.DOROUTE, cfg.channelData[i].chdev, cti.DevType.SC_VOX, cfg.channelData[i].t1dev, cti.DevType.SC_SIP_NATIVE);

                            cti.SetStatistic(cti.StatCommand.CTISTATSCHANNEL, cfg.channelData[i].t1dev, cfg.channelData[i].port.ToString());

                            //set cap only on trunk for outbound_only               
                            if (cfg.channelData[i].twoWay == (int)cti.TwoWay.OUT)
                                cti.SetCap(cfg.channelData[i].t1dev, "outbound_only", 1);
                        }

                        // Analog and PBX lines have a single device that serves both as the voice
                        // and the line device.
                        if (cfg.channelData[i].lineType == (int)CtiLineTypes.Analog || cfg.channelData[i].lineType == (int)CtiLineTypes.PBX)
                        {
                            // Records that at least one analog or PBX port exists. The pooling
                            // step below then links these open handles into the pool instead of
                            // opening every pooled channel.
                            voice = true;
                            cti.SetHook(cfg.channelData[i].chdev, cti.HookState.ONHOOK);
                            // When no Name was given, chdev is -1, so t1dev becomes -1 too and the
                            // port counts as an error.
                            cfg.channelData[i].t1dev = cfg.channelData[i].chdev;

                            if (cfg.channelData[i].t1dev < 0)
                                AtLeastOneError = true;

                            // The device is routed to itself: as SC_VOX on one side and SC_LSI on
                            // the other, using the same handle.
                            cti.Route(cti.RouteEnum.DOROUTE, cfg.channelData[i].chdev, cti.DevType.SC_VOX, cfg.channelData[i].t1dev, cti.DevType.SC_LSI);
                            cti.SetStatistic(cti.StatCommand.CTISTATSCHANNEL, cfg.channelData[i].chdev, cfg.channelData[i].port.ToString());

                            //set cap only on trunk for outbound_only               
                            if (cfg.channelData[i].twoWay == (int)cti.TwoWay.OUT)
                                cti.SetCap(cfg.channelData[i].t1dev, "outbound_only", 1);
                        }

                        // MSI ports open a station from T1Name and route the voice device to it
                        // when the port has a Name.
                        if (cfg.channelData[i].lineType == (int)CtiLineTypes.MSI)
                        {
                            log.Write("Opening MSI Port {0} . . .", cfg.channelData[i].t1Name);
                            cfg.channelData[i].t1dev = cti.OpenStation(cfg.channelData[i].t1Name, 0);

                            if (cfg.channelData[i].t1dev < 0)
                                AtLeastOneError = true;

                            if (cfg.channelData[i].openName.Length > 0)
                                cti.Route(cti.RouteEnum.DOROUTE, cfg.channelData[i].chdev, cti.DevType.SC_VOX, cfg.channelData[i].t1dev, cti.DevType.SC_MSI);

                            cti.SetStatistic(cti.StatCommand.CTISTATSCHANNEL, cfg.channelData[i].t1dev, cfg.channelData[i].port.ToString());

                            //set cap only on trunk for outbound_only               
                            if (cfg.channelData[i].twoWay == (int)cti.TwoWay.OUT)
                                cti.SetCap(cfg.channelData[i].t1dev, "outbound_only", 1);
                        }
                    }
                }

                // Boards and stations listed under MsiBoards are opened after all regular ports.
                // msiNumPorts counts the stations read for these boards across all of them.
                if (cfg.msiNumBoards > 0)
                {
                    for (i = 0; i < cfg.msiNumBoards; i++)
                    {
                        log.Write("Opening MSI Board {0}. . .", cfg.msiBoardData[i].boardName);
                        cfg.msiBoardData[i].dev = cti.OpenStation(cfg.msiBoardData[i].boardName, 1);

                        if (cfg.msiBoardData[i].dev < 0)
                            AtLeastOneError = true;

                        log.Write("MSI Board {0} - dev: {1}", cfg.msiBoardData[i].boardName, cfg.msiBoardData[i].dev);
                    }

                    for (i = 0; i < cfg.msiNumPorts; i++)
                    {
                        log.Write("Opening MSI Port {0} - {1} . . .", cfg.msiPortData[i].port, cfg.msiPortData[i].openName);
                        cfg.msiPortData[i].msidev = cti.OpenStation(cfg.msiPortData[i].openName, 0);

                        if (cfg.msiPortData[i].msidev < 0)
                            AtLeastOneError = true;

                        cfg.msiPortData[i].currentVolume = -3;

                        log.Write("MSI Port {0} - {1} - dev: {2}", cfg.msiPortData[i].port, cfg.msiPortData[i].openName, cfg.msiPortData[i].msidev);
                    }
                }
				// Pooled resources are set up only after all ports, because the matching below
				// needs the analog handles opened in the port loop.
				if (cfg.useResourcePooling==true)
				{
					if (voice==true)
					{
                        // Each pooled VoxChannel takes over the handle of the port whose Name
                        // matches its device name, ignoring case. That port's chdev becomes -1, so
                        // only the pool owns the device.
                        foreach (VoxChannel vch in CTI32Engine.SystemResources.VoxChannels)
                        {
                            int chdev=-1;

                            for (i = 0; i < cfg.numPorts; i++)
                            {
                                //Link thie ChannelData for this port to the VoxChannel
                                if (cfg.channelData[i].openName.ToLower() == vch.DeviceInfo.szDevName.ToLower())
                                {
                                    chdev = cfg.channelData[i].chdev;
                                    cfg.channelData[i].chdev = -1;
                                    break;
                                }
                           }

                           // With no matching port, the channel is opened here. Only channels that
                           // open successfully are queued for use.
                           if (chdev==-1)
                           {
                               if(vch.Open(perf)<0)
                                   AtLeastOneError=true;
                               else
                               {
                                   lock(CTI32Engine.SystemResources.VoxChannelQueue.SyncRoot)
                                   {
                                       CTI32Engine.SystemResources.VoxChannelQueue.Enqueue(vch);
                                   }
                               }
                           }
                           else
                           {
                               // A matched channel reuses the port's already-open handle instead
                               // of opening the device again, and is queued at once.
                               vch.chdev=chdev;
                               lock(CTI32Engine.SystemResources.VoxChannelQueue.SyncRoot)
                               {
                                   CTI32Engine.SystemResources.VoxChannelQueue.Enqueue(vch);
                               }
                           }
                        }
					}
					else
					{
                        // With no analog ports, every pooled channel is opened in one call. A true
                        // result is taken as a failure.
                        if (SystemResources.OpenAllVoxChannels(perf) == true)
                            AtLeastOneError = true;
					}

                    // IPM boards and channels are opened for pooling after the vox channels.
                    SystemResources.OpenAllIpmBoards();
                    SystemResources.OpenAllIpmChannels();
				}
				
                // This one throw covers every open failure collected above. The catch block then
                // raises ShuttingDown and resets the state.
                if (AtLeastOneError)
				{
					throw new Exception("Errors were detected opening boards,channels, or resources.  Shutting Down");
				}

                if (cfg.numFaxPorts > 0)
                {
                    // Fax resources are numbered from 1 up to numFaxPorts in this call, the same
                    // range used to disable ports and later shut them down.
                    rq = cti.InitializeFax(1, cfg.numFaxPorts);
                    log.Write("Fax Resources started - RC:{0}", rq);
                    // Ports listed as disabled are turned off only when the fax start returns a
                    // positive value. For example, with entries [2, 4] and a count of 2, fax ports
                    // 2 and 4 are disabled.
                    if (rq > 0)
                    {
                        for (i = 0; i < disableFaxPortCount; i++)
                        {
                            cti.DisableFaxResource(disableFaxPort[i]);
                        }
                    }
                    // The next fax port index starts at 0 after each start.
                    cfg.nextFaxPort = 0;

                    // The INI setting is consulted only under the CTI32 library, not under
                    // HmpElements.
                    if (cti.Library == Library.CTI32)
                    {
                        StringBuilder retBuf = new StringBuilder(100);
                        // CTI32.INI is read from this assembly's folder, resolved through
                        // GetMyDllWorkingDirectory. A missing key yields the default "0".
                        FenrivexLibrary.GetPrivateProfileString("HMP", "HandleReqModifyCall", "0", retBuf, 100, GetMyDllWorkingDirectory(Assembly.GetExecutingAssembly().CodeBase) + "\\CTI32.INI");

                        // After trimming, any value other than "0" forces callers to use the fax
                        // overloads that name a device.
                        if (retBuf.ToString().Trim() != "0")
                        {
                            log.Write("Application MUST use FaxResource Overloads.");
                            ForceFaxResourceOverloads = true;
                        }
                    }
                }

				//Set special CAP blocks
				if (cfg.useQualificationTemplates > 0)
				{
					// Touch-tone and flash timing are applied to each voice board opened for
					// qualification templates, while holding the map's lock.
					lock (VoiceResourceBoards.SyncRoot)
					{
						foreach (DictionaryEntry de in VoiceResourceBoards)
						{
							VoiceResourceBoardEntry vrbe=de.Value as VoiceResourceBoardEntry;
							if (vrbe!=null)
							{
								this.log.Write("Setting Parms On Voice Board {0}.", vrbe.BoardName);

								// Entries whose open failed hold a negative handle and are
								// skipped.
								if (vrbe.Handle > -1)
								{
									if (cfg.timeBetweenTouchTones > 0)
									{
										cti.SetParmInt(vrbe.Handle, cti.Parm.DXBD_T_IDD, cfg.timeBetweenTouchTones);
										this.log.Write("Time between Touchtones set to: {0}", cfg.timeBetweenTouchTones);
									}

									if (cfg.lengthOfTouchTone > 0)
									{
										cti.SetParmInt(vrbe.Handle, cti.Parm.DXBD_TTDATA, cfg.lengthOfTouchTone);
										this.log.Write("Length of Touchtone set to: {0}", cfg.lengthOfTouchTone);
									}

									if (cfg.flashTime > 0)
									{
										cti.SetParmInt(vrbe.Handle, cti.Parm.DXBD_FLASHTM, cfg.flashTime);
										this.log.Write("Flash Time set to: {0}", cfg.flashTime);
									}
								}
							}
							else
							{
								this.log.Write("Could'nt cast a DictionaryEntry to a VoiceResourceBoardEntry while attempting to close Voice Resource Boards!");
							}
						}
					}
				}

                //Special Cap blocks
                LoadCap();

                //Start Threads    
                LineThread[] lt = new LineThread[cfg.numPorts];
                ThreadStart[] ts = new ThreadStart[cfg.numPorts];
                Thread[] t = new Thread[cfg.numPorts];

                // One thread per configured port, named "Line" plus the port number; port 12, for
                // example, runs on "Line12". Each thread runs CallLogic on its own ChannelData.
                for (i = 0; i < cfg.numPorts; i++)
                {
                    log.Write("Starting thread for port {0}", cfg.channelData[i].port);
                    lt[i] = new LineThread();
                    lt[i].lineData = cfg.channelData[i];
                    lt[i].msiData = null;
                    lt[i].cfg = this.cfg;

                    ts[i] = new ThreadStart(lt[i].CallLogic);
                    t[i] = new Thread(ts[i]);
                    t[i].Name = "Line"+cfg.channelData[i].port.ToString();
                    t[i].Start();
                }

                // The stats thread runs when stats reporting is on or a database is connected.
                // StopSystem uses the same test, plus a null check, to stop it.
                if (cfg.sendStatsReport || cfg.dbConnection!=null)
                {
                    log.Write("Starting Stats Thread");

                    statThread = new LineThread();
                    statThread.lineData = null;
                    statThread.msiData = null;
                    statThread.cfg = this.cfg;
                    statThread.log = this.log;

                    // The stats thread gets no line data; the configuration and log set above are
                    // all it is given.
                    Thread statsThread = new Thread(statThread.StatsThread);
                    statsThread.Name = "StatsThread";
                    statsThread.Start();
                }

                // The user dispatch thread starts whenever a DispatchDLL is configured. The thread
                // is named after the DLL path.
                if (this.cfg.dispatchDLL.Length > 0)
                {
                    log.Write("Starting User Custom Thread");

                    userThread = new LineThread();
                    userThread.lineData = null;
                    userThread.cfg = this.cfg;
                    userThread.log = this.log;

                    Thread dispatchThread = new Thread(userThread.UserThread);
                    dispatchThread.Name = this.cfg.dispatchDLL; 
                    dispatchThread.Start();
                }
            }
            catch (Exception e)
            {
                // Every failure above ends here. Listeners get ShuttingDown first, then the state
                // returns to Stopped so Start can be called again.
                log.Write("Exception: {0}", e.ToString());
                exception = e.ToString();

                if (this.ShuttingDown!=null)
					this.ShuttingDown();
                
                //Let it be restarted
                CtiEngineState = CtiEngineState.Stopped;
                return;
            }

            // Running is set only after every line, stats and dispatch thread has been started.
            CtiEngineState = CtiEngineState.Running;
		}

		/// <summary>
		/// Static, so every engine shares one lifecycle. Each set, even to the same value, raises
		/// EngineStateChange synchronously on the setting thread.
		/// </summary>
		public static CtiEngineState CtiEngineState
		{
			get
			{
				return s_CtiEngineState;
			}
			set
			{
                s_CtiEngineState = value;

                // With no subscribers, the state change is stored silently.
                if (EngineStateChange != null)
                {
                    EngineStateChange(s_CtiEngineState);
                }
			}
		}

        /// <summary>
        /// Static, like the state it reports. Subscribers are called on whatever thread changes the
        /// state.
        /// </summary>
        public static event EngineStateChange EngineStateChange;

		private void cti_OnDialing(int chdev, string dialstr, int call_progress, int maxtime, string originating_phone_number)
		{
            foreach (ChannelData ch in cfg.channelData)
            {
                if (ch != null)
                {
                    if (ch.chdev == chdev && ch.lineType == (int)CtiLineTypes.Analog)
                        return;

                    if (ch.t1dev == chdev)
                    {
                        if (ch.lineType == (int)CtiLineTypes.PRI)
                            break;

                        if (ch.lineType == (int)CtiLineTypes.T1)
                            return;
                    }
                }
            }
			return;
		}

		private void cti_OnDialingComplete(int chdev, cti.DialResult result)
		{
		}

		private void cti_OnSettingHook(int chdev, cti.HookState hook)
		{
		}

		/// <summary>
		/// Starts a graceful stop only from Running; every other state is logged and left
		/// unchanged. The waiting happens on a worker thread, so this returns as soon as the state
		/// is StoppingControlled.
		/// </summary>
		public void ControlledStop()
		{
            try
            {
                log.Write("Controlled stop requested.");
                log.Write("Current State Is: " + CtiEngineState.ToString());

                switch (CtiEngineState)
                {
                    case CtiEngineState.Stopped:
                        {
                            log.Write("System Not Running!");
                            return;
                        }
                    case CtiEngineState.Starting:
                        {
                            log.Write("System In Starting State.  Wait For Running State Please!");
                            return;
                        }
                    case CtiEngineState.Running:
                        {
                            CtiEngineState = CtiEngineState.StoppingControlled;
                            break;
                        }
                    case CtiEngineState.StoppingControlled:
                        {
                            log.Write("System Already In Stopping Controlled State!");
                            return;
                        }
                    case CtiEngineState.StoppingImmediate:
                        {
                            log.Write("System Already In Stopping Immediate State!");
                            return;
                        }
                    default:
                        {
                            log.Write("System In Unknown State!  Contact Support!");
                            return;
                        }
                }
                
                log.Write("Starting Controlled Shutdown Worker Thread");

                // The worker owns the rest of the stop. An exception in it is logged there and
                // never reaches this caller.
                Thread stopWorker = new Thread(ContolledStopWorker);
                stopWorker.Start();

                log.Write("ContolledStopWorker thread started");
            }
            catch (Exception e)
            {
                log.Write("Exception: {0}", e.ToString());
                exception = e.ToString();
                throw new Exception(e.ToString());
            }
		}

        /// <summary>
        /// Asks every line thread to finish, waits without a time limit until all of them report
        /// done, and then asks the service manager to stop the service.
        /// </summary>
        private void ContolledStopWorker()
        {
            try
            {
                log.Write("ContolledStopWorker shutting down threads.");

                bool shutdown;

                // The flags are set and the threads woken under cfg.syncVar, the lock the
                // outbound-line methods use, so this runs between reservations and never during
                // one.
                lock (cfg.syncVar)
                {
                    for (int i = 0; i < cfg.numPorts; i++)
                    {
                        if (cfg.channelData != null)
                        {
                            // 1 requests shutdown; the loop below waits for each port to reach 2.
                            cfg.channelData[i].shutdown = 1;
                            cfg.channelData[i].threadEvent.Set();
                        }
                    }
                }

                log.Write("ContolledStopWorker waiting for all threads to stop.");

                // Polls once a second and has no time limit.
                do
                {
                    Thread.Sleep(1000);

                    // Any change of state, such as Stop moving it to StoppingImmediate, ends the
                    // wait and leaves the remaining work to that path.
                    if (CtiEngineState != CtiEngineState.StoppingControlled)
                    {
                        log.Write("ContolledStopWorker sees change in CtiEngineState.  Exiting.");
                        return;
                    }

                    shutdown = false;

                    for (int i = 0; i < cfg.numPorts; i++)
                    {
                        if (cfg.channelData != null)
                        {
                            // The first port not yet at 2 is enough to keep waiting.
                            if (cfg.channelData[i].shutdown != 2)
                            {
                                shutdown = true;
                                break;
                            }
                        }
                    }
                } while (shutdown == true);

                log.Write("ContolledStopWorker is now stopping the service and Exiting.");
                // StopService only acts when running as a service. Otherwise it logs, and the
                // state remains StoppingControlled.
                this.StopService();
            }
            catch (Exception e)
            {
                log.Write("Exception in ContolledStopWorker: {0}", e.Message);
            }
        }

        /// <summary>
        /// Accepts every active state, Starting included, and moves to StoppingImmediate; this also
        /// makes a waiting controlled-stop worker exit. The teardown runs on the caller's thread.
        /// </summary>
        public void Stop()
        {
            try
            {
                log.Write("CTI32 engine is stopping.");
                log.Write("Current State Is: " + CtiEngineState.ToString());

                switch (CtiEngineState)
                {
                    case CtiEngineState.Stopped:
                        {
                            log.Write("System Not Running!");
                            return;
                        }
                    case CtiEngineState.Starting:
                    case CtiEngineState.Running:
                    case CtiEngineState.StoppingControlled:
                    case CtiEngineState.StoppingImmediate:
                        {
                            CtiEngineState = CtiEngineState.StoppingImmediate;
                            break;
                        }
                    default:
                        {
                            log.Write("System In Unknown State!  Contact Support!");
                            return;
                        }
                }

                this.StopSystem();
            }
            catch (Exception e)
            {
                log.Write("Exception: {0}", e.ToString());
                exception = e.ToString();
                throw new Exception(e.ToString());
            }
        }

		/// <summary>
		/// Signals all threads, waits up to about ten seconds for the line threads, and then closes
		/// fax, pooled resources, MSI stations, ports, boards and qualification voice boards in
		/// that order. It then stops the library, the database and the log, and finally sets
		/// Stopped.
		/// </summary>
		public void StopSystem()
		{
			int i=0;
			
            try
            {
				this.log.Write("Signaling {0} threads to shut down", cfg.numPorts);

                // ISDN shutdown is requested before any thread is signalled.
                cti.ISDN_Shutdown();

                //Shut down threads
                for (i = 0; i < cfg.numPorts; i++)
                {
                    if (cfg.channelData != null)
                    {
                        // Only 0 is raised to 1, so a thread that has already reported 2 keeps its
                        // finished mark.
                        if (cfg.channelData[i].shutdown == 0)
                            cfg.channelData[i].shutdown = 1;

                        // When IsHangUp returns 0, the line is treated as still in use: it is put
                        // on hook and its voice device stopped before the thread is woken.
                        if (cti.IsHangUp(cfg.channelData[i].t1dev) == 0)
                        {
                            log.Write("Stop: Hanging up on {0}", cfg.channelData[i].port);
                            cti.SetHook(cfg.channelData[i].t1dev, cti.HookState.ONHOOK);
                            cti.StopChannel(cfg.channelData[i].chdev);
                        }

                        // Wakes each line thread, whether or not it had a call, so it can see the
                        // shutdown flag.
                        cfg.channelData[i].threadEvent.Set();
                    }
                }

                // The threads are missing when the start failed, or is still running, before them.
                if ((cfg.sendStatsReport || cfg.dbConnection != null) && statThread != null)
                {
                    log.Write("Stopping Stats Thread");
                    // The flag is set before the pulse. Monitor.Pulse must be called while holding
                    // statsSyncVar, hence the lock.
                    statThread.shutdown = 1;
                    lock (cfg.statsSyncVar)
                    {
                        Monitor.Pulse(cfg.statsSyncVar);
                    }
                }

                // The user dispatch thread is stopped only when both the DLL and a stop method are
                // configured. A failure here is logged and the teardown continues.
                if (cfg.dispatchDLL.Length > 0 && cfg.dispatchStopMethod.Length > 0)
                {
                    log.Write("Stopping user dispatch thread");
                    try
                    {
						if (cfg.useDllCache==true)
						{
							// The DLL cache is shut down before the stop method is called through
							// it.
							DllManager.Shutdown();

							object[] setupArgs=new object[1];
							setupArgs[0]=cfg;

							DllManager.InvokeCTIDllMethod(this.cfg.dispatchDLL, 
								this.cfg.dispatchType, this.cfg.dispatchStopMethod, 
								setupArgs, DllManager.CallType.DispatchStop);
						}
						else
						{
							// The stop method is looked up with the exact parameter list
							// (ConfigData) and invoked on a new instance of the dispatch type.
							Type[] methParamType = new Type[1];
							methParamType[0] = Type.GetType("CTI32Engine.ConfigData", true);

							Assembly dll=Assembly.LoadFrom(this.cfg.dispatchDLL);
							Type myType = dll.GetType(this.cfg.dispatchType, true);
							MethodInfo toExecute = myType.GetMethod(this.cfg.dispatchStopMethod, methParamType);
							object theInstance = Activator.CreateInstance(myType);

							object[] setupArgs=new object[1];
							setupArgs[0]=cfg;
							toExecute.Invoke(theInstance,setupArgs);
						}
                    }
                    catch (Exception e)
                    {
                        log.Write("UserThread: Error stopping user thread!  Message: " + e.Message);
                    }
                }

                log.Write("Waiting for all threads to stop . . .");
                // Polls up to ten times, one second apart. The inner loop stops at the first port
                // not yet at 2, and j reaching numPorts means all have finished; with 4 ports and
                // index 2 still running, j ends at 2 and another second passes.
                int count = 10;
                int j;
                for (i = 0; i < count; i++)
                {
                    for (j = 0; j < cfg.numPorts; j++)
                    {
                        if (cfg.channelData != null)
                        {
                            if (cfg.channelData[j].shutdown != 2)
                                break;
                        }
                    }

                    if (j == cfg.numPorts)
                        break;

                    Thread.Sleep(1000);
                }

                // All ten polls ended without every port at 2, so lines that are still off hook
                // get a second hang-up pass before devices are closed.
                if (i == count)
                {
                    log.Write("Threads did not stop");
                    for (i = 0; i < cfg.numPorts; i++)
                    {
                        if (cfg.channelData != null)
                        {
                            if (cti.IsHangUp(cfg.channelData[i].t1dev) == 0)
                            {
                                log.Write("Stop: Hanging up on {0}", cfg.channelData[i].port);
                                cti.SetHook(cfg.channelData[i].t1dev, cti.HookState.ONHOOK);
                                cti.StopChannel(cfg.channelData[i].chdev);
                            }
                        }
                    }
                }

                // One more second passes before devices start closing, whether or not the threads
                // finished.
                Thread.Sleep(1000);

                if ((cfg.sendStatsReport || cfg.dbConnection != null) && statThread != null)
                {
                    // A stats thread whose flag is still 1 never acknowledged the request; only a
                    // warning is logged.
                    if (statThread.shutdown == 1)
                        log.Write("Warning: The stat thread did not stop normally");
                }

                if (cfg.dispatchDLL.Length > 0 && cfg.dispatchStopMethod.Length > 0 && userThread != null)
                {
                    if (userThread.shutdown != 2)
                        log.Write("Warning: The user dispatch thread did not stop normally");
                }

                // Fax resources are shut down with the same count that started them.
                if (cfg.numFaxPorts > 0)
                {
                    int rq = cti.ShutdownFax(1, cfg.numFaxPorts);
                    log.Write("Fax Shutdown - RC:{0}", rq);
                }

				// Pooled vox channels and IPM boards and channels are closed before the fixed
				// ports and boards.
				if (this.cfg.useResourcePooling==true)
				{
						SystemResources.CloseAllVoxChannels();
                        SystemResources.CloseAllIpmBoards();
                        SystemResources.CloseAllIpmChannels();
				}

                #region Close MSI Board/Port

                // MSI stations are closed before their boards, the reverse of the order they were
                // opened in.
                if (cfg.msiNumBoards > 0)
                {
                    for (i = 0; i < cfg.msiNumPorts; i++)
                    {
                        log.Write("Closing MSI Port {0} - {1} . . .", cfg.msiPortData[i].port, cfg.msiPortData[i].openName);
                        cti.CloseStation(cfg.msiPortData[i].msidev);
                    }

                    for (i = 0; i < cfg.msiNumBoards; i++)
                    {
                        log.Write("Closing MSI Board {0}. . .", cfg.msiBoardData[i].boardName);
                        cti.CloseStation( cfg.msiBoardData[i].dev);
                    }
                }

                #endregion

                #region Close Ports

                // With GlobalCall, only the call-control device is closed. Otherwise the voice
                // device is closed when open, then the line device by line type when valid; analog
                // lines share one handle, so they have no separate line close.
                for (i = 0; i < cfg.numPorts; i++)
                {
                    if (cfg.useGlobalCall == true)
                    {
                        log.Write("Closing GC port {0}", cfg.channelData[i].t1Name);
                        cti.CloseGCPort(cfg.channelData[i].t1dev);
                    }
                    else
                    {
                        if (cfg.channelData[i].chdev >= 0)
                        {
                            log.Write("Closing Port {0} . . .", cfg.channelData[i].openName);
                            cti.CloseVoicePort(cfg.channelData[i].chdev);
                        }

                        if (cfg.channelData[i].lineType == (int)CtiLineTypes.T1 && cfg.channelData[i].t1dev >= 0)
                        {
                            log.Write("Closing DTI Port {0} . . .", cfg.channelData[i].t1Name);
                            cti.CloseT1Port(cfg.channelData[i].t1dev);
                        }

                        if (cfg.channelData[i].lineType == (int)CtiLineTypes.PRI && cfg.channelData[i].t1dev >= 0)
                        {
                            log.Write("Closing ISDN Port {0} . . .", cfg.channelData[i].t1Name);
                            cti.CloseISDNPort(cfg.channelData[i].t1dev);
                        }

                        if (cfg.channelData[i].lineType == (int)CtiLineTypes.MSI && cfg.channelData[i].t1dev >= 0)
                        {
                            log.Write("Closing MSI Station Port {0} . . .", cfg.channelData[i].t1Name);
                            cti.CloseStation(cfg.channelData[i].t1dev);
                        }
                    }

                    // Any play file still open on the channel is closed, whatever the line type.
                    if (cfg.channelData[i].vapHandle >= 0)
                        cti.FileClose(cfg.channelData[i].vapHandle);
                }

                #endregion

                #region Close Boards

                // Each board is closed with the call that matches how StartSystem opened it.
                for (i = 0; i < cfg.numBoards; i++)
                {
                    if (cfg.useGlobalCall == true)
                    {
                        log.Write("Closing GC board {0}.", cfg.boardData[i].boardName);
                        cti.CloseGCPort(cfg.boardData[i].dev);
                    }
                    else
                    {
                        if (cfg.boardData[i].boardLineType==(int)CtiLineTypes.Analog || cfg.boardData[i].boardLineType==(int)CtiLineTypes.PBX)
                        {
                            log.Write("Closing Analog Board {0}.", cfg.boardData[i].boardName);
                            cti.CloseVoicePort(cfg.boardData[i].dev);
							// Analog boards are removed from the map after closing, so the loop
							// below does not close the same handle a second time.
							if (cfg.useQualificationTemplates > 0)
							{
								lock (VoiceResourceBoards.SyncRoot)
								{
									try
									{
										VoiceResourceBoards.Remove(cfg.boardData[i].boardName);
									}
									catch
									{
										this.log.Write("Could'nt Find Voice Resource Board {0} in VoiceResourceBoards Collection!",cfg.boardData[i].boardName);
									}
								}
							}
                        }

                        if (cfg.boardData[i].boardLineType == (int)CtiLineTypes.T1)
                        {
                            log.Write("Closing T1 Board {0}.", cfg.boardData[i].boardName);
                            cti.CloseT1Port(cfg.boardData[i].dev);
                        }

                        if (cfg.boardData[i].boardLineType == (int)CtiLineTypes.PRI)
                        {
                            log.Write("Closing ISDN PRI Board {0}.", cfg.boardData[i].boardName);
                            cti.CloseISDNPort(cfg.boardData[i].dev);
                        }

                        if (cfg.boardData[i].boardLineType == (int)CtiLineTypes.MSI)
                        {
                            log.Write("Closing MSI Station {0}.", cfg.boardData[i].boardName);
                            cti.CloseStation(cfg.boardData[i].dev);
                        }
                    }
                }

                // The remaining entries are boards opened per port. They are closed, and the map
                // is cleared so a restart builds it afresh.
                if (cfg.useQualificationTemplates > 0)
                {
                    lock (VoiceResourceBoards.SyncRoot)
                    {
                        foreach (DictionaryEntry de in VoiceResourceBoards)
                        {
                            VoiceResourceBoardEntry vrbe = de.Value as VoiceResourceBoardEntry;
                            if (vrbe != null)
                            {
                                this.log.Write("Closing Voice Resource Board {0}.", vrbe.BoardName);
                                if (vrbe.Handle > -1)
                                {
                                    cti.CloseVoicePort(vrbe.Handle);
                                }
                            }
                            else
                            {
                                this.log.Write("Could'nt cast a DictionaryEntry to a VoiceResourceBoardEntry while attempting to close Voice Resource Boards!");
                            }
                        }

                        VoiceResourceBoards.Clear();
                    }
                }

                #endregion

                // Statistics are disabled before the library itself is stopped.
                cti.SetStatistic(cti.StatCommand.CTIDISABLESTATS, -1, "");
                cti.Stop();

                log.Write("CTI Stopped");

                if (cfg.dbConnection != null)
                    cfg.dbConnection.Disconnect();

				// The log is stopped before the final state is set, so "CTI Stopped" is the last
				// message written by this method.
				log.Stop();

                CtiEngineState = CtiEngineState.Stopped;
            }
            catch (Exception e)
            {
                // If any step throws, the state keeps its stopping value, so Start refuses until
                // something sets it back to Stopped.
                log.Write("Exception: {0}", e.ToString());
                throw new Exception(e.ToString());
            }
		}

		/// <summary>
		/// Finds the port by voice or line handle, then its named DialMask, and applies the first
		/// rule whose Source is a prefix of the number, replacing that prefix with Destination.
		/// Returns null when no port has the handle, and the number unchanged when the port has no
		/// mask, the mask is not found, or no rule matches.
		/// </summary>
		public string ApplyDialingMask(int chdev, string number)
		{
			int dport = -1;
			int rule = -1, i;
			string source, dest, newNumber;

			//find port
			for (i=0;i<this.cfg.numPorts;i++)
			{
				if (this.cfg.channelData[i].chdev == chdev || this.cfg.channelData[i].t1dev == chdev)
				{
					dport = i;
					break;
				}
			}

			if (dport == -1)
			{
				this.log.Write("Could not find port with Dialing Rule");
				return (null);
			}

			if (this.cfg.channelData[dport].dialMask.Length == 0)
				return (number);

			//find DialingMask rule
			for (i = 0; i < this.cfg.numDialMasks; i++)
			{
				// Mask IDs must match exactly, case included. The first mask with that ID is used.
				if (string.Compare(this.cfg.dialMask[i].id, this.cfg.channelData[dport].dialMask) == 0)
				{
					rule = i;
					break;
				}
			}

			if (rule == -1)
			{
				this.log.Write("Could not find DialingMask {0}", this.cfg.channelData[dport].dialMask);
				return (number);
			}

			// Rules are tried in the order they were read from the configuration, and the first
			// match wins.
			for (i = 0; i < this.cfg.dialMask[rule].numRules; i++)
			{
				source = this.cfg.dialMask[rule].dialRule[i].source;
				dest = this.cfg.dialMask[rule].dialRule[i].destination;

				// An empty Source matches every number, so Destination is prepended and later
				// rules are never tried; for example, Source "" with Destination "9" turns
				// "5551234" into "95551234".
				if (source.Length == 0)
				{
					this.log.Write("Dial rule {0} source:{1} dest:{2} input:{3} result:{4}", 
						this.cfg.dialMask[rule].id, source, dest, number, dest+number);

					return (dest + number);
				}

				// For example, Source "9" with Destination "1" turns "95551234" into "15551234":
				// the "9" is removed and "1" is put in front.
				if (number.StartsWith(source))
				{
					newNumber=number.Remove(0, source.Length);

					this.log.Write("Dial rule {0} source:{1} dest:{2} input:{3} result:{4}", 
						this.cfg.dialMask[rule].id, source, dest, number, dest+newNumber);

					return (dest + newNumber);
				}
			}

			return (number);
		}

		/// <summary>
		/// Reserves the highest-numbered free OUT line, or failing that the highest free INOUT
		/// line, skipping MSI lines. It stores the call details and wakes that line's thread,
		/// returning 0 on success and -1 when none is free.
		/// </summary>
		public int LaunchOutboundCall(string module, string method, string namespaceDotClass, object userData)
		{
			int i;

			lock (cfg.syncVar)
			{
				// Searches downward. With OUT lines at indexes 3 (busy) and 2 (free), index 2 is
				// chosen.
				for (i = cfg.numPorts-1; i >= 0; i--)
				{
					if (this.cfg.channelData[i].twoWay==(int)cti.TwoWay.OUT)
					{
                        if (this.cfg.channelData[i].lineType != (int)CtiLineTypes.MSI)
                        {
                            if (this.cfg.channelData[i].busy == false)
                                break;
                        }
					}
				}

				// INOUT lines are considered only when no OUT line is free.
				if (i < 0)
				{
					for (i = cfg.numPorts-1; i >= 0; i--)
					{
						if (this.cfg.channelData[i].twoWay==(int)cti.TwoWay.INOUT)
						{
                            if (this.cfg.channelData[i].lineType != (int)CtiLineTypes.MSI)
                            {
                                if (this.cfg.channelData[i].busy == false)
                                    break;
                            }
						}
					}
				}

				if (i < 0)
				{
					this.log.Write("All outbound lines are busy");
					return (-1);
				}
                
				// Reservation and call details are written under the lock, so no other caller can
				// claim the same line.
				cfg.channelData[i].busy = true;
				cfg.channelData[i].isOutbound = true;
				cfg.channelData[i].module = module;
				cfg.channelData[i].method = method;
				cfg.channelData[i].userData = userData;
				cfg.channelData[i].namespaceDotClass = namespaceDotClass;
			}

            // The thread is woken after the lock is released. The return value is 0, not the line
            // index.
            cfg.channelData[i].threadEvent.Set();

			return (0);
		}

		/// <summary>
		/// Reserves a free non-MSI line and returns its index, or -1 when none is found. Algorithm
		/// 0 picks the highest index, 1 the lowest (each preferring OUT over INOUT), and 2 the line
		/// idle longest; any other value finds nothing.
		/// </summary>
		public int GetOutboundHandle(int algorithm)
		{
			bool found = false;
			DateTime now;
			int i = 0;
			TimeSpan span;
            double idleLongest = -1;
            int arrLocation = -1;

            lock (cfg.syncVar)
			{
				//return highest port number free
				if (algorithm == 0)
				{
					// Highest index first; i ends at -1 when no OUT line is free.
					for (i = cfg.numPorts-1; i >= 0; i--)
					{
						if (this.cfg.channelData[i].twoWay==(int)cti.TwoWay.OUT)
						{
                            if (this.cfg.channelData[i].lineType != (int)CtiLineTypes.MSI)
                            {
                                if (this.cfg.channelData[i].busy == false)
                                {
                                    found = true;
                                    break;
                                }
                            }
						}
					}

					if (i < 0)
					{
						for (i = cfg.numPorts-1; i >= 0; i--)
						{
							if (this.cfg.channelData[i].twoWay==(int)cti.TwoWay.INOUT)
							{
                                if (this.cfg.channelData[i].lineType != (int)CtiLineTypes.MSI)
                                {
                                    if (this.cfg.channelData[i].busy == false)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
							}
						}
					}
				}
				
				//return lowest port number free
				if (algorithm == 1)
				{
					// Lowest index first; i equal to numPorts means no free OUT line was found.
					for (i = 0; i < cfg.numPorts; i++)
					{
						if (this.cfg.channelData[i].twoWay==(int)cti.TwoWay.OUT)
						{
                            if (this.cfg.channelData[i].lineType != (int)CtiLineTypes.MSI)
                            {
                                if (this.cfg.channelData[i].busy == false)
                                {
                                    found = true;
                                    break;
                                }
                            }
						}
					}

					if (i == cfg.numPorts)
					{
						for (i = 0; i < cfg.numPorts; i++)
						{
							if (this.cfg.channelData[i].twoWay==(int)cti.TwoWay.INOUT)
							{
                                if (this.cfg.channelData[i].lineType != (int)CtiLineTypes.MSI)
                                {
                                    if (this.cfg.channelData[i].busy == false)
                                    {
                                        found = true;
                                        break;
                                    }
                                }
							}
						}
					}
				}
			
				//return the port that has been not busy the longest, that is free
				if (algorithm == 2)
				{
					// For example, with one port idle for 1 second, one for 10 and one for 5, the
					// first is skipped as too recent and the 10-second port is chosen.
					now = DateTime.Now;

					for (i = 0; i < cfg.numPorts; i++)
					{
                        // Line direction is not checked in this branch, so IN lines are candidates
                        // as well.
                        if (this.cfg.channelData[i].lineType != (int)CtiLineTypes.MSI)
                        {
                            if (this.cfg.channelData[i].busy == false)
                            {
                                span = now - cfg.channelData[i].startWait;

                                // Lines freed less than two seconds ago are skipped. A tie keeps
                                // the earlier index, because only a strictly longer idle time
                                // replaces the choice.
                                if (span.TotalSeconds >= 2)
                                {
                                    if (idleLongest < 0)
                                    {
                                        idleLongest = span.TotalSeconds;
                                        arrLocation = i;
                                    }
                                    else if (span.TotalSeconds > idleLongest)
                                    {
                                        idleLongest = span.TotalSeconds;
                                        arrLocation = i;
                                    }
                                }
                            }
                        }
					}

                    if (arrLocation >= 0)
                    {
                        i = arrLocation;
                        found = true;
                    }
				}

				// Marked busy under the lock, so no other caller can be handed the same line.
				if (found)
					cfg.channelData[i].busy = true;
			}

			// An unknown algorithm value leaves found false, so the call logs and returns -1.
			if (!found)
			{
				this.log.Write("All outbound lines are busy");
				return (-1);
			}
            
			return (i);
		}

		/// <summary>
		/// Same search as algorithm 0 of the overload above: the highest free OUT line, then the
		/// highest free INOUT line, skipping MSI, reserved under the lock.
		/// </summary>
		public int GetOutboundHandle()
		{
			int i;

			lock (cfg.syncVar)
			{
				for (i = cfg.numPorts-1; i >= 0; i--)
				{
					if (this.cfg.channelData[i].twoWay==(int)cti.TwoWay.OUT)
					{
                        if (this.cfg.channelData[i].lineType != (int)CtiLineTypes.MSI)
                        {
                            if (this.cfg.channelData[i].busy == false)
                                break;
                        }
					}
				}

				if (i < 0)
				{
					for (i = cfg.numPorts-1; i >= 0; i--)
					{
						if (this.cfg.channelData[i].twoWay==(int)cti.TwoWay.INOUT)
						{
                            if (this.cfg.channelData[i].lineType != (int)CtiLineTypes.MSI)
                            {
                                if (this.cfg.channelData[i].busy == false)
                                    break;
                            }
						}
					}
				}

				if (i < 0)
				{
					this.log.Write("All outbound lines are busy");
					return (-1);
				}
				
				cfg.channelData[i].busy = true;
			}
			
			return (i);
		}
		/// <summary>
		/// Accepts only "SIP" or "DM3" and then reserves the highest free line whose
		/// globalCallProtocol equals the requested text exactly, case included, preferring OUT over
		/// INOUT.
		/// </summary>
		public int GetOutboundHandle(string requestedType)
		{   
            switch (requestedType)
            {
                case "SIP":
                case "DM3":
                    break;
                default:
                    log.Write("GetOutboundHandle() Unrecognized Type: " + requestedType);
                    return (-1);
            }
			
            int i;

            lock (cfg.syncVar)
            {
                for (i = cfg.numPorts - 1; i >= 0; i--)
                {
                    if (this.cfg.channelData[i].twoWay == (int)cti.TwoWay.OUT && this.cfg.channelData[i].lineType != (int)CtiLineTypes.MSI)
                    {
                        // The protocol comes from the board, or from the Default section when the
                        // board has none.
                        if (this.cfg.channelData[i].busy == false && this.cfg.channelData[i].globalCallProtocol == requestedType)
                            break; 
                        
                    }
                }

                if (i < 0)
                {
                    for (i = cfg.numPorts - 1; i >= 0; i--)
                    {
                        if (this.cfg.channelData[i].twoWay == (int)cti.TwoWay.INOUT)
                        {
                            if (this.cfg.channelData[i].lineType != (int)CtiLineTypes.MSI)
                            {
                                if (this.cfg.channelData[i].busy == false && this.cfg.channelData[i].globalCallProtocol == requestedType)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                if (i < 0)
                {
                    this.log.Write("All outbound lines are busy");
                    return (-1);
                }

                cfg.channelData[i].busy = true;
            }

            return (i);
		}

		/// <summary>
		/// port is the configured port ID, not the array index. The index is returned so it can be
		/// passed to StartOutboundCall.
		/// </summary>
		public int GetOutboundHandleForSpecificPort(int port)
		{
			int i;

			lock (cfg.syncVar)
			{
				for (i=0;i<cfg.numPorts;i++)
				{
					if (this.cfg.channelData[i].port==port)
					{
						if (this.cfg.channelData[i].busy ==true)
						{
							this.log.Write("Port {0} is already busy", port);
							return (-1);
						}
						else
						{
							cfg.channelData[i].busy = true;
							return (i);
						}
					}
				}

				this.log.Write("Could not find port {0}", port);
			}

			return (-1);
		}

		/// <summary>
		/// handle is an index returned by a GetOutboundHandle method. busy is not set here, so the
		/// line must already be reserved. The fields are written without cfg.syncVar, before the
		/// thread is woken.
		/// </summary>
		public void StartOutboundCall(int handle, string module, string method, string namespaceDotClass, object userData)
		{
			cfg.channelData[handle].isOutbound = true;
			cfg.channelData[handle].module = module;
			cfg.channelData[handle].method = method;
			cfg.channelData[handle].userData = userData;
			cfg.channelData[handle].namespaceDotClass = namespaceDotClass;
			cfg.channelData[handle].threadEvent.Set();
		}

		/// <summary>
		/// Releases a reservation that was never started. Taking the lock keeps it consistent with
		/// the reservation methods.
		/// </summary>
		public void CancelOutboundCall(int handle)
		{
			lock (cfg.syncVar)
			{
				cfg.channelData[handle].busy = false;
			}
		}

		/// <summary>
		/// Linear search by configured port ID without taking cfg.syncVar. Returns null, after
		/// logging, when no port has that ID.
		/// </summary>
		public ChannelData GetChannelDataForSpecificPort(int port)
		{
			int i;

			for (i=0;i<cfg.numPorts;i++)
			{
				if (this.cfg.channelData[i].port==port)
				{
					return this.cfg.channelData[i];
				}
			}

			this.log.Write("Could not find port {0}", port);
			return null;
		}

        /// <summary>
        /// Direct pass-through to the library. The overloads below fill any omitted argument with
        /// -1.
        /// </summary>
        public int GetFaxResource(int faxdev, int dev)
        {
            return cti.GetFaxResource(faxdev, dev);
        }

        public int GetFaxResource(int faxdev)
        {
            return cti.GetFaxResource(faxdev, -1);
        }

        /// <summary>
        /// Refused with -1 when the INI setting forced the overloads; otherwise both arguments are
        /// passed as -1.
        /// </summary>
        public int GetFaxResource()
        {
            if (ForceFaxResourceOverloads == true)
            {
                this.log.Write("Application must use the overloaded versions of GetFaxResource(int, int).  Returning -1.");
                return -1;
            }

            return cti.GetFaxResource(-1, -1);
        }

        /// <summary>
        /// Same refusal rule as GetFaxResource(); otherwise the device argument is passed as -1.
        /// </summary>
        public int FreeFaxResource(int faxdev)
        {
            if (this.ForceFaxResourceOverloads == true)
            {
                this.log.Write("Application must use the overloaded version of FreeFaxResource(int, int).  Returning -1.");
                return -1;
            }

            return cti.FreeFaxResource(faxdev, -1);
        }

        public int FreeFaxResource(int faxdev, int dev)
        {
            return cti.FreeFaxResource(faxdev, dev);
        }

        public void DisableFaxResource(int faxdev)
        {
            cti.DisableFaxResource(faxdev);
        }

        public void EnableFaxResource(int faxdev)
        {
            cti.EnableFaxResource(faxdev);
        }

		/// <summary>
		/// Builds a new ConfigData from the XML file and publishes it in gCfg before reading
		/// anything. Any failure is logged when the log exists and rethrown as "Error loading
		/// configuration file", so the original text appears only in the log.
		/// </summary>
		private void LoadConfiguration(string xmlFile)
		{
			try
			{
                this.cfg = new ConfigData();
                Engine.gCfg = this.cfg;

                XmlConfigFile xmlcf = new XmlConfigFile();

                // While throwException is true, a missing value throws and aborts loading; these
                // keys are required.
                xmlcf.throwException = true;
                xmlcf.Load(xmlFile);
                this.cfg.origConfig = xmlcf.xd;

                this.cfg.logFile = xmlcf.GetValue("Default", "LogFile");
                this.cfg.logLevel = xmlcf.GetValueInt("Default", "LogLevel");

                this.cfg.serverName = xmlcf.GetValue("Default", "ServerName");
                this.cfg.serverLogin = xmlcf.GetValue("Default", "ServerLogin");
                this.cfg.serverPassword = xmlcf.GetValue("Default", "ServerPassword"); 
                this.cfg.serverIpPort = xmlcf.GetValueInt("Default", "ServerIpPort");
                this.cfg.serverUserDefinedFields = xmlcf.GetValueInt("Default", "ServerUserDefinedFields");
                this.cfg.serverNumPorts = xmlcf.GetValueInt("Default", "ServerNumPorts");

				// The log is built from the server values read just above, so a failure before
				// this point cannot be logged.
				this.log = new Log(cfg.logFile, cfg.logLevel, cfg.serverName, cfg.serverLogin, cfg.serverPassword, cfg.serverIpPort, cfg.serverUserDefinedFields, cfg.serverNumPorts);
				xmlcf.log = this.log;

				this.cfg.logMaxSize = xmlcf.GetValueInt("Default", "LogMaxSize");
				this.log.maxSize = this.cfg.logMaxSize;

				this.cfg.logDisable = xmlcf.GetValueBool("Default", "LogDisable");
				if (this.cfg.logDisable)
					this.log.writeLog = false;

				this.cfg.databaseConnectString = xmlcf.GetValue("Default", "DatabaseConnectString");

                this.cfg.numBoards = xmlcf.GetValueInt("Default", "NumBoards");

                this.cfg.ctiLogName = xmlcf.GetValue("Default", "CTILogName");
                this.cfg.ctiLogOption = xmlcf.GetValueInt("Default", "CTILogOption");

				this.cfg.pauseBeforeExecution = xmlcf.GetValueInt("Default", "PauseBeforeExecution");

				this.cfg.lookForAnalogCallerID = xmlcf.GetValueBool("Default", "LookForAnalogCallerID");
				// AnalogRingCount falls back to 1 when reading it throws.
				try
				{
					this.cfg.analogRingCount = xmlcf.GetValueInt("Default", "AnalogRingCount");
				}
				catch
				{
					this.cfg.analogRingCount = 1;
				}

				string tmp = xmlcf.GetValue("Default", "VoiceFormat");
				// Defaults to Kbps32. Each comparison ignores case and an unrecognised name keeps
				// the default; Kbps32 is also compared again below, which gives the same result.
				this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.Kbps32;
				if (0 == string.Compare(tmp, "Wave11", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.Wave11;
				if (0 == string.Compare(tmp, "Wave6", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.Wave6;
				if (0 == string.Compare(tmp, "Wave8", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.Wave8;
				if (0 == string.Compare(tmp, "Kbps24", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.Kbps24;
				if (0 == string.Compare(tmp, "Kbps32", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.Kbps32;
				if (0 == string.Compare(tmp, "Kbps64", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.Kbps64;
				if (0 == string.Compare(tmp, "G726", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.G726;
				if (0 == string.Compare(tmp, "GSM610", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.GSM610;
				if (0 == string.Compare(tmp, "Wave8Mulaw", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.Wave8Mulaw;
				if (0 == string.Compare(tmp, "Wave11Mulaw", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.Wave11Mulaw;
				if (0 == string.Compare(tmp, "Wave8Alaw", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.Wave8Alaw;
				if (0 == string.Compare(tmp, "Wave11Alaw", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.Wave11Alaw; 
				if (0 == string.Compare(tmp, "Vox8Mulaw", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.Vox8Mulaw;
				if (0 == string.Compare(tmp, "TrueSpeech", true))
					this.cfg.vFormat = CTI32NetLib.cti.VoiceFormat.TrueSpeech;

                this.cfg.perfectCall = xmlcf.GetValueInt("Default", "PerfectCall");
                this.cfg.vapFileName = xmlcf.GetValue("Default", "VapFileName");
                this.cfg.defaultDLL = xmlcf.GetValue("Default", "DefaultDLL");
                this.cfg.defaultMethod = xmlcf.GetValue("Default", "DefaultMethod");
                this.cfg.defaultType = xmlcf.GetValue("Default", "DefaultType");
                this.cfg.dnisMethod = xmlcf.GetValue("Default", "DnisMethod");
                this.cfg.sendStatsReport = xmlcf.GetValueBool("Default", "SendStatsReport");
                this.cfg.dispatchDLL = xmlcf.GetValue("Default", "DispatchDLL");
                this.cfg.dispatchMethod = xmlcf.GetValue("Default", "DispatchMethod");
                this.cfg.dispatchStopMethod = xmlcf.GetValue("Default", "DispatchStopMethod");
                this.cfg.dispatchType = xmlcf.GetValue("Default", "DispatchType");
                this.cfg.delayAfterAnswer = xmlcf.GetValueInt("Default", "DelayAfterAnswer");

				this.cfg.emailServer = xmlcf.GetValue("Default", "EmailServer");
				this.cfg.emailTo = xmlcf.GetValue("Default", "EmailTo");
                this.cfg.emailFrom = xmlcf.GetValue("Default", "EmailFrom");

				this.cfg.pauseBetweenCallsMilliseconds = xmlcf.GetValueInt("Default", "PauseBetweenCallsMilliseconds");
				this.cfg.timeBetweenTouchTones = xmlcf.GetValueInt("Default", "TimeBetweenTouchTones");
				this.cfg.lengthOfTouchTone = xmlcf.GetValueInt("Default", "LengthOfTouchTone");

                // From here to the matching reset below, missing values do not throw; these keys
                // are optional.
                xmlcf.throwException = false;

				this.cfg.useQualificationTemplates = xmlcf.GetValueInt ("Default", "UseQualificationTemplates");
				// A value of -1 is mapped to 0, as with the MSI board, dial mask, fax port and
				// flash time counts below.
				if (this.cfg.useQualificationTemplates == -1)
				{
					this.cfg.useQualificationTemplates = 0;
                }

				this.cfg.useDllCache = xmlcf.GetValueBool("Default", "UseDllCache");
				this.cfg.useGlobalCall = xmlcf.GetValueBool("Default", "UseGlobalCall");
                this.cfg.globalCallProtocol = xmlcf.GetValue("Default", "GlobalCallProtocol");
                
				// Left null unless a value is read; boards without their own CasDialMask inherit
				// it.
				this.cfg.casDialMask = null;
                try
                {
                    this.cfg.casDialMask = xmlcf.GetValue("Default", "CasDialMask");
                }
                catch
                { }

                this.cfg.msiNumBoards = xmlcf.GetValueInt("Default", "MsiNumBoards");
                if (this.cfg.msiNumBoards == -1)
                    this.cfg.msiNumBoards = 0;   
				
                this.cfg.numDialMasks = xmlcf.GetValueInt("Default", "NumDialMasks");
				if (this.cfg.numDialMasks == -1)
					this.cfg.numDialMasks = 0;
                
                this.cfg.numFaxPorts = xmlcf.GetValueInt("Default", "NumFaxPorts");
				if (this.cfg.numFaxPorts == -1)
					this.cfg.numFaxPorts = 0;

                // Sized one larger than the fax count, with the port numbers packed from the
                // start. For example, with 4 fax ports and DisableFaxPort2 and DisableFaxPort4
                // true, it holds [2, 4, 0, 0, 0] and the count is 2.
                this.disableFaxPort = new int[this.cfg.numFaxPorts + 1];
                for (int ctr = 1; ctr <= this.cfg.numFaxPorts; ctr++)
                {
                    string DisablePort = "DisableFaxPort" + ctr.ToString();
                    bool TempBool = xmlcf.GetValueBool("Default", DisablePort);
                    if (TempBool == true)
                    {
                        this.disableFaxPort[this.disableFaxPortCount] = ctr;
                        this.log.Write("Disabled Fax Port {0} - {1}",this.disableFaxPortCount, this.disableFaxPort[this.disableFaxPortCount]);
                        this.disableFaxPortCount++;
                    }
                }

				// Defaults to answering incoming calls when the key is absent.
				this.cfg.autoAnswerIncomingCall = xmlcf.GetValueBool("Default", "AutoAnswerIncomingCall", true);
				
				this.cfg.dialMethod = xmlcf.GetValue("Default", "DialMethod");
				if (this.cfg.dialMethod == null)
					this.cfg.dialMethod = "";

				this.cfg.flashTime = xmlcf.GetValueInt("Default", "FlashTime");
				if (this.cfg.flashTime == -1)
					this.cfg.flashTime = 0;

                // These options default to false when absent.
                this.cfg.setChannelState = xmlcf.GetValueBool("Default", "SetChannelState", false);
                this.cfg.stopEngineOnCriticalFailure = xmlcf.GetValueBool("Default", "StopEngineOnCriticalFailure", false);
                this.cfg.useSqlServer = xmlcf.GetValueBool("Default", "UseSqlServer", false);

                this.cfg.useAutoConfiguration = xmlcf.GetValueBool("Default", "UseAutoConfiguration", false);
                this.cfg.useResourcePooling = xmlcf.GetValueBool("Default", "UseResourcePooling", false);
				try
				{
					this.cfg.ignoreResources = xmlcf.GetValue("Default","IgnoreResources");
				}
				catch
				{
					this.cfg.ignoreResources="";
				}
                try
                {
                    this.cfg.callDetailConnectionString = xmlcf.GetValue("Default", "CallDetailConnectionString");
                }
                catch
                {
                    this.cfg.callDetailConnectionString = "";
                }
                this.cfg.useHmpElements = xmlcf.GetValueBool("Default", "UseHmpElements", false);

                try
                {
                    this.cfg.dnisExtDLL = xmlcf.GetValue("Default", "DnisExtDLL");
                    this.cfg.dnisExtMethod = xmlcf.GetValue("Default", "DnisExtMethod");
                    this.cfg.dnisExtType = xmlcf.GetValue("Default", "DnisExtType");
                }
                catch
                {
                    this.cfg.dnisExtDLL = "";
                    this.cfg.dnisExtMethod = "";
                    this.cfg.dnisExtType = "";
                }

                // Empty strings replace nulls so later Length checks on these values cannot fail.
                if (this.cfg.dnisExtDLL == null)
                    this.cfg.dnisExtDLL = "";
                if (this.cfg.dnisExtMethod == null)
                    this.cfg.dnisExtMethod = "";
                if (this.cfg.dnisExtType == null)
                    this.cfg.dnisExtType = "";

                // Board, port, MSI and dial-mask entries are required again, apart from the
                // optional keys switched off around them.
                xmlcf.throwException = true;

				this.cfg.boardData = new BoardData[this.cfg.numBoards];
				int numPorts = 0;
				for (int i = 0; i < this.cfg.numBoards; i++)
				{
					this.log.Write("Loading config info for Board {0} . . .", (i+1));
					this.cfg.boardData[i] = new BoardData();

					this.cfg.boardData[i].id = xmlcf.GetValueInt("Boards", i, "ID");
					this.cfg.boardData[i].boardName = xmlcf.GetValue("Boards", i, "Name");

					// The LineType is compared ignoring case; any value other than the five known
					// types throws and aborts loading.
					string boardLineType = xmlcf.GetValue("Boards", i, "LineType"); 
                    this.cfg.boardData[i].boardLineType = -1;

					if (0 == string.Compare(boardLineType, "ANALOG", true))
                        this.cfg.boardData[i].boardLineType = (int)CtiLineTypes.Analog;

                    if (0 == string.Compare(boardLineType, "PBX", true))
                        this.cfg.boardData[i].boardLineType = (int)CtiLineTypes.PBX;

                    if (0 == string.Compare(boardLineType, "T1", true))
                        this.cfg.boardData[i].boardLineType = (int)CtiLineTypes.T1;

                    if (0 == string.Compare(boardLineType, "PRI", true))
                        this.cfg.boardData[i].boardLineType = (int)CtiLineTypes.PRI;

                    if (0 == string.Compare(boardLineType, "MSI", true))
                        this.cfg.boardData[i].boardLineType = (int)CtiLineTypes.MSI;

                    if (this.cfg.boardData[i].boardLineType == -1)
						throw new Exception("Invalid board LineType");
 
                    this.cfg.boardData[i].numPorts = xmlcf.GetValueInt("Boards", i, "NumPorts");

                    try
                    {
                        // "Default", an empty value or a missing key all fall back to the protocol
                        // from the Default section.
                        this.cfg.boardData[i].globalCallProtocol = xmlcf.GetValue("Boards", i, "GlobalCallProtocol");
                        if ((this.cfg.boardData[i].globalCallProtocol == "Default") || (this.cfg.boardData[i].globalCallProtocol == ""))
                        {
                            this.cfg.boardData[i].globalCallProtocol = this.cfg.globalCallProtocol;
                        }
                    }
                    catch
                    {
                        this.cfg.boardData[i].globalCallProtocol = this.cfg.globalCallProtocol;
                    }

                    try
                    {
                        // CasDialMask falls back the same way, to the Default section's value
                        // (possibly null).
                        this.cfg.boardData[i].casDialMask = xmlcf.GetValue("Boards", i, "CasDialMask");
                        if ((this.cfg.boardData[i].casDialMask == "Default") || (this.cfg.boardData[i].casDialMask == ""))
                        {
                            this.cfg.boardData[i].casDialMask = this.cfg.casDialMask;
                        }
                    }
                    catch
                    {
                        this.cfg.boardData[i].casDialMask = this.cfg.casDialMask;
                    }
					
					// Sum of the ports over all boards, used to size the channel array.
					numPorts += this.cfg.boardData[i].numPorts;
				}

				// Ten spare slots are allocated beyond the configured ports. They stay null, which
				// is why handlers that walk the whole array check for null.
				this.cfg.channelData = new ChannelData[numPorts + 10];
				this.cfg.numPorts = 0;
				for (int i = 0; i < this.cfg.numBoards; i++)
				{
					for (int j = 0; j < this.cfg.boardData[i].numPorts; j++)
					{
						this.log.Write("Loading config info for Port {0} . . .", (this.cfg.numPorts + 1));
						this.cfg.channelData[this.cfg.numPorts] = new ChannelData();

						// Selects the board by its configured ID; ID 3, for example, gives
						// descendant::Boards[ID='3']. Port j is then read from within that board.
						string fn = string.Format("descendant::Boards[ID='{0}']", this.cfg.boardData[i].id);

						// The configured port ID, used for thread names, statistics and port
						// lookups, is separate from the array index kept in index below.
						this.cfg.channelData[this.cfg.numPorts].port = xmlcf.SelectValueInt(fn, "Ports", j, "ID");
						
						string ts = xmlcf.SelectValue(fn, "Ports", j, "TwoWay");
					
						this.cfg.channelData[this.cfg.numPorts].twoWay = -1;

						// TwoWay is compared ignoring case. Anything but IN, OUT or INOUT throws
						// and aborts loading.
						if (0 == string.Compare(ts, "IN", true))
							this.cfg.channelData[this.cfg.numPorts].twoWay = (int)cti.TwoWay.IN;

						if (0 == string.Compare(ts, "OUT", true))
							this.cfg.channelData[this.cfg.numPorts].twoWay = (int)cti.TwoWay.OUT;

						if (0 == string.Compare(ts, "INOUT", true))
							this.cfg.channelData[this.cfg.numPorts].twoWay = (int)cti.TwoWay.INOUT;

						if (this.cfg.channelData[this.cfg.numPorts].twoWay == -1)
							throw new Exception("Invalid twoway parm");

						this.cfg.channelData[this.cfg.numPorts].defaultDID = xmlcf.SelectValue(fn, "Ports", j, "DefaultDID");
						this.cfg.channelData[this.cfg.numPorts].openName = xmlcf.SelectValue(fn, "Ports", j, "Name");

						this.cfg.channelData[this.cfg.numPorts].t1Name = xmlcf.SelectValue(fn, "Ports", j, "T1Name");
						this.cfg.channelData[this.cfg.numPorts].mask = xmlcf.SelectValue(fn, "Ports", j, "Mask");

                        xmlcf.throwException = false;

						// UseDialMask is optional; an absent value becomes an empty string, which
						// ApplyDialingMask treats as no mask.
						this.cfg.channelData[this.cfg.numPorts].dialMask = xmlcf.SelectValue(fn, "Ports", j, "UseDialMask"); 
						if (this.cfg.channelData[this.cfg.numPorts].dialMask == null)
							this.cfg.channelData[this.cfg.numPorts].dialMask = "";

                        xmlcf.throwException = true;

						// Line type, GlobalCall protocol and CAS dial mask are inherited from the
						// port's board.
						this.cfg.channelData[this.cfg.numPorts].lineType = this.cfg.boardData[i].boardLineType;
						this.cfg.channelData[this.cfg.numPorts].index = this.cfg.numPorts;
                        this.cfg.channelData[this.cfg.numPorts].globalCallProtocol = this.cfg.boardData[i].globalCallProtocol;
                        this.cfg.channelData[this.cfg.numPorts].casDialMask = this.cfg.boardData[i].casDialMask;

                        xmlcf.throwException = false;

                        // A blank IPMediaDevice becomes null, so StartSystem opens the port with
                        // the plain protocol instead of appending "~".
                        this.cfg.channelData[this.cfg.numPorts].ipMediaDevice = xmlcf.SelectValue(fn, "Ports", j, "IPMediaDevice");

                        if (this.cfg.channelData[this.cfg.numPorts].ipMediaDevice != null && this.cfg.channelData[this.cfg.numPorts].ipMediaDevice.Trim().Length == 0)
                        {
                            this.cfg.channelData[this.cfg.numPorts].ipMediaDevice = null;
                        }

                        xmlcf.throwException = true;
						
                        this.cfg.numPorts++;
					}
				}
				
                if (this.cfg.msiNumBoards > 0)
                {
                    this.cfg.msiBoardData = new MsiBoardData[this.cfg.msiNumBoards];

                    int msiTtlPorts = 0;

                    for (int i = 0; i < this.cfg.msiNumBoards; i++)
                    {
                        this.log.Write("Loading config info for MsiBoard {0} . . .", (i + 1));

                        this.cfg.msiBoardData[i] = new MsiBoardData();
                        this.cfg.msiBoardData[i].id = xmlcf.GetValueInt("MsiBoards", i, "ID");
                        this.cfg.msiBoardData[i].boardName = xmlcf.GetValue("MsiBoards", i, "Name");
                        this.cfg.msiBoardData[i].numPorts = xmlcf.GetValueInt("MsiBoards", i, "NumPorts");

                        msiTtlPorts += this.cfg.msiBoardData[i].numPorts;
                    }

                    // As with channelData, ten spare null slots are allocated beyond the
                    // configured MSI stations.
                    this.cfg.msiPortData = new MsiPortData[msiTtlPorts + 10];
                    this.cfg.msiNumPorts = 0;

                    for (int i = 0; i < this.cfg.msiNumBoards; i++)
                    {
                        for (int j = 0; j < this.cfg.msiBoardData[i].numPorts; j++)
                        {
                            this.log.Write("Loading config info for MSI Port {0} . . .", (this.cfg.msiNumPorts + 1));
                            this.cfg.msiPortData[this.cfg.msiNumPorts] = new MsiPortData();

                            string fn = string.Format("descendant::MsiBoards[ID='{0}']", this.cfg.msiBoardData[i].id);

                            this.cfg.msiPortData[this.cfg.msiNumPorts].port = xmlcf.SelectValueInt(fn, "Ports", j, "ID");
                            this.cfg.msiPortData[this.cfg.msiNumPorts].openName = xmlcf.SelectValue(fn, "Ports", j, "Name");

                            this.cfg.msiNumPorts++;
                        }
                    }
                }

				// Two passes: the first reads each mask's ID and rule count and sizes its rule
				// array, and the second reads Source and Destination for each rule, selecting the
				// mask by its ID.
				if (this.cfg.numDialMasks > 0)
				{
					this.cfg.dialMask = new DialMask[this.cfg.numDialMasks];

					//for each dial mask
					for (int i = 0; i < this.cfg.numDialMasks; i++)
					{
						this.log.Write("Loading config info for DialMask {0} . . .", (i + 1));
						this.cfg.dialMask[i] = new DialMask();
						this.cfg.dialMask[i].id = xmlcf.GetValue("DialMask", i, "ID");
						//get num rules
						this.cfg.dialMask[i].numRules = xmlcf.GetValueInt("DialMask", i, "NumRules");
						//add dial rules
						this.cfg.dialMask[i].dialRule = new DialRule[this.cfg.dialMask[i].numRules];
						this.log.Write("DialMask {0}-{1} has {2} rules", i, this.cfg.dialMask[i].id, this.cfg.dialMask[i].numRules);
					}

					for (int i = 0; i < this.cfg.numDialMasks; i++)
					{
						//add dial rules
						for (int j = 0; j < this.cfg.dialMask[i].numRules; j++)
						{
							this.cfg.dialMask[i].dialRule[j] = new DialRule();
							string fn = string.Format("descendant::DialMask[ID='{0}']", this.cfg.dialMask[i].id);
							this.cfg.dialMask[i].dialRule[j].source = xmlcf.SelectValue(fn, "Rule", j, "Source");
							this.cfg.dialMask[i].dialRule[j].destination = xmlcf.SelectValue(fn, "Rule", j, "Destination");
							this.log.Write("DialMask {0}-{1}-Rule {2} source {3} dest {4}", 
							i, this.cfg.dialMask[i].id, j, this.cfg.dialMask[i].dialRule[j].source,
							this.cfg.dialMask[i].dialRule[j].destination);
						}
					}
				}

				// The lock objects are created last and replaced on every load. Code must take
				// them from the current cfg, not keep old references.
				cfg.syncVar = new Object();
                cfg.statsSyncVar = new Object();
			}
			catch (Exception e)
			{
				if (this.log != null)
					this.log.Write("Exception: {0}", e.ToString());
				throw new Exception("Error loading configuration file");
			}
		}

		/// <summary>
		/// Reloads the file saved in cfg.xmlFile and tries every listed dx_cap parameter in turn.
		/// It runs after all devices and pooled channels are open, so the settings reach the final
		/// handles.
		/// </summary>
		private void LoadCap() 
		{
			XmlConfigFile xmlcf = new XmlConfigFile();

            xmlcf.throwException = true;
			xmlcf.Load(cfg.xmlFile);

			LoadCapParm(xmlcf, "ca_nbrdna");
            LoadCapParm(xmlcf, "ca_intflg");
            LoadCapParm(xmlcf, "ca_stdely");
            LoadCapParm(xmlcf, "ca_cnosig");
            LoadCapParm(xmlcf, "ca_lcdly");
            LoadCapParm(xmlcf, "ca_lcdly1");
            LoadCapParm(xmlcf, "ca_hedge");
            LoadCapParm(xmlcf, "ca_cnosil");
            LoadCapParm(xmlcf, "ca_lo1tola");
            LoadCapParm(xmlcf, "ca_lo1tolb");
            LoadCapParm(xmlcf, "ca_lo2tola");
            LoadCapParm(xmlcf, "ca_lo2tolb");
            LoadCapParm(xmlcf, "ca_hi1tola");
            LoadCapParm(xmlcf, "ca_hi1tolb");
            LoadCapParm(xmlcf, "ca_lo1bmax");
            LoadCapParm(xmlcf, "ca_lo2bmax");
            LoadCapParm(xmlcf, "ca_hi1bmax");
            LoadCapParm(xmlcf, "ca_nsbusy");
            LoadCapParm(xmlcf, "ca_logltch");
            LoadCapParm(xmlcf, "ca_higltch");
            LoadCapParm(xmlcf, "ca_lo1rmax");
            LoadCapParm(xmlcf, "ca_lo2rmin");
            LoadCapParm(xmlcf, "ca_intfltr");
            LoadCapParm(xmlcf, "rfu1");
            LoadCapParm(xmlcf, "rfu2");
            LoadCapParm(xmlcf, "rfu3");
            LoadCapParm(xmlcf, "rfu4");
            LoadCapParm(xmlcf, "ca_hisiz");
            LoadCapParm(xmlcf, "ca_alowmax");
            LoadCapParm(xmlcf, "ca_blowmax");
            LoadCapParm(xmlcf, "ca_nbrbeg");
            LoadCapParm(xmlcf, "ca_hi1ceil");
            LoadCapParm(xmlcf, "ca_lo1ceil");
            LoadCapParm(xmlcf, "ca_lowerfrq");
            LoadCapParm(xmlcf, "ca_upperfrq");
            LoadCapParm(xmlcf, "ca_timefrq");
            LoadCapParm(xmlcf, "ca_rejctfrq");
            LoadCapParm(xmlcf, "ca_maxansr");
            LoadCapParm(xmlcf, "ca_ansrdgl");
            LoadCapParm(xmlcf, "ca_mxtimefrq");
            LoadCapParm(xmlcf, "ca_lower2frq");
            LoadCapParm(xmlcf, "ca_upper2frq");
            LoadCapParm(xmlcf, "ca_time2frq");
            LoadCapParm(xmlcf, "ca_mxtime2frq");
            LoadCapParm(xmlcf, "ca_lower3frq");
            LoadCapParm(xmlcf, "ca_upper3frq");
            LoadCapParm(xmlcf, "ca_time3frq");
            LoadCapParm(xmlcf, "ca_mxtime3frq");
            LoadCapParm(xmlcf, "ca_dtn_pres");
            LoadCapParm(xmlcf, "ca_dtn_npres");
            LoadCapParm(xmlcf, "ca_dtn_deboff");
            LoadCapParm(xmlcf, "ca_pamd_failtime");
            LoadCapParm(xmlcf, "ca_pamd_minring");
            LoadCapParm(xmlcf, "ca_pamd_spdval");
            LoadCapParm(xmlcf, "ca_pamd_qtemp");
            LoadCapParm(xmlcf, "ca_noanswer");
            LoadCapParm(xmlcf, "ca_maxintering");
		}

		/// <summary>
		/// Reads one value from the dx_cap section. Zero means leave the setting alone; a nonzero
		/// value is applied to each pooled channel that opened, or else to each port's voice
		/// device. A missing value throws and is logged as not found.
		/// </summary>
		private void LoadCapParm(XmlConfigFile xml, string parm)
		{
			int retVal, i, successful=0;

			try
			{
				retVal = xml.GetValueInt("dx_cap", parm);

				if (retVal != 0)
				{
					this.log.Write("LoadCap: Loading all ports: {0} {1}", parm, retVal);

                    // Only channels in the queue, which are those that opened or were linked to a
                    // port, receive the setting under pooling.
                    if (cfg.useResourcePooling == true)
                    {
                        foreach(VoxChannel vch in SystemResources.VoxChannelQueue)
                        {
                            int rq = cti.SetCap(vch.chdev,parm, retVal);
                            if (rq != 0)
                                this.log.Write("Error Setting CAP block: {0} - {1} - {2} - {3}", rq, vch.chdev, parm, retVal);
                            else
                                successful++;
                        }
                    }
                    else
                    {
                        for (i = 0; i < this.cfg.numPorts; i++)
                        {
                            int rq = cti.SetCap(cfg.channelData[i].chdev, parm, retVal);
                            if (rq != 0)
                                this.log.Write("Error Setting CAP block: {0} - {1} - {2} - {3}", rq, this.cfg.channelData[i].chdev, parm, retVal);
                            else
                                successful++;
                        }
                    }

					// The count covers only calls that returned 0. For example, 8 ports with 2
					// failures log 6.
					this.log.Write("LoadCap: {0} successful calls", successful);
				}
			}
			catch
			{
				this.log.Write("LoadCap: Did not find value for {0}", parm);
			}
		}

		/// <summary>
		/// Called by DllManager to start a dispatch thread. It replaces userThread with a new
		/// LineThread running UserThread, named after the dispatch DLL.
		/// </summary>
		private void DllManager_StartDispatch()
		{
            log.Write("Starting User Dispatch Thread");

            userThread = new LineThread();
            userThread.lineData = null;
            userThread.cfg = this.cfg;
            userThread.log = this.log;

            Thread dispatchThread = new Thread(userThread.UserThread);
            dispatchThread.Name = this.cfg.dispatchDLL;
            dispatchThread.Start();
		}
			
		/// <summary>
		/// Called by DllManager to run the configured dispatch stop method through the cache,
		/// passing the configuration.
		/// </summary>
		private void DllManager_StopDispatch()
		{
			log.Write("Stopping User Dispatch Thread");

            object[] setupArgs=new object[1];
		    setupArgs[0]=cfg;

			DllManager.InvokeCTIDllMethod(this.cfg.dispatchDLL, 
					  this.cfg.dispatchType, 
					  this.cfg.dispatchStopMethod, 
					  setupArgs, 
					  DllManager.CallType.DispatchStop);
		}

        /// <summary>
        /// A file URI is first converted to a local path. With the DLL cache, the cached file name
        /// is mapped back to the original DLL, and on failure the directory of the given path is
        /// used instead.
        /// </summary>
        public static string GetMyDllWorkingDirectory(string codeBase)
        {
            if (codeBase.StartsWith("file:///") == true)
            {
                codeBase = new Uri(codeBase).LocalPath;
            }

            // Reads the static gCfg, so LoadConfiguration must have run before this is called.
            if (Engine.gCfg.useDllCache == true)
            {
                try
                {
                    return Path.GetDirectoryName(DllManager.GetDllNameFromCacheName(codeBase));
                }
                catch (Exception e)
                {
                    Engine.gCfg.log.Write("Error in GetMyDllWorkingDirectory: " + e.Message);
                }
            }

            return Path.GetDirectoryName(codeBase);
        }

        /// <summary>
        /// port is the configured port ID. The lookup goes through the engine stored in gCfg by
        /// Start; analog lines are put on hook through chdev, and all others through t1dev.
        /// </summary>
        public void IssueSetHook(int port)
        {
            ChannelData channel = Engine.gCfg.eng.GetChannelDataForSpecificPort(port);
            if (channel == null)
            {
                this.log.Write("Can't Locate ChannelData For Port " + port.ToString());
                return;
            }
            
            if (channel.lineType == (int)CtiLineTypes.Analog)
                cti.SetHook(channel.chdev, cti.HookState.ONHOOK);
            else
                cti.SetHook(channel.t1dev, cti.HookState.ONHOOK);
        }

        /// <summary>
        /// Stops activity on the port's voice device. A port that is not found is logged and
        /// ignored.
        /// </summary>
        public void IssueStopChannel(int port)
        {
            ChannelData channel = Engine.gCfg.eng.GetChannelDataForSpecificPort(port);
            if (channel == null)
            {
                this.log.Write("Can't Locate ChannelData For Port " + port.ToString());
                return;
            }
            cti.StopChannel(channel.chdev);
        }

        /// <summary>
        /// Asks the service manager to stop the service named Cti32Svc. Any exception is logged and
        /// not rethrown, so callers such as the controlled-stop worker continue.
        /// </summary>
        public void StopService()
        {
            try
            {
                if (this.IsRunningAsService == false)
                {
                    this.log.Write("Not Running As A Service.  Can't Issue StopService() call.");
                    return;
                }

                this.log.Write("Issuing Stop Request To Services Manager.");

                System.ServiceProcess.ServiceController sc = new System.ServiceProcess.ServiceController();
                sc.ServiceName = "Cti32Svc";
                sc.Stop();
                this.log.Write("Stop Request Issued.");
            }
            catch (Exception ex)
            {
                this.log.Write("Exception in StopService() Message: " + ex.Message);
            }
        }

		/// <summary>
		/// Board name and handle returned by OpenVoicePort. A negative Handle marks a failed open
		/// and is skipped when setting parameters and closing.
		/// </summary>
		private class VoiceResourceBoardEntry
		{
			public string BoardName;
			public int Handle;
		}
    }
}
