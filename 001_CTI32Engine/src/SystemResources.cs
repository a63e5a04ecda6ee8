/*
 * Discovers telephony hardware at startup and records it in shared static lists, then turns the IP
 * and digital-trunk parts into the engine's board and channel configuration tables. Load asks
 * SRLLib for physical boards. Each PhysicalBoard lists its virtual boards, and each VirtualBoard
 * constructor lists its sub-devices and hands each one to its subclass's SubDeviceDiscovery, which
 * adds typed channel objects both to the board and to SystemResources. IP boards and their
 * timeslots are not listed by SRLLib; they are probed by opening names through GCLib in order
 * until the first open fails. Every level filters names through IgnoreResource, whose list is read
 * from the configuration when SystemResources is first used, so Engine.gCfg must already be set by
 * then.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using static CTI32Engine.SRLLib;

namespace CTI32Engine
{
	/// <summary>
	/// Static registry of discovered devices, with one ArrayList per board or channel kind; Load
	/// and DiscoverOnly append to these lists without clearing them.
	/// </summary>
	public class SystemResources
	{
		/// <summary>
		/// Filled by Load and DiscoverOnly, with one entry per AUID returned by SRLLib; building
		/// each PhysicalBoard also fills the virtual-board lists below.
		/// </summary>
		public static ArrayList PhysicalBoards = new ArrayList();

		/// <summary>
		/// Board lists are filled by the PhysicalBoard constructor and channel lists by each
		/// board's SubDeviceDiscovery, so every channel appears both here and in its board's
		/// SubDevices.
		/// </summary>
		public static ArrayList VoxBoards = new ArrayList();
		public static ArrayList VoxChannels = new ArrayList();

		public static ArrayList DcbBoards = new ArrayList();
		public static ArrayList DcbDsps = new ArrayList();

		public static ArrayList CnfBoards = new ArrayList();
		public static ArrayList CnfSubDevices = new ArrayList();

		public static ArrayList FaxBoards = new ArrayList();
		public static ArrayList FaxChannels = new ArrayList();

		public static ArrayList IpmBoards = new ArrayList();
		public static ArrayList IpmChannels = new ArrayList();

		public static ArrayList MmBoards = new ArrayList();
		public static ArrayList MmChannels = new ArrayList();

		/// <summary>
		/// IptBoards is filled by the probe loop in Load or DiscoverOnly rather than by
		/// PhysicalBoard.
		/// </summary>
		public static ArrayList IptBoards = new ArrayList();
		public static ArrayList IptChannels = new ArrayList();

		public static ArrayList DtiBoards = new ArrayList();
		public static ArrayList DtiChannels = new ArrayList();

		/// <summary>
		/// Holds the voice channels that opened successfully, in list order; OpenAllVoxChannels
		/// locks on SyncRoot while adding to it.
		/// </summary>
		public static Queue VoxChannelQueue = new Queue();
		public static Queue FaxChannelQueue = new Queue();

		/// <summary>
		/// Lowercased, trimmed tokens from the ignoreResources setting; once the static constructor
		/// has run this is an empty array, never null.
		/// </summary>
		private static String[] IgnoreList;

		private static Log Log;
		
        /// <summary>
        /// Runs on first use of SystemResources, which includes the IgnoreResource calls made from
        /// PhysicalBoard and VirtualBoard, and reads Engine.gCfg, so the log and settings must
        /// exist before that point.
        /// </summary>
        static SystemResources()
        {
        	
			Log = Engine.gCfg.log;
			
			String ig = Engine.gCfg.ignoreResources;
			if(ig != null && ig.Length > 0)
			{
				Log.Write("Using IgnoreResources Value Of: {0}", ig);
				// Splitting on single spaces leaves empty tokens where spaces repeat, so "iptB1
				// iptB2" gives three entries; IgnoreResource skips the empty ones.
				IgnoreList = ig.Split(' ');
				for (int i = 0; i < IgnoreList.GetLength(0); i++)
				{
					IgnoreList[i] = IgnoreList[i].Trim().ToLower();
				}
			}
			else
			{
				IgnoreList = new String[0];
			}
        }
        
        /// <summary>
        /// Matches a device name against the ignore list without regard to case: either an exact
        /// match, or a listed prefix followed by a non-digit. With iptB1 listed, iptB1 is ignored,
        /// and so is iptB1T6 because its rest "T6" starts with T. iptB12 is kept because its rest
        /// "2" is a digit. A board prefix therefore covers that board's timeslots but not boards
        /// with longer numbers.
        /// </summary>
        public static bool IgnoreResource(String szName)
        {
        	foreach (String s in IgnoreList)
        	{
        		if (s.Length == 0) continue;
        		if (szName.Length >= s.Length)
        		{
		        	if (szName.ToLower() == s.ToLower()) return true;
		        	
		        	// Requiring different lengths guarantees that sRest has at least one
		        	// character, so reading sRest[0] cannot go out of range.
		        	if (szName.Length != s.Length && szName.ToLower().StartsWith(s.ToLower()))
		        	{
		        		// checking if this starts with a name on the list, but could be a card starting with the same name
		        		// ex. iptB1 == iptB1T6, but iptB1 != iptB12 or iptB13 (we want to ignore iptB1 in this case)
		        		String sRest = szName.Substring(s.Length);
		        		if (sRest[0] < '0' || sRest[0] > '9')
		        		{
		        			return true;
		        		}
		        	}
        		}
        	}
        	return false;
        }

        /// <summary>
        /// Opens each discovered voice channel with the given perfectCall value and queues every
        /// one that returns a non-negative handle. Returns true when at least one open failed, and
        /// false when all succeeded or the list is empty. Failed channels are logged by
        /// VoxChannel.Open and are not queued.
        /// </summary>
        public static bool OpenAllVoxChannels(int perfectCall)
        {
            bool anyNot=false;
            foreach(VoxChannel ck in VoxChannels)
            {
                if(ck.Open(perfectCall) < 0)
                {
                    anyNot=true;
                }
                else
                {
                    lock(VoxChannelQueue.SyncRoot){
                        VoxChannelQueue.Enqueue(ck);
                    }	
                }
            }
            return anyNot;
        }
        
        /// <summary>
        /// Returns true if any IPM board open gave a negative handle; boards are not queued.
        /// </summary>
        public static bool OpenAllIpmBoards()
        {
            bool anyNot=false;
            foreach(IpmBoard ck in IpmBoards)
            {
                if(ck.Open() < 0)
                {
                    anyNot=true;
                }
            }
            return anyNot;
        }
        /// <summary>
        /// Same contract for IPM channels: true means at least one channel returned a negative
        /// handle.
        /// </summary>
        public static bool OpenAllIpmChannels()
        {
            bool anyNot=false;
            foreach(IpmChannel ck in IpmChannels)
            {
                if(ck.Open() < 0)
                {
                    anyNot=true;
                }
            }
            return anyNot;
        }
       
        /// <summary>
        /// Close does nothing for a channel whose handle is still negative, so this can be called
        /// after only some channels opened.
        /// </summary>
        public static void CloseAllVoxChannels()
        {
            foreach(VoxChannel ck in VoxChannels){
                ck.Close();
            }
        }
        public static void CloseAllIpmBoards()
        {
            foreach(IpmBoard ck in IpmBoards){
                ck.Close();
            }
        }
        public static void CloseAllIpmChannels()
        {
            foreach(IpmChannel ck in IpmChannels){
                ck.Close();
            }
        }

		/// <summary>
		/// Runs full discovery, then builds Engine.gCfg.boardData and channelData from the IPT and
		/// DTI devices only; voice, fax, IPM and the other kinds are discovered but get no table
		/// entry.
		/// </summary>
		public static void Load()
		{
			Log Log = Engine.gCfg.log;
			Log.Write("Discovering Resources...");

			// Building each PhysicalBoard cascades into virtual-board and sub-device discovery,
			// and this is what fills the DtiBoards and DtiChannels lists used below.
			int[] boardIds = SRLLib.GetAllPhysicalBoards();

			if (boardIds != null && boardIds.Length > 0)
			{
				foreach (int i in boardIds)
				{
					PhysicalBoard pb = new PhysicalBoard(i);
					PhysicalBoards.Add(pb);
				}
			}

// For IP module discovery
                int iIptBoardId = 1;
                int iRetCode = 0, iLinedev = 0;
                String szIptBoardname;
                // IP boards are probed as iptB1, iptB2 and so on until the first open fails, so a
                // gap ends the search: if iptB2 cannot be opened, iptB3 is never tried.
                do
                {
                    szIptBoardname = String.Format("iptB{0}", iIptBoardId);

                    // Opening :N_<name>:P_IP only tests whether the board exists; the handle is
                    // closed right away.
                    iRetCode = GCLib.OpenEx(ref iLinedev,
                                            String.Format(":N_{0}:P_IP", szIptBoardname),
                                            GCLib.EV_SYNC,
                                            IntPtr.Zero);

                    if (iRetCode != 0)
                    {
                        break;
                    }
                    GCLib.Close(iLinedev);

                    // The IptBoard constructor probes this board's timeslots, so IptChannels is
                    // filled before the counts below are taken. An ignored board is not built.
                    if (!IgnoreResource(szIptBoardname))
                    {
                        IptBoard iptBoard = new IptBoard(new SRLDEVICEINFO() {szDevName = szIptBoardname, iDevType = VirtualDeviceType.TYPE_R4_IPT_BOARD });
                        IptBoards.Add(iptBoard);
                    }
                    // The counter also advances past ignored boards, so ignoring iptB1 still lets
                    // iptB2 be probed.
                    ++iIptBoardId;
                } while (true);


			// The sizes come from the global lists, and the loops below fill exactly that many
			// slots because each channel was added to its board's SubDevices and to the global
			// list together. For example, IPT boards with 3 and 2 timeslots plus one DTI board
			// with 23 channels give numBoards 3 and numPorts 28.
			Engine.gCfg.numBoards = IptBoards.Count + DtiBoards.Count;
			Engine.gCfg.boardData = new BoardData[Engine.gCfg.numBoards];

			Engine.gCfg.numPorts = IptChannels.Count + DtiChannels.Count;

            Engine.gCfg.channelData = new ChannelData[Engine.gCfg.numPorts];

            // boardCount and portCount carry on across both loops, so DTI entries follow the IPT
            // ones; id and port are 1-based while index is 0-based. In the example above, the DTI
            // board gets id 3, and its first channel gets port 6 and index 5.
            int boardCount = 0;
            int portCount = 0;

            foreach (IptBoard ib in IptBoards)
            {
                Engine.gCfg.boardData[boardCount] = new BoardData();
                Engine.gCfg.boardData[boardCount].boardLineType = (int)CtiLineTypes.PRI;
                Engine.gCfg.boardData[boardCount].boardName = ib.DeviceInfo.szDevName;
                // Every IPT board is tagged as SIP with the PRI line type, and each of its
                // channels copies both values from the board entry.
                Engine.gCfg.boardData[boardCount].globalCallProtocol = "SIP";
                Engine.gCfg.boardData[boardCount].id = boardCount + 1;
                Engine.gCfg.boardData[boardCount].numPorts = ib.SubDevices.Count;
                foreach (IptChannel ic in ib.SubDevices)
                {
                    Engine.gCfg.channelData[portCount] = new ChannelData();
                    Engine.gCfg.channelData[portCount].port = portCount + 1;
                    Engine.gCfg.channelData[portCount].twoWay = (int)CTI32NetLib.cti.TwoWay.INOUT;
                    // Every channel gets the same fixed defaults, and t1Name holds the device name
                    // of the timeslot.
                    Engine.gCfg.channelData[portCount].defaultDID = "1234";
                    Engine.gCfg.channelData[portCount].openName = "";
                    Engine.gCfg.channelData[portCount].t1Name = ic.DeviceInfo.szDevName;
                    Engine.gCfg.channelData[portCount].mask = "";
                    Engine.gCfg.channelData[portCount].dialMask = "";
                    Engine.gCfg.channelData[portCount].lineType = Engine.gCfg.boardData[boardCount].boardLineType;
                    Engine.gCfg.channelData[portCount].index = portCount;
                    Engine.gCfg.channelData[portCount].globalCallProtocol = Engine.gCfg.boardData[boardCount].globalCallProtocol;
                    ++portCount;
                }
                ++boardCount;
            }

            foreach (DtiBoard db in DtiBoards)
            {
                Engine.gCfg.boardData[boardCount] = new BoardData();
                Engine.gCfg.boardData[boardCount].boardLineType = (int)CtiLineTypes.PRI;
                Engine.gCfg.boardData[boardCount].boardName = db.DeviceInfo.szDevName;
                // DTI boards are tagged DM3 with the same PRI line type, and their channel fields
                // are filled the same way as for IPT.
                Engine.gCfg.boardData[boardCount].globalCallProtocol = "DM3";
                Engine.gCfg.boardData[boardCount].id = boardCount + 1;
                Engine.gCfg.boardData[boardCount].numPorts = db.SubDevices.Count;
                foreach (DtiChannel dc in db.SubDevices)
                {
                    Engine.gCfg.channelData[portCount] = new ChannelData();
                    Engine.gCfg.channelData[portCount].port = portCount + 1;
                    Engine.gCfg.channelData[portCount].twoWay = (int)CTI32NetLib.cti.TwoWay.INOUT;
                    Engine.gCfg.channelData[portCount].defaultDID = "1234";
                    Engine.gCfg.channelData[portCount].openName = "";
                    Engine.gCfg.channelData[portCount].t1Name = dc.DeviceInfo.szDevName;
                    Engine.gCfg.channelData[portCount].mask = "";
                    Engine.gCfg.channelData[portCount].dialMask = "";
                    Engine.gCfg.channelData[portCount].lineType = Engine.gCfg.boardData[boardCount].boardLineType;
                    Engine.gCfg.channelData[portCount].index = portCount;
                    Engine.gCfg.channelData[portCount].globalCallProtocol = Engine.gCfg.boardData[boardCount].globalCallProtocol;
                    ++portCount;
                }
                ++boardCount;
            }

		}
		
		
		// just discover the resources
		public static void DiscoverOnly()
		{
			Log Log = Engine.gCfg.log;
			Log.Write("Discovering Resources...");

			int[] boardIds = SRLLib.GetAllPhysicalBoards();

			if (boardIds != null && boardIds.Length > 0)
			{
				foreach (int i in boardIds)
				{
					PhysicalBoard pb = new PhysicalBoard(i);
					PhysicalBoards.Add(pb);
				}
			}

                int iIptBoardId = 1;
                int iRetCode = 0, iLinedev = 0;
                String szIptBoardname;
                do
                {
                    szIptBoardname = String.Format("iptB{0}", iIptBoardId);

                    iRetCode = GCLib.OpenEx(ref iLinedev,
                                            String.Format(":N_{0}:P_IP", szIptBoardname),
                                            GCLib.EV_SYNC,
                                            IntPtr.Zero);

                    if (iRetCode != 0)
                    {
                        break;
                    }
                    GCLib.Close(iLinedev);

                    IptBoard iptBoard = new IptBoard(new SRLDEVICEINFO() {szDevName = szIptBoardname, iDevType = VirtualDeviceType.TYPE_R4_IPT_BOARD });
                    IptBoards.Add(iptBoard);
                    ++iIptBoardId;
                } while (true);	
		}
	}
	
	
	/// <summary>
	/// Wraps one physical board AUID; its constructor builds a typed VirtualBoard for each
	/// non-ignored virtual board that SRLLib reports and registers it both in VirtualBoards and in
	/// the matching SystemResources list.
	/// </summary>
	public class PhysicalBoard
	{
		private int m_AUID;

		public ArrayList VirtualBoards = new ArrayList();

		public PhysicalBoard(int auid)
		{
			Log Log = Engine.gCfg.log;
			Log.Write("Initializing PhysicalBoard. AUID: {0}", auid);

			m_AUID = auid;

			// Each VirtualBoard constructor runs its own sub-device discovery, so constructing one
			// PhysicalBoard registers its whole device tree.
			SRLDEVICEINFO[] infos = SRLLib.GetVirtualBoardsOnPhysicalBoard(m_AUID);

			if (infos != null && infos.Length > 0)
			{
				foreach (SRLDEVICEINFO info in infos)
				{
					if (!SystemResources.IgnoreResource(info.szDevName))
					{
						switch (info.iDevType)
						{
							case VirtualDeviceType.TYPE_R4_VOX_BOARD:
								VoxBoard vb = new VoxBoard(info);
								VirtualBoards.Add(vb);
								SystemResources.VoxBoards.Add(vb);
								break;

							case VirtualDeviceType.TYPE_R4_FAX_BOARD:
								FaxBoard fb = new FaxBoard(info);
								VirtualBoards.Add(fb);
								SystemResources.FaxBoards.Add(fb);
								break;

							case VirtualDeviceType.TYPE_R4_DCB_BOARD:
								DcbBoard db = new DcbBoard(info);
								VirtualBoards.Add(db);
								SystemResources.DcbBoards.Add(db);
								break;

							case VirtualDeviceType.TYPE_R4_CNF_BOARD:
								CnfBoard cb = new CnfBoard(info);
								VirtualBoards.Add(cb);
								SystemResources.CnfBoards.Add(cb);
								break;

							case VirtualDeviceType.TYPE_R4_IPM_BOARD:
								IpmBoard ib = new IpmBoard(info);
								VirtualBoards.Add(ib);
								SystemResources.IpmBoards.Add(ib);
								break;

							case VirtualDeviceType.TYPE_R4_MM_BOARD:
								MmBoard mmb = new MmBoard(info);
								VirtualBoards.Add(mmb);
								SystemResources.MmBoards.Add(mmb);
								break;

							case VirtualDeviceType.TYPE_R4_DTI_BOARD:
								DtiBoard dtib = new DtiBoard(info);
								VirtualBoards.Add(dtib);
								SystemResources.DtiBoards.Add(dtib);
								break;

							// Unknown types are logged and skipped, so such a board appears in no
							// list.
							default:
								Log.Write("Did not create a VirtualBoard for {0}", info.szDevName);
								break;
						}
					}
				}
			}
		}

		public int AUID
		{
			get
			{
				return m_AUID;
			}
		}
	}






	/// <summary>
	/// Base for all board kinds; holds the device info and the sub-devices its subclass creates.
	/// </summary>
	public abstract class VirtualBoard
	{
		public SRLDEVICEINFO DeviceInfo;

		protected Log log;

		public ArrayList SubDevices = new ArrayList();

		/// <summary>
		/// Gathers sub-device descriptions and passes each non-ignored one to SubDeviceDiscovery.
		/// That abstract call happens inside the base constructor, before any derived constructor
		/// body runs. An override can rely on the fields set here and on derived field
		/// initializers, but not on anything a derived constructor body would set.
		/// </summary>
		public VirtualBoard(SRLDEVICEINFO di)
		{

			DeviceInfo = di;
			log = Engine.gCfg.log;
			log.Write("Initializing VirtualBoard ({0}): {1}", this.GetType(), DeviceInfo.szDevName);

			SRLDEVICEINFO[] infos = null;
			// IPT boards get their timeslots by probing the names <board>T1, T2 and so on with
			// :P_SIP until the first open fails, because these timeslots are not read from SRLLib.
			if (DeviceInfo.iDevType == VirtualDeviceType.TYPE_R4_IPT_BOARD)
			{
                int iChannelId = 1;
                int iRetCode = 0, iLinedev = 0;
				ArrayList arrSubDevices = new ArrayList();

                do
                {
                    String szIptTimeslotName = di.szDevName + "T" + iChannelId.ToString();
                    iRetCode = GCLib.OpenEx(ref iLinedev,
                                            String.Format(":N_{0}:P_SIP", szIptTimeslotName),
                                            GCLib.EV_SYNC,
                                            IntPtr.Zero);

                    if (iRetCode != 0)
                    {
                        break;
                    }
                    GCLib.Close(iLinedev);

					// skip IgnoreResources
					if (SystemResources.IgnoreResource(szIptTimeslotName))
					{
						// The counter still advances for a skipped timeslot, so later timeslots
						// are still probed.
						++iChannelId;
						continue;
					}

					SRLDEVICEINFO iptTimeslotInfo = new SRLDEVICEINFO();
					iptTimeslotInfo.szDevName = szIptTimeslotName;
					iptTimeslotInfo.iDevType = VirtualDeviceType.TYPE_R4_IPT_TIMESLOT;
					arrSubDevices.Add(iptTimeslotInfo);
                    ++iChannelId;
                } while (true);
				// If no timeslot is found, infos stays null and the board ends up with no
				// sub-devices.
				if (arrSubDevices.Count > 0)
				{
					infos = (SRLDEVICEINFO[]) arrSubDevices.ToArray(typeof(SRLDEVICEINFO));
				}
			}
			else
			{
				infos = SRLLib.GetSubDevicesOnVirtualBoard(DeviceInfo.szDevName);
			}

			if (infos != null && infos.Length > 0)
			{
				foreach (SRLDEVICEINFO info in infos)
				{
					if (!SystemResources.IgnoreResource(info.szDevName))
					{
						SubDeviceDiscovery(info);
					}
				}
			}
		}

		protected abstract void SubDeviceDiscovery(SRLDEVICEINFO devInfo);




	}


	/// <summary>
	/// Common base for channels; keeps the owning board and the device info, and logs its creation.
	/// </summary>
	public class SubDevice
	{
		public VirtualBoard VirtualBoard;
		public SRLDEVICEINFO DeviceInfo;

		protected Log log;

		public SubDevice(SRLDEVICEINFO di, VirtualBoard vb)
		{
			this.VirtualBoard = vb;
			DeviceInfo = di;
			log = Engine.gCfg.log;
			log.Write("Initializing SubDevice ({0}): {1}", this.GetType(), DeviceInfo.szDevName);
		}
	}










	// Derived VirtualBoards

	public class VoxBoard : VirtualBoard
	{
		public VoxBoard(SRLDEVICEINFO di)
			: base(di)
		{
		}


		/// <summary>
		/// Only vox channel entries become VoxChannel objects; any other type is logged and
		/// dropped.
		/// </summary>
		protected override void SubDeviceDiscovery(SRLDEVICEINFO devInfo)
		{
			switch (devInfo.iDevType)
			{
				case VirtualDeviceType.TYPE_R4_VOX_CHANNEL:
					VoxChannel ch = new VoxChannel(devInfo, this);
					SubDevices.Add(ch);
					SystemResources.VoxChannels.Add(ch);
					break;

				default:
					log.Write("Did not create a VoxChannel for {0}", devInfo.szDevName);
					break;
			}
		}
	}
	
	public class VoxChannel : SubDevice
	{
		/// <summary>
		/// Stays -1 until Open runs; Open stores whatever OpenVoicePort returns, so a failed open
		/// leaves a negative value and Close then skips the library call.
		/// </summary>
		public int chdev = -1;

		public VoxChannel(SRLDEVICEINFO di, VirtualBoard vb)
			: base(di, vb)
		{
		}

		/// <summary>
		/// Returns the handle, which is negative on failure; OpenAllVoxChannels uses it to decide
		/// whether to queue the channel.
		/// </summary>
		public int Open(int perfectCall)
		{
			log.Write("Opening Port {0} . . .", DeviceInfo.szDevName);
			chdev = CTI32NetLib.cti.OpenVoicePort(DeviceInfo.szDevName, 0, perfectCall);
			if (chdev < 0)
			{
				log.Write("Error Opening Port {0}.", DeviceInfo.szDevName);
			}
			return chdev;
		}

		public void Close()
		{
			if (chdev >= 0)
			{
				log.Write("Closing Port {0} . . .", DeviceInfo.szDevName);
				int rc = CTI32NetLib.cti.CloseVoicePort(chdev);
				if (rc < 0)
				{
					log.Write("Error Closing Port {0}.", DeviceInfo.szDevName);
				}
			}
		}
	}

	public class DcbBoard : VirtualBoard
	{
		public DcbBoard(SRLDEVICEINFO di)
			: base(di)
		{
		}


		/// <summary>
		/// Entries of type TYPE_R4_DCB_BOARD become DcbDsp objects; other types are logged and
		/// dropped.
		/// </summary>
		protected override void SubDeviceDiscovery(SRLDEVICEINFO devInfo)
		{
			switch (devInfo.iDevType)
			{
				case VirtualDeviceType.TYPE_R4_DCB_BOARD:
					DcbDsp d = new DcbDsp(devInfo, this);
					SubDevices.Add(d);
					SystemResources.DcbDsps.Add(d);
					break;

				default:
					log.Write("Did not create a DcbDsp for {0}", devInfo.szDevName);
					break;
			}
		}
	}

	public class DcbDsp : SubDevice
	{
		public DcbDsp(SRLDEVICEINFO di, VirtualBoard vb)
			: base(di, vb)
		{
		}
	}




	public class CnfBoard : VirtualBoard
	{
		public CnfBoard(SRLDEVICEINFO di)
			: base(di)
		{
		}


		/// <summary>
		/// Entries of type TYPE_R4_CNF_BOARD become CnfSubDevice objects; other types are logged
		/// and dropped.
		/// </summary>
		protected override void SubDeviceDiscovery(SRLDEVICEINFO devInfo)
		{
			switch (devInfo.iDevType)
			{
				case VirtualDeviceType.TYPE_R4_CNF_BOARD:
					CnfSubDevice d = new CnfSubDevice(devInfo, this);
					SubDevices.Add(d);
					SystemResources.CnfSubDevices.Add(d);
					break;

				default:
					log.Write("Did not create a CnfSubDevice for {0}", devInfo.szDevName);
					break;
			}
		}
	}

	public class CnfSubDevice : SubDevice
	{
		public CnfSubDevice(SRLDEVICEINFO di, VirtualBoard vb)
			: base(di, vb)
		{
		}
	}








	public class FaxBoard : VirtualBoard
	{
		public FaxBoard(SRLDEVICEINFO di)
			: base(di)
		{
		}


		/// <summary>
		/// Only fax channel entries become FaxChannel objects and are added to
		/// SystemResources.FaxChannels.
		/// </summary>
		protected override void SubDeviceDiscovery(SRLDEVICEINFO devInfo)
		{
			switch (devInfo.iDevType)
			{
				case VirtualDeviceType.TYPE_R4_FAX_CHANNEL:
					FaxChannel ch = new FaxChannel(devInfo, this);
					SubDevices.Add(ch);
					SystemResources.FaxChannels.Add(ch);
					break;

				default:
					log.Write("Did not create a FaxChannel for {0}", devInfo.szDevName);
					break;
			}
		}
	}
	public class FaxChannel : SubDevice
	{
		public FaxChannel(SRLDEVICEINFO di, VirtualBoard vb)
			: base(di, vb)
		{
		}
	}















	public class IpmBoard : VirtualBoard
	{
		/// <summary>
		/// Board-level handle from OpenGCPort; it is -1 until a successful Open.
		/// </summary>
		public int chdev = -1;
		
		public IpmBoard(SRLDEVICEINFO di)
			: base(di)
		{
		}


		protected override void SubDeviceDiscovery(SRLDEVICEINFO devInfo)
		{
			switch (devInfo.iDevType)
			{
				case VirtualDeviceType.TYPE_R4_IPM_CHANNEL:
					IpmChannel c = new IpmChannel(devInfo, this);
					SubDevices.Add(c);
					SystemResources.IpmChannels.Add(c);
					break;

				default:
					log.Write("Did not create a IpmChannel for {0}", devInfo.szDevName);
					break;
			}
		}
		/// <summary>
		/// Opens the board through OpenGCPort with 1 as the second argument, where IpmChannel
		/// passes 0; a failure is logged and returned as a negative handle.
		/// </summary>
		public int Open()
		{
			log.Write("Opening Port {0} . . .", DeviceInfo.szDevName);
			chdev = CTI32NetLib.cti.OpenGCPort(DeviceInfo.szDevName, 1, "IPM");
			if (chdev < 0)
			{
				log.Write("Error Opening Port {0}.  If you are not using 3PCC, this is not an problem.", DeviceInfo.szDevName);
			}
			return chdev;
		}

		public void Close()
		{
			if (chdev >= 0)
			{
				log.Write("Closing Port {0} . . .", DeviceInfo.szDevName);
				int rc = CTI32NetLib.cti.CloseGCPort(chdev);
				if (rc < 0)
				{
					log.Write("Error Closing Port {0}.", DeviceInfo.szDevName);
				}
			}
		}
	}


	public class IpmChannel : SubDevice
	{
		public int chdev = -1;

		public IpmChannel(SRLDEVICEINFO di, VirtualBoard vb)
			: base(di, vb)
		{
		}

		/// <summary>
		/// Works like IpmBoard.Open but passes 0 as the second argument; the handle is kept in
		/// chdev so that Close can release it.
		/// </summary>
		public int Open()
		{
			log.Write("Opening Port {0} . . .", DeviceInfo.szDevName);
			chdev = CTI32NetLib.cti.OpenGCPort(DeviceInfo.szDevName, 0, "IPM");
			if (chdev < 0)
			{
				log.Write("Error Opening Port {0}.  If you are not using 3PCC, this is not an problem.", DeviceInfo.szDevName);
			}
			return chdev;
		}

		public void Close()
		{
			if (chdev >= 0)
			{
				log.Write("Closing Port {0} . . .", DeviceInfo.szDevName);
				int rc = CTI32NetLib.cti.CloseGCPort(chdev);
				if (rc < 0)
				{
					log.Write("Error Closing Port {0}.", DeviceInfo.szDevName);
				}
			}
		}
	}



	public class MmBoard : VirtualBoard
	{
		public MmBoard(SRLDEVICEINFO di)
			: base(di)
		{
		}


		protected override void SubDeviceDiscovery(SRLDEVICEINFO devInfo)
		{
			switch (devInfo.iDevType)
			{
				// Only MM channel entries become MmChannel objects; other types are logged.
				case VirtualDeviceType.TYPE_R4_MM_CHANNEL:
					MmChannel c = new MmChannel(devInfo, this);
					SubDevices.Add(c);
					SystemResources.MmChannels.Add(c);
					break;

				default:
					log.Write("Did not create a MmChannel for {0}", devInfo.szDevName);
					break;
			}
		}
	}
	public class MmChannel : SubDevice
	{
		public MmChannel(SRLDEVICEINFO di, VirtualBoard vb)
			: base(di, vb)
		{
		}
	}
	
	/// <summary>
	/// Its timeslots come from the probe loop in the VirtualBoard constructor, each typed
	/// TYPE_R4_IPT_TIMESLOT, so every one of them reaches the case below.
	/// </summary>
	public class IptBoard : VirtualBoard
	{
		public IptBoard(SRLDEVICEINFO di)
			: base(di)
		{
		}

		protected override void SubDeviceDiscovery(SRLDEVICEINFO devInfo)
		{
			switch (devInfo.iDevType)
			{
				case VirtualDeviceType.TYPE_R4_IPT_TIMESLOT:
					IptChannel c = new IptChannel(devInfo, this);
					SubDevices.Add(c);
					SystemResources.IptChannels.Add(c);
					break;

				default:
					log.Write("Did not create a IptChannel for {0}", devInfo.szDevName);
					break;
			}
		}
	}
	public class IptChannel : SubDevice
	{
		public IptChannel(SRLDEVICEINFO di, VirtualBoard vb) : base(di, vb)
		{
		}
	}
	
   public class DtiBoard : VirtualBoard
    {
        public DtiBoard(SRLDEVICEINFO di)
            : base(di)
        {
        }

        protected override void SubDeviceDiscovery(SRLDEVICEINFO devInfo)
        {
            switch (devInfo.iDevType)
            {
                case VirtualDeviceType.TYPE_R4_DTI_TIMESLOT:
                    // Timeslot names ending in 24 are dropped without a log line, unlike entries
                    // that reach the default case; the remaining timeslots become DtiChannel
                    // objects that Load counts.
                    if (devInfo.szDevName.EndsWith("24"))
                        return;
                    DtiChannel c = new DtiChannel(devInfo, this);
                    SubDevices.Add(c);
                    SystemResources.DtiChannels.Add(c);
                    break;

                default:
                    log.Write("Did not create a DtiChannel for {0}", devInfo.szDevName);
                    break;
            }
        }
    }
    public class DtiChannel : SubDevice
    {
        public DtiChannel(SRLDEVICEINFO di, VirtualBoard vb)
            : base(di, vb)
        {
        }
    }





	/// <summary>
	/// Thin P/Invoke wrappers over gc_OpenEx and gc_Close in libgc.dll; the open name is marshalled
	/// as an ANSI string.
	/// </summary>
	public class GCLib
	{
        /// <summary>
        /// Mode passed by every OpenEx call in this code; those callers treat any non-zero return
        /// as meaning the device does not exist.
        /// </summary>
        public const int EV_SYNC = 0;
        
	    /* gc_OpenEx() */
	    [DllImport ("libgc.dll")]
	    static extern int gc_OpenEx(ref int linedevp, [MarshalAs(UnmanagedType.LPStr)]string openname, int mode, IntPtr usrattr);
	    
	    /* gc_Close() */
	    [DllImport ("libgc.dll")]
	    static extern int gc_Close(int linedev);

        
        /// <summary>
        /// Writes the opened line device into linedevp and returns the library status; the probe
        /// loops close the device at once with Close.
        /// </summary>
        public static int OpenEx(ref int linedevp, String openname, int mode, System.IntPtr usrattr)
        {
            return gc_OpenEx(ref linedevp, openname, mode, usrattr);
        }
        public static int Close(int linedev)
        {
            return gc_Close(linedev);
        }
	}
}
