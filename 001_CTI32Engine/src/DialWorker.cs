/*
 * Runs one outbound call on a telephony channel and sorts its outcome. Go drives the whole call.
 * It builds the number from the engine's dialing mask and an optional prefix, takes analog and T1
 * lines off hook, and spaces dials across all workers through a shared lock and timestamp. It then
 * dials, and may replace the dial result with one judged from the measured answer length. The
 * final result picks which abstract hook a subclass handles, writes per-port status values to the
 * log and, when a DialerStats is set, picks the counter for the call. On PRI lines
 * AnalyzeISDNCodes turns the line's last cause code into an ISDNCategory, which both the status
 * text and the statistics read.
 */
using System;
using CTI32NetLib;

namespace CTI32Engine
{
	/// <summary>
	/// Subclasses supply the call handling through the protected hooks, and one instance holds the
	/// state of one call. The read-only timing, answer-length and Hungup values are written only by
	/// Go.
	/// </summary>
	public abstract class DialWorker
	{
		#region Dialer Statistics Support
		/// <summary>
		/// Optional statistics sink; every statistics call in Go is skipped while this is null.
		/// </summary>
		private DialerStats m_DialerStats;
		public DialerStats DialerStats
		{
			get
			{
				return m_DialerStats;
			}
			set
			{
				m_DialerStats = value;
			}
		}
		#endregion

		/// <summary>
		/// Set at the start of Go and again just before the number is built; CallEnd and Duration
		/// are measured from the later value.
		/// </summary>
		private DateTime m_CallStart = DateTime.MinValue;
        public DateTime CallStart {
          get 
          {
            return m_CallStart;
          }
        }

		/// <summary>
		/// Set either where the hangup exception is caught or in Go's finally block; the finally
		/// block leaves it alone once Hungup is true.
		/// </summary>
		private DateTime m_CallEnd = DateTime.MinValue;
        public DateTime CallEnd {
          get 
          {
            return m_CallEnd;
          }
        }

		/// <summary>
		/// Starts at TimeSpan.MinValue and holds CallEnd minus CallStart after Go; the finally
		/// block rounds its seconds for the Duration status value.
		/// </summary>
		private TimeSpan m_Duration = TimeSpan.MinValue;
        public TimeSpan Duration {
          get
          {
            return m_Duration;
          }
        } 

#region Private variables        
        /// <summary>
        /// Threshold for the answer-length override in Go; zero or less turns the override off.
        /// </summary>
        private int m_AnswerLengthLessThanIsHuman;
		private string m_PhoneNumber;
		/// <summary>
		/// Static, so one timestamp is shared by all workers in the process; it is only read and
		/// written under ConfigData.syncVar.
		/// </summary>
		private static long lastDialTick;
		CTI32NetLib.cti.DialResult m_DialResult;

		/// <summary>
		/// Compared with cti.CallProgressAnalysis.On; it enables the answer-length override and
		/// decides whether a human result goes to OnHuman or OnConnect.
		/// </summary>
		int m_CallProgress = 1;
		string m_PredialPrefix = "";
		/// <summary>
		/// Go multiplies this by 6 for the no-answer timeout passed to the dial, so the default of
		/// 6 gives 36.
		/// </summary>
		int m_NumRings = 6;
		string m_CallerIdNumber = "";
		/// <summary>
		/// The number actually dialed, built by Go from the dialing mask and the prefix.
		/// </summary>
		string m_RevisedPhoneNumber = "";

		Log log;
		ConfigData m_ConfigData;
		ChannelData m_ChannelData;
		/// <summary>
		/// Code and category are set only by AnalyzeISDNCodes, which Go calls on PRI lines; the
		/// status text and the statistics both branch on the category.
		/// </summary>
		CTI32NetLib.ISDNCodes	m_ISDNCode;
		ISDNCategory m_ISDNCategory;
		bool m_UseAnswerLength;	//Do we want to check the FCC answer length?
		int  m_AnswerLength;		//What is the returned answer length
		/// <summary>
		/// When true, the finally block counts the call as a hangup whatever the dial result.
		/// </summary>
		bool m_LogAsHangup;
		/// <summary>
		/// Set only when cti.HangupException is caught; it keeps the finally block from measuring
		/// CallEnd and Duration a second time.
		/// </summary>
		bool m_Hungup;
		#endregion
		/// <summary>
		/// Takes the logger from the config, so configdata must not be null.
		/// </summary>
		public DialWorker(ConfigData configdata, ChannelData channeldata)
		{
			m_ConfigData = configdata;
			m_ChannelData = channeldata;

			log = m_ConfigData.log;
		}

