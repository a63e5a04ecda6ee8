using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using CTI32NetLib;

namespace CTI32Engine
{
	/// <summary>
	/// The engine's worker threads: CallLogic runs one line (port), StatsThread rolls the daily
	/// call counts, UserThread runs the dispatch library. Each leaves when its shutdown flag is 1
	/// and sets it to 2 on the way out.
	/// </summary>
	public class LineThread
	{
		public ChannelData lineData;
		public MsiPortData msiData;
		public ConfigData cfg;
		public Log log;
		public int shutdown;

		/// <summary>
		/// The line's connection for its call-detail rows, when CallDetailConnectionString is set.
		/// </summary>
		private DbConnection callDetailDb;

		/// <summary>
		/// The pooled voice channel of the call was routed to the trunk by this thread.
		/// </summary>
		private bool routedVoice;

		/// <summary>
		/// The day whose calls the stats thread is counting; a new day rolls the counts.
		/// </summary>
		internal DateTime statsDay = DateTime.Today;

		/// <summary>
		/// Runs one line: frees it, takes the calls offered to it (lines that take calls: TwoWay
		/// IN or INOUT) and the outbound calls the engine hands it, acts on busy-out requests,
		/// and leaves when its shutdown flag is 1.
		/// </summary>
		public void CallLogic()
		{
			ChannelData cd = lineData;
			log = cd.log;
			try
			{
				// The library drops an offer that finds no callback, so it is registered first.
				if (cd.twoWay != (int)cti.TwoWay.OUT)
				{
					cd.incomingCall = new CallBack(IncomingCall);
					cti.SetCallBack(cd.t1dev, cd.incomingCall);
				}

				if (cfg.vapFileName != null && cfg.vapFileName.Length > 0)
					cd.vapHandle = cti.FileOpen(cfg.vapFileName, cti.FileFlags.O_RDONLY | cti.FileFlags.O_BINARY);

				cd.onDial = new OnDial(OnDial);
				cd.onDialComplete = new OnDialComplete(OnDialComplete);
				cd.onSetHook = new OnSetHook(OnSetHook);
				cti.SetStatsCallBacks(cd.t1dev, cd.onDial, cd.onDialComplete, cd.onSetHook);

				if (cfg.callDetailConnectionString != null && cfg.callDetailConnectionString.Length > 0)
				{
					callDetailDb = new DbConnection(log);
					callDetailDb.connectionType = cfg.useSqlServer ? "SqlServer" : "ODBC";
					if (callDetailDb.Connect(cfg.callDetailConnectionString) != 0)
						callDetailDb = null;
				}

				FreeLine();

				while (cd.shutdown == 0)
				{
					cd.threadEvent.WaitOne(1000);

					if (cd.busyOutStatus != 0 && cd.busyOutStatus != 2)
						BusyOut();
					if (cd.shutdown != 0)
						break;

					if (cd.isOutbound)
					{
						cd.isOutbound = false;
						Outbound();
					}
					else if (Interlocked.Exchange(ref cd.inboundReady, 0) == 1)
					{
						Inbound();
					}
				}
			}
			catch (Exception e)
			{
				log.WritePort(cd.port, "Line thread exception: {0}", e.ToString());
			}
			if (callDetailDb != null)
				callDetailDb.Disconnect();
			log.WritePort(cd.port, "Line thread stopped");
			cd.shutdown = 2;
		}

		/// <summary>
		/// The offer callback: the line thread takes the call.
		/// </summary>
		private bool IncomingCall()
		{
			lineData.inboundReady = 1;
			lineData.threadEvent.Set();
			return true;
		}

		private void FreeLine()
		{
			lock (cfg.syncVar)
			{
				lineData.busy = false;
				lineData.startWait = DateTime.Now;
			}
			log.StatusSetValue(lineData.port, "PortStatus", "Idle", false);
		}

		/// <summary>
		/// Bit 1 of busyOutStatus takes the line out of service (status 2); bit 4 puts it back
		/// in service (status 0).
		/// </summary>
		private void BusyOut()
		{
			ChannelData cd = lineData;
			string status;
			lock (cd.syncVar)
			{
				if ((cd.busyOutStatus & 4) != 0)
				{
					cd.busyOutStatus = 0;
					status = "Normal Operation";
				}
				else
				{
					lock (cfg.syncVar)
					{
						cd.busy = true;
					}
					cd.busyOutStatus = 2;
					status = "Busied Out";
				}
			}
			log.StatusSetValue(cd.port, "BusyOutStatus", status, false);
			log.WritePort(cd.port, "BusyOutStatus: {0}", status);
			if (cd.busyOutStatus == 0)
				FreeLine();
			else
				log.StatusSetValue(cd.port, "PortStatus", "Busied Out", false);
		}

