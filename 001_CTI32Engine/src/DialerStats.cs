/*
 * Counts the outcomes of dialing for a campaign and posts each count, with its percentage, to the
 * log's global status. Each outcome method first sets the port's status text outside the lock,
 * then increments its counter under lock(this) and reposts only that statistic.
 * IncrementNumbersDialed and Reset repost every statistic, because all percentages share
 * NumbersDialed as their denominator. Custom keys are kept in a hashtable and reposted with the
 * rest. Per-port results are only recorded here.
 */
using System;
using System.Collections;
namespace CTI32Engine
{
	public class DialerStats
	{
		private int m_NumbersDialed = 0;
		private int m_NumbersToDial = 0;
		private int m_Connected = 0;
		private int m_Human = 0;
		private int m_Machine = 0;
		private int m_Fax = 0;
		private int m_Hangup = 0;
		private int m_Disconnect = 0;
		private int m_NoDialTone = 0;
		private int m_Busy = 0;
		private int m_NoAnswer = 0;
		private int m_NoRingback = 0;
		private int m_NetworkError = 0;
		private int m_TelecomError = 0;
		private int m_CallAverage = 0;
		/// <summary>
		/// Running total of call seconds that UpdateCallAverage divides by NumbersDialed.
		/// </summary>
		private double m_AveragingTotalSeconds = 0;
		/// <summary>
		/// Maps each port number to its own SortedList, which maps a result key to its count.
		/// </summary>
		private SortedList ISDNPortResults = new SortedList();
		/// <summary>
		/// Maps a custom key to its DSKeyValues. Reset does not clear this table, so custom counts
		/// carry over into the next run.
		/// </summary>
		private Hashtable htMiscStats = new Hashtable();
		/// <summary>
		/// Stores the key next to the count, so PostAllStats can repost a custom statistic from the
		/// table value alone.
		/// </summary>
		private class DSKeyValues
		{
			public string Key;
			public int Value;
		}

		private Log log;
		public int NumbersDialed {get {return(m_NumbersDialed);}}
		public int NumbersToDial {get   {return(m_NumbersToDial);} set {m_NumbersToDial=value;}}

		public DialerStats(Log l)
		{
			log = l;
		}

		/// <summary>
		/// Zeroes every built-in counter and the average, then reposts everything. htMiscStats and
		/// ISDNPortResults keep their contents. PostAllStats takes the same lock again, which is
		/// allowed because Monitor locks are reentrant on one thread.
		/// </summary>
		public void Reset(int numbersToDial)
		{
			lock(this)
			{
				m_NumbersToDial     = numbersToDial;
				m_NumbersDialed     = 0;
				m_Connected         = 0;
				m_Human             = 0;
				m_Machine           = 0;
				m_Fax               = 0;
				m_Hangup            = 0;
				m_Disconnect        = 0;
				m_NoDialTone        = 0;
				m_Busy              = 0;
				m_NoAnswer          = 0;
				m_NoRingback        = 0;
				m_NetworkError      = 0;
				m_TelecomError      = 0;
				m_CallAverage       = 0;
				m_AveragingTotalSeconds = 0;

				PostAllStats();
			}
		}

		private void PostAllStats()
		{
			lock(this)
			{
				// If they're trying to dial a fixed number of numbers, we need to update the global NumbersToDial
				// value always.
				if(m_NumbersToDial > 0)
				{
					SendStat("NumbersDialed",   m_NumbersDialed, m_NumbersToDial);
				}
				// Otherwise, we use the current numbers dialed as the value for NumbersToDial...
				else
				{
					SendStat("NumbersDialed",   m_NumbersDialed, m_NumbersDialed);
				}
				// Every other outcome is a share of the numbers dialed: 3 connected of 12 dialed
				// gives " 25.00%".
				SendStat("Connected",       m_Connected,     m_NumbersDialed);
				SendStat("Human",           m_Human,         m_NumbersDialed);
				SendStat("Machine",         m_Machine,       m_NumbersDialed);
				SendStat("Hangup",          m_Hangup,        m_NumbersDialed);
				SendStat("Fax",             m_Fax,           m_NumbersDialed);
				SendStat("Disconnect",      m_Disconnect,    m_NumbersDialed);
				SendStat("NoDialTone",      m_NoDialTone,    m_NumbersDialed);
				SendStat("Busy",            m_Busy,          m_NumbersDialed);
				SendStat("NoAnswer",        m_NoAnswer,      m_NumbersDialed);
				SendStat("NoRingback",      m_NoRingback,    m_NumbersDialed);
				SendStat("NetworkError",    m_NetworkError,  m_NumbersDialed);
				SendStat("TelecomError",    m_TelecomError,  m_NumbersDialed);
				// The average is posted as a raw value only, with no "Per" entry.
				log.GblStatusSetValue("CallAverage", m_CallAverage.ToString());

				// Now, send out any stats in the misc hashtable...
				IEnumerator myEnumerator = htMiscStats.GetEnumerator(); 
				DictionaryEntry de;
				DSKeyValues ksv;
				while(myEnumerator.MoveNext()) 
				{
					de  = (System.Collections.DictionaryEntry) myEnumerator.Current;
					ksv = (DSKeyValues) de.Value;
					SendStat(ksv.Key, ksv.Value, m_NumbersDialed);
				} 
			}
		}