		#region Dialing Behavior Control
		public int AnswerLengthLessThanIsHuman
		{
			get
			{
				return m_AnswerLengthLessThanIsHuman;
			}
			set
			{
				m_AnswerLengthLessThanIsHuman = value;
			}
		}
		public string PhoneNumber
		{
			get
			{
				return m_PhoneNumber;
			}
			set
			{
				m_PhoneNumber = value;
			}
		}
		public string PredialPrefix
		{
			get
			{
				return m_PredialPrefix;
			}
			set
			{
				m_PredialPrefix = value;
			}
		}
		public int NumRings
		{
			get
			{
				return m_NumRings;
			}
			set
			{
				m_NumRings = value;
			}
		}
		public string CallerIdNumber
		{
			get
			{
				return m_CallerIdNumber;
			}
			set
			{
				m_CallerIdNumber = value;
			}
		}
		public int CallProgress
         {
             get
             {
                 return m_CallProgress;
             }
             set
             {
                 m_CallProgress = value;
             }
         }
         #endregion
        
        #region Dialing Results
		public CTI32NetLib.cti.DialResult DialResult
		{
			get
			{
				return m_DialResult;
			}
			set
			{
				m_DialResult = value;
			}
		}
		public string RevisedPhoneNumber
		{
			get
			{
				return m_RevisedPhoneNumber;
			}
		}
		#endregion

		#region Handy properties
		public ConfigData ConfigData
		{
			get
			{
				return m_ConfigData;
			}
		}
		public ChannelData ChannelData
		{
			get
			{
				return m_ChannelData;
			}
		}
		public CTI32NetLib.ISDNCodes ISDNCode
		{
			get
			{
				return m_ISDNCode;
			}
			set
			{
				m_ISDNCode = value;
			}
		}
		public ISDNCategory ISDNCategory
		{
			get
			{
				return m_ISDNCategory;
			}
			set
			{
				m_ISDNCategory = value;
			}
		}
		#endregion

		#region PerfectCall Support
		public bool UseAnswerLength
		{
			get
			{
				return m_UseAnswerLength;
			}
			set
			{
				m_UseAnswerLength = value;
			}
		}
		/// <summary>
		/// Written only in Go's answer-length block, from the ATDX_ANSRSIZ value; when that block
		/// does not run it keeps the value it already holds.
		/// </summary>
		public int AnswerLength
		{
			get
			{
				return m_AnswerLength;
			}
		}
		#endregion

		#region Hangup Support
		public bool LogAsHangup
		{
			get
			{
				return m_LogAsHangup;
			}
			set
			{
				m_LogAsHangup = value;
			}
		}
		public bool Hungup
		{
			get
			{
				return m_Hungup;
			}
		}
		#endregion

		protected abstract void OnPreDial(); // Prep on hook. Before Dial().
		protected abstract void OnPostDial(); // Pre post dial processing. Pre Connect, Human, Machine, NonConnect, ...
		protected abstract void OnConnect();
		protected abstract void OnHuman();
		protected abstract void OnFax();
		protected abstract void OnMachine();
		protected abstract void OnNonConnect();
		protected abstract void OnComplete(); // Call complete, before hangup.
		protected abstract void OnHangup(); // Call complete, after hangup.