		/// <summary>
		/// Takes a call offered to the line: fills DNIS, ANI and caller name, answers, runs the
		/// default handler with the line's ChannelData, hangs up and frees the line. A line that
		/// is busy (busied out, or reserved for an outbound call) does not answer the offer.
		/// </summary>
		private void Inbound()
		{
			ChannelData cd = lineData;
			bool take;
			lock (cfg.syncVar)
			{
				take = !cd.busy && cd.busyOutStatus == 0;
				if (take)
					cd.busy = true;
			}
			if (!take)
			{
				log.WritePort(cd.port, "Line is busy: the offered call is not answered");
				cti.SetHook(cd.t1dev, cti.HookState.ONHOOK);
				return;
			}

			StartCall();
			if (!TakeVoice())
			{
				EndCall();
				return;
			}
			if (cd.lineType == (int)CtiLineTypes.Analog || cd.lineType == (int)CtiLineTypes.PBX)
			{
				if (cti.WaitForRing(cd.chdev, cfg.analogRingCount, cfg.analogRingCount * 6) != 0)
				{
					log.WritePort(cd.port, "Caller hung up before {0} rings", cfg.analogRingCount);
					EndCall();
					return;
				}
			}

			string dnis = "", ani = "", name = "";
			if (cd.lineType == (int)CtiLineTypes.PRI || cd.globalCallProtocol == "SIP")
			{
				cti.ISDN_DNIS_ANI_EX(cd.t1dev, ref dnis, ref ani, ref name);
				cd.did = dnis;
				cd.ani = ani;
				cd.callerIDName = name;
			}
			else
			{
				cd.did = cd.defaultDID;
				if (cfg.lookForAnalogCallerID && cti.GetAnalogCallerId(cd.chdev, ref ani) == 0)
					cd.ani = ani;
			}

			if (cfg.autoAnswerIncomingCall)
				cti.SetHook(cd.t1dev, cti.HookState.OFFHOOK);
			if (cfg.delayAfterAnswer > 0)
				Thread.Sleep(cfg.delayAfterAnswer);

			log.AddToCallCount(cd.port, true);
			log.StatusSetHook(cd.port, Log.HookState.OFFHOOK);
			log.StatusSetValue(cd.port, "PortStatus", "Inbound Call", false);
			log.StatusSetValue(cd.port, "DNIS", cd.did, true);
			log.StatusSetValue(cd.port, "ANI", cd.ani, true);
			log.WriteWithStatus(cd.port, "Inbound call {0} - DNIS: {1} ANI: {2} Name: {3}", cd.callNumber, cd.did, cd.ani, cd.callerIDName);

			RunHandler(cfg.defaultDLL, cfg.defaultType, cfg.defaultMethod);
			EndCall();
		}

		/// <summary>
		/// Runs the outbound call the engine handed to the line (module, namespaceDotClass,
		/// method), then hangs up and frees the line.
		/// </summary>
		private void Outbound()
		{
			ChannelData cd = lineData;
			StartCall();
			log.AddToCallCount(cd.port, false);
			log.StatusSetValue(cd.port, "PortStatus", "Outbound Call", false);
			log.WriteWithStatus(cd.port, "Outbound call {0} - {1} {2}.{3}", cd.callNumber, cd.module, cd.namespaceDotClass, cd.method);
			if (TakeVoice())
				RunHandler(cd.module, cd.namespaceDotClass, cd.method);
			EndCall();
		}

		private void StartCall()
		{
			ChannelData cd = lineData;
			cd.callNumber = cti.GetCallNumber();
			cd.callStart = DateTime.Now;
			cd.callEnd = DateTime.MinValue;
			cd.did = cd.ani = cd.callerIDName = "";
			cd.callDetailStart = cd.callStart;
			cd.callDetailEnd = cd.callDetailOffHook = cd.callDetailOnHook = DateTime.MinValue;
			cd.callDetailDialStart = cd.callDetailDialEnd = DateTime.MinValue;
			cd.callDetailDialedNumber = cd.callDetailOrigiantingPhoneNumber = null;
			cd.callDetailCallProgress = cd.callDetailMaxTime = 0;
			cd.callDetailDialResult = cti.DialResult.CR_SUCCESS;
			cd.callDetailUserData = null;
		}