		/// <summary>
		/// Adds the call's seconds to the total and divides by NumbersDialed, truncating toward
		/// zero. For example, 95.0 seconds over 4 dialed gives 23.75, posted as 23. When nothing
		/// has been dialed, the seconds still add to the total, but the previous average is posted
		/// and returned unchanged.
		/// </summary>
		public int UpdateCallAverage(double callseconds)
		{
				lock(this)
				{
					m_AveragingTotalSeconds += callseconds;
					if(m_NumbersDialed > 0)
					{
						m_CallAverage = (int) (m_AveragingTotalSeconds / m_NumbersDialed);
						log.GblStatusSetValue("CallAverage", m_CallAverage.ToString());
					}
					else
					{
						log.GblStatusSetValue("CallAverage", m_CallAverage.ToString());
					}
					return(m_CallAverage);
				}
		}

		/// <summary>
		/// Reposts everything, not just one value, because every percentage's denominator has just
		/// changed.
		/// </summary>
		public void IncrementNumbersDialed()
		{
			lock(this)
			{
				m_NumbersDialed++;
				PostAllStats();
			}
		}

		/// <summary>
		/// Each outcome method sets the port text outside the lock and reposts only its own pair of
		/// values. The other percentages refresh only on the next full post.
		/// </summary>
		public void Human(int port)
		{
			log.StatusSetValue(port, "PortStatus", "Human", false);
			lock(this)
			{
				m_Human++;
				SendStat("Human", m_Human, m_NumbersDialed);
			}
		}
		
		public void Connected(int port)
		{
			log.StatusSetValue(port, "PortStatus", "Connected", false);
			lock(this)
			{
				m_Connected++;
				SendStat("Connected", m_Connected, m_NumbersDialed);
			}
		}
		
		public void Machine(int port)
		{
			log.StatusSetValue(port, "PortStatus", "Machine", false);
			lock(this)
			{
				m_Machine++;
				SendStat("Machine", m_Machine, m_NumbersDialed);
			}
		}

		public void Fax(int port)
		{
			log.StatusSetValue(port, "PortStatus", "Fax", false);
			lock(this)
			{
				m_Fax++;
				SendStat("Fax", m_Fax, m_NumbersDialed);
			}
		}

		public void Hangup(int port)
		{
			log.StatusSetValue(port, "PortStatus", "Hangup", false);
			lock(this)
			{
				m_Hangup++;
				SendStat("Hangup", m_Hangup, m_NumbersDialed);
			}
		}

		public void Disconnect(int port)
		{
			log.StatusSetValue(port, "PortStatus", "Disconnect", false);
			lock(this)
			{
				m_Disconnect++;
				SendStat("Disconnect", m_Disconnect, m_NumbersDialed);
			}
		}

		public void NoDialTone(int port)
		{
			log.StatusSetValue(port, "PortStatus", "No DialTone", false);
			lock(this)
			{
				m_NoDialTone++;
				SendStat("NoDialTone", m_NoDialTone, m_NumbersDialed);
			}
		}

		public void Busy(int port)
		{
			log.StatusSetValue(port, "PortStatus", "Busy", false);
			lock(this)
			{
				m_Busy++;
				SendStat("Busy", m_Busy, m_NumbersDialed);
			}
		}

		public void NoAnswer(int port)
		{
			log.StatusSetValue(port, "PortStatus", "No Answer", false);
			lock(this)
			{
				m_NoAnswer++;
				SendStat("NoAnswer", m_NoAnswer, m_NumbersDialed);
			}
		}

		public void NoRingBack(int port)
		{
			log.StatusSetValue(port, "PortStatus", "No Ringback", false);
			lock(this)
			{
				m_NoRingback++;
				SendStat("NoRingback", m_NoRingback, m_NumbersDialed);
			}
		}