		/// <summary>
		/// Returns 0 when it returns; exceptions from the dial and the hooks are caught and logged
		/// rather than rethrown.
		/// </summary>
		public int Go()
		{
            int retval, NoAnsTimeout;
			DateTime dt;
			int duration;

			// Set first, so the status and the duration never start from an earlier call or from
			// MinValue, even when OnPreDial throws.
			m_CallStart = DateTime.Now;
			try
			{
				OnPreDial();
				#region PreDial
				// Status values are keyed by port and reset here, so the display shows this call
				// from its start.
				log.StatusSetValue(m_ChannelData.port, "Phone", m_PhoneNumber, false);
				log.StatusSetValue(m_ChannelData.port, "CallTime", this.m_CallStart.ToShortTimeString(), false);
				log.StatusSetValue(m_ChannelData.port, "Duration", "0", false);
				log.StatusSetValue(m_ChannelData.port, "PortStatus", "Dialing...", false);
				
				log.WritePort(m_ChannelData.port, "Calling PhoneNumber: {0}", m_PhoneNumber);
				// Restarts the clock after the status writes; Duration is measured from this
				// point.
				m_CallStart = DateTime.Now;


				// The engine may rewrite the number for this line device; a null result falls back
				// to the number as given.
				m_RevisedPhoneNumber = m_ConfigData.eng.ApplyDialingMask(m_ChannelData.t1dev,m_PhoneNumber);
				if (m_RevisedPhoneNumber == null)
				{
					m_RevisedPhoneNumber = m_PhoneNumber;
				}

				if (m_PredialPrefix == null)
				{
					m_PredialPrefix = "";
				}
				// A nonempty prefix goes in front: prefix "9" and number "1234" give "91234".
				if (m_PredialPrefix.Length > 0)
				{
					m_RevisedPhoneNumber = m_PredialPrefix + m_RevisedPhoneNumber;
				}

				log.WritePort(m_ChannelData.port, "Using phone number: {0}", m_RevisedPhoneNumber);

				// Only analog and T1 lines are taken off hook here; other line types are not
				// touched before the dial.
				if (m_ChannelData.lineType == (int)cti.LineType.ANALOG || m_ChannelData.lineType == (int)cti.LineType.T1) // Analog or E1 R2
				{
					CTI32NetLib.cti.SetHook(m_ChannelData.t1dev, CTI32NetLib.cti.HookState.OFFHOOK);
				}

				// Wait for wink				
				if (m_ChannelData.lineType==(int)cti.LineType.T1)	// E1 R2
				{
					// Waits for the wink with a limit of 3; -1 means none came, and the dial goes
					// ahead anyway.
					retval = CTI32NetLib.cti.WaitForWink(m_ChannelData.t1dev, 3);
					if (retval == -1)
					{
						log.WritePort(m_ChannelData.port, "Timeout waiting for wink");
					}
					// Just incase we are going in too fast
					else
					{
						System.Threading.Thread.Sleep(200);
					}	
				}

				//Calculate timeout
				NoAnsTimeout = m_NumRings * 6;

				#endregion
				// Exclusive section
				lock (m_ConfigData.syncVar)
				{
					// Stop lines from dialing at the same time.  (Avoids collisions 
					//	on the busses; especially for those dialing same line numbers)
					dt = DateTime.Now;
					// lastDialTick is shared by every worker, so two dials within 50 ms are spaced out.
					if (dt.Ticks - lastDialTick < 50 * TimeSpan.TicksPerMillisecond)
					{
						// The sleep runs inside the lock, so other workers wait too. A dial 30 ms
						// after the last one sleeps 50 ms and then records its time, leaving a gap
						// of 80 ms.
						System.Threading.Thread.Sleep(50);
						dt = DateTime.Now;
					}
					// Recorded even when no wait was needed, so the next worker measures its gap
					// from this dial.
					lastDialTick = dt.Ticks;
				} // End exclusive section

				log.WritePort(m_ChannelData.port, "Dialing . . . {0}", m_RevisedPhoneNumber);

				// DIGITBUF: Clear unexpected digits that dropped in the buffer to prevent
				// an unexpected disconnect detection later.
				CTI32NetLib.cti.ClearDigitBuffer(m_ChannelData.chdev);  

				// ISDN dials on the line device; all other types dial on the voice channel device.
				if (m_ChannelData.lineType == (int)cti.LineType.PRI)	// ISDN
				{
					// The no-answer timeout and caller ID go with the number; the returned
					// DialResult drives the override, the hook choice and the statistics below.
					m_DialResult = cti.Dial(m_ChannelData.t1dev,m_RevisedPhoneNumber,(int)CTI32NetLib.cti.DialMode.SyncLineDev,NoAnsTimeout,m_CallerIdNumber);
				}
				else
				{
					// Perform the dial. Errors cause exceptions to be thrown
					m_DialResult = cti.Dial(m_ChannelData.chdev,m_RevisedPhoneNumber,(int)CTI32NetLib.cti.DialMode.SyncLineDev,NoAnsTimeout,m_CallerIdNumber);
				}

                // Counted only after Dial returns, so a dial that throws is not counted here.
                if (m_DialerStats != null)
                {
                    m_DialerStats.IncrementNumbersDialed();
                }
                #region PerfectCall
                // The answer-length override runs only with call progress on and UseAnswerLength
                // set.
                if (m_CallProgress == (int)CTI32NetLib.cti.CallProgressAnalysis.On && m_UseAnswerLength)
                    {
                        if ((m_DialResult == CTI32NetLib.cti.DialResult.CON_PVD) ||
                            (m_DialResult == CTI32NetLib.cti.DialResult.CON_PAMD) ||
                            (m_DialResult == CTI32NetLib.cti.DialResult.CON_CAD) ||
                            (m_DialResult == CTI32NetLib.cti.DialResult.NetworkError) ||
                            (m_DialResult == CTI32NetLib.cti.DialResult.Rings))
                        {

                            // The answer length is read from the voice channel device for every
                            // line type.
                            m_AnswerLength = cti.GetCapResult(m_ChannelData.chdev, "ATDX_ANSRSIZ");

                            log.WritePort(m_ChannelData.port, "PerfectCall result: {0} - AnswerLen: {1}", m_DialResult.ToString(), m_AnswerLength);


                            // Overrides only when both values are positive. With a threshold of
                            // 100, a length of 60 becomes CON_PVD (human), while 100 or 150
                            // becomes CON_PAMD (machine), even when the dial gave NetworkError or
                            // Rings.
                            if (m_AnswerLength > 0 && m_AnswerLengthLessThanIsHuman > 0)
                            {
                                if (m_AnswerLength < m_AnswerLengthLessThanIsHuman)
                                {
                                    if (m_DialResult != CTI32NetLib.cti.DialResult.CON_PVD)
                                    {
                                        log.WritePort(m_ChannelData.port, "**** HUMAN - Change from PerfectCall result. ****");
                                    }
                                    m_DialResult = CTI32NetLib.cti.DialResult.CON_PVD;
                                }
                                else
                                {
                                    if (m_DialResult != CTI32NetLib.cti.DialResult.CON_PAMD)
                                    {
                                        log.WritePort(m_ChannelData.port, "**** MACHINE - Change from PerfectCall result. ****");
                                    }
                                    m_DialResult = CTI32NetLib.cti.DialResult.CON_PAMD;
                                }
                            }
                        }
                        else
                        {
                            // Other results, such as busy or no answer, are logged and left
                            // unchanged.
                            log.WritePort(m_ChannelData.port, "Non-Completed Call - Result: {0}", m_DialResult.ToString());
                        }
                    }
                    #endregion

				// OnPostDial sees the final DialResult, after any override, and runs before the
				// result hook.
				OnPostDial();
				// Each branch writes the PortStatus text and calls at most one result hook;
				// CR_CNCT and CON_CAD share the connected path.
				switch (m_DialResult) 
				{
					case CTI32NetLib.cti.DialResult.CR_CNCT:
					case CTI32NetLib.cti.DialResult.CON_CAD:
						#region Connected
						
						log.StatusSetValue(m_ChannelData.port, "PortStatus", "Connected", false);
						
						OnConnect();
						break;
						#endregion

					case CTI32NetLib.cti.DialResult.CON_PVD:
						#region Human
						log.StatusSetValue(m_ChannelData.port, "PortStatus", "Human", false);
						// With call progress off, a human result is handled as a plain connect.
						if (m_CallProgress == (int)CTI32NetLib.cti.CallProgressAnalysis.On)
						{
							OnHuman();
						}
						else
						{
							OnConnect();
						}
						break;
						#endregion

					case CTI32NetLib.cti.DialResult.CON_PAMD:
						#region Machine
						log.StatusSetValue(m_ChannelData.port, "PortStatus", "Machine", false);
						
						OnMachine();
						break;
						#endregion

					case CTI32NetLib.cti.DialResult.CR_FAXTONE:
						#region Fax
						log.StatusSetValue(m_ChannelData.port, "PortStatus", "Fax", false);
						
						OnFax();
						break;
						#endregion

					case CTI32NetLib.cti.DialResult.CR_BUSY:
						#region Busy
						log.StatusSetValue(m_ChannelData.port, "PortStatus", "Busy", false);
						
						OnNonConnect();
						break;
						#endregion

					case CTI32NetLib.cti.DialResult.CR_NOANS:
						#region No Answer
						log.StatusSetValue(m_ChannelData.port, "PortStatus", "No Answer", false);
						
						OnNonConnect();
						break;
						#endregion

					// Rings, CR_NOANS and CR_NORB all show No Answer and go to OnNonConnect.
					case CTI32NetLib.cti.DialResult.Rings:
						#region No Answer
						log.StatusSetValue(m_ChannelData.port, "PortStatus", "No Answer", false);
						
						OnNonConnect();
						break;
						#endregion

					case CTI32NetLib.cti.DialResult.Disconnect:
						#region Disconnect
						log.StatusSetValue(m_ChannelData.port, "PortStatus", "Disconnected", false);
						
						OnNonConnect();
						break;
						#endregion


					case CTI32NetLib.cti.DialResult.CR_NORB:
						#region No Answer Back
						log.StatusSetValue(m_ChannelData.port, "PortStatus", "No Answer", false);
						
						OnNonConnect();
						break;
						#endregion

					case CTI32NetLib.cti.DialResult.CR_NODIALTONE:
						#region No Dial Tone
						log.StatusSetValue(m_ChannelData.port, "PortStatus", "No Dialtone", false);
						
						OnNonConnect();
						break;
						#endregion

					case CTI32NetLib.cti.DialResult.NetworkError:
						#region Hangup
                        // AnalyzeISDNCodes runs only on PRI lines; on other lines the switch below
                        // reads whatever category the worker already holds.
                        if (m_ChannelData.lineType == (int)cti.LineType.PRI)
                        {
                            AnalyzeISDNCodes();
                        }

                        // The category picks the status text; NonError, None and any other value
                        // show Hangup.
                        switch (m_ISDNCategory)
                        {
                            case ISDNCategory.Disconnect:
                                log.StatusSetValue(m_ChannelData.port, "PortStatus", "Disconnect", false);
                                break;
                            case ISDNCategory.NetworkError:
                                log.StatusSetValue(m_ChannelData.port, "PortStatus", "Network Error", false);
                                break;
                            case ISDNCategory.TelecomError:
                                log.StatusSetValue(m_ChannelData.port, "PortStatus", "Telecom Error", false);
                                break;
                            case ISDNCategory.NonError:
                            case ISDNCategory.None:
                            default:
                                log.StatusSetValue(m_ChannelData.port, "PortStatus", "Hangup", false);
                                break;
                        }
						
						OnNonConnect();
						break;
						#endregion

					// Sets status the same way as NetworkError but calls no result hook.
					case CTI32NetLib.cti.DialResult.Hangup:
						#region 
						if (m_ChannelData.lineType == (int)cti.LineType.PRI)
						{
							AnalyzeISDNCodes();
						}

                        switch (m_ISDNCategory)
                        {
                            case ISDNCategory.Disconnect:
                                log.StatusSetValue(m_ChannelData.port, "PortStatus", "Disconnect", false);
                                break;
                            case ISDNCategory.NetworkError:
                                log.StatusSetValue(m_ChannelData.port, "PortStatus", "Network Error", false);
                                break;
                            case ISDNCategory.TelecomError:
                                log.StatusSetValue(m_ChannelData.port, "PortStatus", "Telecom Error", false);
                                break;
                            case ISDNCategory.None:
                            case ISDNCategory.NonError:
                            default:
                                log.StatusSetValue(m_ChannelData.port, "PortStatus", "Hangup", false);
                                break;
                        }
						break;
						#endregion

					// Any other result is handled like NetworkError: PRI cause analysis, status
					// text from the category, then OnNonConnect.
					default:
						#region Unknown
                        if (m_ChannelData.lineType == (int)cti.LineType.PRI)
                        {
                            AnalyzeISDNCodes();
                        }

                        switch (m_ISDNCategory)
                        {
                            case ISDNCategory.Disconnect:
                                log.StatusSetValue(m_ChannelData.port, "PortStatus", "Disconnect", false);
                                break;
                            case ISDNCategory.NetworkError:
                                log.StatusSetValue(m_ChannelData.port, "PortStatus", "Network Error", false);
                                break;
                            case ISDNCategory.TelecomError:
                                log.StatusSetValue(m_ChannelData.port, "PortStatus", "Telecom Error", false);
                                break;
                            case ISDNCategory.None:
                            case ISDNCategory.NonError:
                            default:
                                log.StatusSetValue(m_ChannelData.port, "PortStatus", "Hangup", false);
                                break;
                        }						
						OnNonConnect();
						break;
						#endregion

				}
			}
			#region Catches
			catch (cti.HangupException)
			{
				// A hangup exception from the dial or a hook ends the call. The end time and
				// Duration are fixed here, and Hungup stops the finally block from measuring
				// again.
				log.WritePort(m_ChannelData.port,"Line was hung up.");

				m_CallEnd = DateTime.Now;
				m_Duration = (m_CallEnd - m_CallStart);
				m_Hungup = true;

				// OnHangup has its own try, so a failure there is logged rather than escaping Go.
				try
				{
					OnHangup();
				}
				catch(Exception e)
				{
					log.WritePort(m_ChannelData.port,"Unknown exception in OnHangup Handler: {0}", e.Message + "\r\n" + e.StackTrace);
				}

			}
			catch(Exception e)
			{
				// Any other exception is logged and not rethrown; the finally block still measures
				// the call and counts it by the last DialResult.
				log.WritePort(m_ChannelData.port,"Unknown exception: {0}", e.Message + "\r\n" + e.StackTrace);
			}
			#endregion
			finally
			{
				// After a normal finish or any exception other than a hangup, the call is measured
				// here.
				if (m_Hungup == false)
				{
					m_CallEnd = DateTime.Now;
					m_Duration = (m_CallEnd - m_CallStart);
				}

				if (m_DialerStats != null)
				{
					// The average takes this call's duration in seconds whatever the outcome.
					m_DialerStats.UpdateCallAverage(m_Duration.TotalSeconds);
				}

				// Convert.ToInt32 rounds to the nearest whole second, ties to even: 12.5 s shows
				// 12 and 13.5 s shows 14.
				duration = Convert.ToInt32(m_Duration.TotalSeconds);
				log.StatusSetValue(m_ChannelData.port, "Duration", duration.ToString(), false);

				if (m_DialerStats != null)
				{
					// LogAsHangup takes precedence over the per-result counters below.
					if (m_LogAsHangup)
					{
						m_DialerStats.Hangup(m_ChannelData.port);
					}
					else
					{
						// Counts by the same DialResult that chose the hook, so a result changed
						// by the answer-length block is counted as human or machine.
						switch (m_DialResult) 
						{
							case CTI32NetLib.cti.DialResult.CR_CNCT:
							case CTI32NetLib.cti.DialResult.CON_CAD:
								m_DialerStats.Connected(m_ChannelData.port);
								break;
							case CTI32NetLib.cti.DialResult.CON_PVD:
								m_DialerStats.Human(m_ChannelData.port);
								break;
							case CTI32NetLib.cti.DialResult.CON_PAMD:
								m_DialerStats.Machine(m_ChannelData.port);
								break;
							case CTI32NetLib.cti.DialResult.CR_FAXTONE:
								m_DialerStats.Fax(m_ChannelData.port);
								break;
							case CTI32NetLib.cti.DialResult.CR_BUSY:
								m_DialerStats.Busy(m_ChannelData.port);
								break;
							case CTI32NetLib.cti.DialResult.CR_NOANS:
								m_DialerStats.NoAnswer(m_ChannelData.port);
								break;
							case CTI32NetLib.cti.DialResult.Rings:
								m_DialerStats.NoAnswer(m_ChannelData.port);
								break;
							// On PRI lines the category picks the counter. Disconnect,
							// NetworkError and TelecomError also tally the cause code per port,
							// and other categories count as a plain hangup.
							case CTI32NetLib.cti.DialResult.NetworkError:
								if (m_ChannelData.lineType == (int)cti.LineType.PRI)
								{
									switch (m_ISDNCategory)
									{
										case ISDNCategory.Disconnect:
											m_DialerStats.Disconnect(m_ChannelData.port);
											m_DialerStats.IncrementISDNPortResults(m_ChannelData.port, m_ISDNCode.ToString());
											break;

										case ISDNCategory.NetworkError:
											m_DialerStats.NetworkError(m_ChannelData.port);
											m_DialerStats.IncrementISDNPortResults(m_ChannelData.port, m_ISDNCode.ToString());
											break;
										case ISDNCategory.TelecomError:
											m_DialerStats.TelecomError(m_ChannelData.port);
											m_DialerStats.IncrementISDNPortResults(m_ChannelData.port, m_ISDNCode.ToString());
											break;
										case ISDNCategory.None:
										case ISDNCategory.NonError:
										default:
											m_DialerStats.Hangup(m_ChannelData.port);
											break;

									}
								}
								else
								{
									m_DialerStats.Hangup(m_ChannelData.port);
								}
								break;
							case CTI32NetLib.cti.DialResult.Hangup:
								#region 
								if (m_ChannelData.lineType == (int)cti.LineType.PRI)
								{
									// An ISDN hangup is counted by its cause, as a network error is.
									AnalyzeISDNCodes();
									goto case CTI32NetLib.cti.DialResult.NetworkError;
								}
								else if (m_DialerStats != null)
								{
									// On non-PRI lines a Hangup result counts as no answer.
									m_DialerStats.NoAnswer(m_ChannelData.port);
								}
								break;
								#endregion
							case CTI32NetLib.cti.DialResult.Disconnect:
								m_DialerStats.Disconnect(m_ChannelData.port);
								break;
							case CTI32NetLib.cti.DialResult.CR_NORB:
								m_DialerStats.NoRingBack(m_ChannelData.port);
								break;
							case CTI32NetLib.cti.DialResult.CR_NODIALTONE:
								m_DialerStats.NoDialTone(m_ChannelData.port);
								break;
							default:
								if (m_ChannelData.lineType == (int)cti.LineType.PRI)
								{
									AnalyzeISDNCodes();
								}
								else if (m_DialerStats != null)
								{
									// On non-PRI lines an unlisted result counts as a network
									// error.
									m_DialerStats.NetworkError(m_ChannelData.port);
								}
								break;

						}
					}
				}
			
				// Notify the system that this channel is hungup and abandoned
				try
				{
					// OnComplete has its own try, so a failure there is only logged and Go still
					// reaches its return.
					OnComplete();
				}
				catch(Exception e)
				{
					log.WritePort(m_ChannelData.port,"Unknown exception in OnComplete Handler: {0}", e.Message + "\r\n" + e.StackTrace);
				}
			}

			log.WritePort(m_ChannelData.port, "Outbound returning to Engine");
			
			return 0;
		}
		