		/// <summary>
		/// Hangs up if the call is still up, notes the end, pauses and frees the line.
		/// </summary>
		private void EndCall()
		{
			ChannelData cd = lineData;
			try
			{
				if (cti.IsHangUp(cd.t1dev) == 0)
					cti.SetHook(cd.t1dev, cti.HookState.ONHOOK);
			}
			catch (Exception e)
			{
				log.WritePort(cd.port, "Hang-up failed: {0}", e.Message);
			}
			GiveBackVoice();
			cd.callEnd = DateTime.Now;
			cd.callDetailEnd = cd.callEnd;
			// A line that the far end hung up is not set on hook.
			if (cd.callDetailOnHook == DateTime.MinValue)
				cd.callDetailOnHook = cd.callEnd;
			if (callDetailDb != null)
				WriteCallDetail();
			log.StatusSetHook(cd.port, Log.HookState.ONHOOK);
			log.WritePort(cd.port, "Call {0} ended after {1:0.0} s", cd.callNumber, (cd.callEnd - cd.callStart).TotalSeconds);
			if (cfg.pauseBetweenCallsMilliseconds > 0)
				Thread.Sleep(cfg.pauseBetweenCallsMilliseconds);
			FreeLine();
		}

		/// <summary>
		/// With resource pooling, a line without a voice device of its own (chdev -1) borrows one
		/// from the pool for the call and routes it to its trunk, unless the call was routed
		/// already. Returns false when the pool is empty.
		/// </summary>
		private bool TakeVoice()
		{
			ChannelData cd = lineData;
			if (!cfg.useResourcePooling || cd.chdev != -1)
				return true;
			lock (SystemResources.VoxChannelQueue.SyncRoot)
			{
				if (SystemResources.VoxChannelQueue.Count > 0)
					cd.voxChannel = (VoxChannel)SystemResources.VoxChannelQueue.Dequeue();
			}
			if (cd.voxChannel == null)
			{
				log.WritePort(cd.port, "No voice channel is free in the pool");
				cti.SetHook(cd.t1dev, cti.HookState.ONHOOK);
				return false;
			}
			cd.chdev = cd.voxChannel.chdev;
			routedVoice = !cd.preRouted;
			if (routedVoice)
				cti.Route(cti.RouteEnum.DOROUTE, cd.chdev, cti.DevType.SC_VOX, cd.t1dev, cti.DevType.SC_SIP_NATIVE);
			log.WritePort(cd.port, "Voice channel {0} taken from the pool", cd.voxChannel.DeviceInfo.szDevName);
			return true;
		}

		private void GiveBackVoice()
		{
			ChannelData cd = lineData;
			if (cd.voxChannel == null)
				return;
			if (routedVoice)
				cti.Route(cti.RouteEnum.UNROUTE, cd.chdev, cti.DevType.SC_VOX, cd.t1dev, cti.DevType.SC_SIP_NATIVE);
			string name = cd.voxChannel.DeviceInfo.szDevName;
			int free;
			lock (SystemResources.VoxChannelQueue.SyncRoot)
			{
				SystemResources.VoxChannelQueue.Enqueue(cd.voxChannel);
				free = SystemResources.VoxChannelQueue.Count;
			}
			cd.voxChannel = null;
			cd.chdev = -1;
			cd.preRouted = false;
			log.WritePort(cd.port, "Voice channel {0} given back to the pool ({1} free)", name, free);
		}

		/// <summary>
		/// Writes the call's row into the CallDetail table (CallDetail.sql).
		/// </summary>
		private void WriteCallDetail()
		{
			ChannelData cd = lineData;
			object[] values = new object[]
			{
				cd.port, cd.callNumber, cd.ani, cd.did, cd.callDetailStart, cd.callDetailEnd, cd.callDetailOffHook,
				cd.callDetailOnHook, cd.callDetailDialedNumber, cd.callDetailCallProgress, cd.callDetailMaxTime,
				cd.callDetailOrigiantingPhoneNumber, cd.callDetailDialStart, cd.callDetailDialEnd,
				cd.callDetailDialStart == DateTime.MinValue ? null : cd.callDetailDialResult.ToString(), cd.callDetailUserData,
			};
			string columns = "Port, CallNumber, Ani, Dnis, CallStart, CallEnd, OffHook, OnHook, DialedNumber, CallProgress, MaxTime, "
				+ "OriginatingPhoneNumber, DialStart, DialEnd, DialResult, UserData";
			try
			{
				System.Data.Common.DbCommand command;
				if (callDetailDb.connectionType == "ODBC")
					command = callDetailDb.dbOdbcConnection.CreateCommand();
				else
					command = callDetailDb.dbSqlConnection.CreateCommand();
				string[] names = new string[values.Length];
				for (int i = 0; i < values.Length; i++)
				{
					System.Data.Common.DbParameter parameter = command.CreateParameter();
					parameter.ParameterName = "@p" + i;
					parameter.Value = values[i] == null || values[i].Equals(DateTime.MinValue) ? DBNull.Value : values[i];
					command.Parameters.Add(parameter);
					names[i] = callDetailDb.connectionType == "ODBC" ? "?" : parameter.ParameterName;
				}
				command.CommandText = "INSERT INTO CallDetail (" + columns + ") VALUES (" + string.Join(", ", names) + ")";
				command.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				callDetailDb.errorCount++;
				log.WritePort(cd.port, "Call detail not written: {0}", e.Message);
			}
		}