		public void NetworkError(int port)
		{
			log.StatusSetValue(port, "PortStatus", "Network Error", false);
			lock(this)
			{
				m_NetworkError++;
				SendStat("NetworkError", m_NetworkError, m_NumbersDialed);
			}
		}

		public void TelecomError(int port)
		{
			log.StatusSetValue(port, "PortStatus", "Telecom Error", false);
			lock(this)
			{
				m_TelecomError++;
				SendStat("TelecomError", m_TelecomError, m_NumbersDialed);
			}
		}

		/// <summary>
		/// Keys are rejected if they contain a space or match a built-in name. The match is
		/// case-sensitive, so "human" would be accepted. A null key throws NullReferenceException
		/// from IndexOf.
		/// </summary>
		public void CustomStat(int port, string key, string displaystring)
		{
			if(key.IndexOf(" ") >= 0)
			{
				throw(new Exception(string.Format("Error -- Custom Stat Key Cannot Have Spaces: {0}", key)));
			}
			switch (key)
			{
				// These aren't allowed...
				case "NumbersToDial":
				case "NumbersDialed":
				case "Connected":
				case "Human":
				case "Machine":
				case "Fax":
				case "Hangup":
				case "Disconnect":
				case "NoDialTone":
				case "Busy":
				case "NoAnswer":
				case "NoRingback":
				case "NetworkError":
				case "TelecomError":
				case "CallAverage":
				{
					throw(new Exception(string.Format("Error -- Custom Stat Key Cannot Be One Of The Pre-Defined Keys: {0}", key)));
				}
				default:
				{
					log.StatusSetValue(port, "PortStatus", displaystring, false);
					lock(this)
					{
						DSKeyValues ksv = null;
						// The first use of a key creates its entry with a count of 1; later uses
						// increment the same object inside the table.
						if(htMiscStats.ContainsKey(key))
						{
							ksv = (DSKeyValues) htMiscStats[key];
							ksv.Value++;
						}
						else
						{
							ksv       = new DSKeyValues();
							ksv.Key   = key;
							ksv.Value = 1;
							htMiscStats.Add(key, ksv);
						}
						SendStat(key, ksv.Value, m_NumbersDialed);
					}
					break;
				}
			}
		}

		private void SendStat(string varName, int var, int den)
		{
			SendStat(varName, var, den, false);
		}

		/// <summary>
		/// Posts the raw value unless perOnly is set, then the percentage under varName + "Per".
		/// With perOnly set, a zero value posts nothing at all. Every caller here passes false.
		/// </summary>
		private void SendStat(string varName, int var, int den, bool perOnly)
		{
			if(!perOnly)
			{
				log.GblStatusSetValue(varName, var.ToString());
			}
			if(perOnly && var == 0)
			{
				return;
			}
			float pert;

			// Float division by zero would not throw; it would give NaN or Infinity, so zero is
			// posted instead.
			if(den == 0)
			{
				pert = 0;
			}
			else
			{
				pert = ((float) var / den) * 100.0F;
			}
			// Right-aligned to width 6 with two decimals: 25 becomes " 25.00%" and 100 becomes
			// "100.00%".
			string percstring = String.Format("{0, 6:f2}%", pert);
			log.GblStatusSetValue(varName + "Per", percstring);
		}

		// Records a call result for a port
		public void IncrementISDNPortResults(int port, string key)
		{
			try
			{
				//create a SortedList if not exist for a port
				SortedList callResult = null;
				lock(ISDNPortResults.SyncRoot)
				{
					//try to find the indexer associated with the port
					int portIndex = ISDNPortResults.IndexOfKey(port);
				
					//the port has not been initialized yet
					if(portIndex == -1)
					{
						callResult = new SortedList();
						callResult.Add(key, 1);
						ISDNPortResults.Add(port, callResult);
					}
						//the port already has the results initialized but need to update the call result
					else
					{
						callResult = (SortedList)ISDNPortResults.GetByIndex(portIndex);
						//try to get the port call Result key index in the SortedList
						int keyIndex = callResult.IndexOfKey(key);
						//a new result key, set the value to 1
						if(keyIndex == -1)
							callResult.Add(key, 1);
							//not a new result on the port, increment the value
						else
						{
							// The count is stored boxed, so it is unboxed, incremented and written
							// back with SetByIndex.
							int temp = (int)callResult.GetByIndex(keyIndex);
							temp++;
							callResult.SetByIndex(keyIndex, temp);
						}
					}
				}
			}
			catch(Exception e)
			{
				log.WritePort(port, "Exception caught in IncrementISDNPortResults: " + e.Message + "\r\n" + e.StackTrace);
			}
		}
	}
}