		/// <summary>
		/// Reads the line device's last cause codes and sets m_ISDNCode and m_ISDNCategory. Only
		/// the core cause is used; the diagnostic, proprietary and call-state values are read and
		/// dropped.
		/// </summary>
		private void AnalyzeISDNCodes()
		{
			int	core = 0;                     /* Q.931 - Recommendation */
			string coreDiag = "";             /* Q.931 - Recommendation */
			int	proprietary = 0;              /* Q.931 - Recommendation */
			string propDiag = "";             /* Proprietary codes      */
			int	callStateField = 0;           /* Call state codes       */

			// A return of 0 means the codes were read; any other value takes the else branch.
			if (CTI32NetLib.cti.GetLastCauseCodes(m_ChannelData.t1dev, ref core, ref coreDiag, ref proprietary,
                ref propDiag, ref callStateField) == 0)
			{
				// Only the low byte is kept: 0x1234 becomes 0x34.
				core &= 0xFF;
				// Codes the enum does not define are stored as -1. The switch below still uses the
				// masked value, so such codes reach its default branch.
				if (Enum.IsDefined(typeof(CTI32NetLib.ISDNCodes), core))
				{
					m_ISDNCode = (CTI32NetLib.ISDNCodes)core;
				}
				else
				{
					m_ISDNCode = unchecked((CTI32NetLib.ISDNCodes)(-1));
				}

				switch ((ISDNCodes)core)
				{
					case ISDNCodes.UNASSIGNED_NUMBER:
					case ISDNCodes.NUMBER_CHANGED:
					case ISDNCodes.INVALID_NUMBER_FORMAT:
					case ISDNCodes.FACILITY_NOT_SUBSCRIBED:
					case ISDNCodes.MANDATORY_IE_MISSING:
					case ISDNCodes.INVALID_ELEM_CONTENTS:
					case ISDNCodes.INTERWORKING_UNSPEC:
					{
						m_ISDNCategory = ISDNCategory.Disconnect;
						break;
					}
					case ISDNCodes.NO_ROUTE:
					case ISDNCodes.MISDIALED_TRUNK_PREFIX:
					case ISDNCodes.CHANNEL_UNACCEPTABLE:
					case ISDNCodes.NORMAL_CLEARING:
					case ISDNCodes.FACILITY_REJECTED:
					case ISDNCodes.RESP_TO_STAT_ENQ:
					case ISDNCodes.ACCESS_INFO_DISCARDED:
					{
						m_ISDNCategory = ISDNCategory.NetworkError;
						break;
					}
					case ISDNCodes.USER_BUSY:
					case ISDNCodes.NO_USER_RESPONDING:
					case ISDNCodes.NO_ANSWER_FROM_USER:
					{
						// NonError is shown as Hangup by Go and counted as a hangup in the
						// statistics.
						m_ISDNCategory = ISDNCategory.NonError;
						break;
					}
					case ISDNCodes.CALL_REJECTED:
					case ISDNCodes.DEST_OUT_OF_ORDER:
					case ISDNCodes.UNSPECIFIED_CAUSE:
					case ISDNCodes.NO_CIRCUIT_AVAILABLE:
					case ISDNCodes.NETWORK_OUT_OF_ORDER:
					case ISDNCodes.TEMPORARY_FAILURE:
					case ISDNCodes.NETWORK_CONGESTION:
					case ISDNCodes.REQ_CHANNEL_NOT_AVAIL:
					case ISDNCodes.PRE_EMPTED:
					case ISDNCodes.OUTGOING_CALL_BARRED:
					case ISDNCodes.INCOMING_CALL_BARRED:
					case ISDNCodes.BEAR_CAP_NOT_AVAIL:
					case ISDNCodes.SERVICE_NOT_AVAIL:
					case ISDNCodes.CAP_NOT_IMPLEMENTED:
					case ISDNCodes.CHAN_NOT_IMPLEMENTED:
					case ISDNCodes.FACILITY_NOT_IMPLEMENT:
					case ISDNCodes.INVALID_CALL_REF:
					case ISDNCodes.CHAN_DOES_NOT_EXIST:
					case ISDNCodes.INCOMPATIBLE_DEST:
					case ISDNCodes.INVALID_MSG_UNSPEC:
					case ISDNCodes.NONEXISTENT_MSG:
					case ISDNCodes.WRONG_MESSAGE:
					case ISDNCodes.BAD_INFO_ELEM:
					case ISDNCodes.WRONG_MSG_FOR_STATE:
					case ISDNCodes.TIMER_EXPIRY:
					case ISDNCodes.MANDATORY_IE_LEN_ERR:
					case ISDNCodes.PROTOCOL_ERROR:
					{
						m_ISDNCategory = ISDNCategory.TelecomError;
						break;
					}
					default:
					{
						// Causes not listed here fall back to NetworkError, with a warning that
						// shows the masked code.
						m_ISDNCategory = ISDNCategory.NetworkError;
						log.WritePort(m_ChannelData.port, "Warning.  Unknown ISDN Cause Code Returned: {0}  Defaulting to Network Error.", core);
						break;
					}
				}
			}
			else
			{
				log.WritePort(m_ChannelData.port, "Error Checking ISDN Cause Code!");

				// When the codes cannot be read, the category becomes NetworkError and m_ISDNCode
				// keeps the value it already held.
				m_ISDNCategory = ISDNCategory.NetworkError;
			}
		}
	}
}