		/// <summary>
		/// Runs method(ChannelData) of type in the handler library dll for the line's call,
		/// through the DLL cache when UseDllCache is set. A handler that throws is logged.
		/// </summary>
		private void RunHandler(string dll, string type, string method)
		{
			try
			{
				log.WritePort(lineData.port, "Calling Module: {0}:{1}.{2}", dll, type, method);
				Invoke(dll, type, method, lineData, DllManager.CallType.Normal);
			}
			catch (Exception e)
			{
				Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				log.WritePort(lineData.port, "Handler {0}.{1} ended with {2}: {3}", type, method, inner.GetType().Name, inner.Message);
			}
		}

		private object Invoke(string dll, string type, string method, object argument, DllManager.CallType callType)
		{
			object[] args = new object[] { argument };
			if (cfg.useDllCache)
				return DllManager.InvokeCTIDllMethod(dll, type, method, args, callType);
			Assembly assembly = Assembly.LoadFrom(dll);
			Type t = assembly.GetType(type, true);
			MethodInfo toExecute = t.GetMethod(method, new Type[] { argument.GetType() });
			if (toExecute == null)
				throw new MissingMethodException(type, method);
			return toExecute.Invoke(Activator.CreateInstance(t), args);
		}

		// The stats callbacks fill the line's call-detail fields for the call.
		private void OnDial(int chdev, string dialstr, int call_progress, int maxtime, string originating_phone_number)
		{
			lineData.callDetailDialedNumber = dialstr;
			lineData.callDetailCallProgress = call_progress;
			lineData.callDetailMaxTime = maxtime;
			lineData.callDetailOrigiantingPhoneNumber = originating_phone_number;
			lineData.callDetailDialStart = DateTime.Now;
		}

		private void OnDialComplete(int chdev, cti.DialResult result)
		{
			lineData.callDetailDialEnd = DateTime.Now;
			lineData.callDetailDialResult = result;
		}

		private void OnSetHook(int chdev, cti.HookState hook)
		{
			if (hook == cti.HookState.OFFHOOK)
				lineData.callDetailOffHook = DateTime.Now;
			else
				lineData.callDetailOnHook = DateTime.Now;
		}

		/// <summary>
		/// Rolls the call counts at each new day (and sends the day's stats report when
		/// SendStatsReport is set) until the engine pulses statsSyncVar with shutdown set.
		/// </summary>
		public void StatsThread()
		{
			log.Write("Stats thread started");
			while (shutdown == 0)
			{
				lock (cfg.statsSyncVar)
				{
					if (shutdown == 0)
						Monitor.Wait(cfg.statsSyncVar, 60000);
				}
				if (shutdown != 0)
					break;
				DateTime day = statsDay;
				if (DateTime.Today != day)
				{
					statsDay = DateTime.Today;
					log.Write("Rolling the call counts of {0:d}", day);
					log.RollCallCount();
					if (cfg.sendStatsReport)
					{
						int rc = cti.SendStatsReport(day.Year, day.Month, day.Day, cfg.emailTo, 1, cfg.emailServer, cfg.emailFrom);
						log.Write("Stats report for {0:d} sent - RC:{1}", day, rc);
					}
				}
			}
			log.Write("Stats thread stopped");
			shutdown = 2;
		}

		/// <summary>
		/// Creates the user queue that the monitor's U command feeds, and runs the dispatch
		/// library's DispatchType.DispatchMethod(ConfigData) until it returns.
		/// </summary>
		public void UserThread()
		{
			lock (cfg.syncVar)
			{
				if (cfg.dispatchUserQueue == null)
					cfg.dispatchUserQueue = Queue.Synchronized(new Queue());
			}
			try
			{
				log.Write("Calling Dispatch Module: {0}:{1}.{2}", cfg.dispatchDLL, cfg.dispatchType, cfg.dispatchMethod);
				Invoke(cfg.dispatchDLL, cfg.dispatchType, cfg.dispatchMethod, cfg, DllManager.CallType.DispatchStart);
				log.Write("Dispatch Module returned");
			}
			catch (Exception e)
			{
				Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				log.Write("UserThread: dispatch {0}.{1} ended with {2}: {3}", cfg.dispatchType, cfg.dispatchMethod, inner.GetType().Name, inner.Message);
			}
			shutdown = 2;
		}
	}
}
