/*
 * Lists telephony boards and devices through the native SRL library. Each public method uses the
 * same two-call pattern. A first call with a null buffer must return ESR_INSUFBUF with a count
 * above zero. An unmanaged buffer of count times entry size plus 100 bytes is then filled by a
 * second call, copied into a managed array and freed in a finally block. Any other first result,
 * or a count of zero, makes the method return null rather than an empty array.
 */
using System;
using System.Runtime.InteropServices;
using CTI32NetLib;

namespace CTI32Engine
{
	/// <summary>
	/// Summary Description: Provides SRL library functions
	/// </summary>
	public class SRLLib
	{
		/// <summary>
		/// Pack=1 with a 12-byte inline ANSI name and a 4-byte type makes each entry 16 bytes, the
		/// stride the readers below step by.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack=1)]
		public struct SRLDEVICEINFO
		{
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
			public string szDevName;               /* Name of Device     */
			[MarshalAs(UnmanagedType.I4)]
			public VirtualDeviceType iDevType;     /* Type of Device     */
		};

		/// <summary>
		/// Values run one apart from 501, except that one value is skipped after
		/// TYPE_R4_PHYSICAL_BOARD; they must match what the native library writes into iDevType.
		/// </summary>
		public enum VirtualDeviceType
		{
			TYPE_R4_VOX_BOARD		= 501,
			TYPE_R4_VOX_CHANNEL	    = TYPE_R4_VOX_BOARD+1,
			TYPE_R4_DTI_BOARD		= TYPE_R4_VOX_CHANNEL+1,
			TYPE_R4_DTI_TIMESLOT	= TYPE_R4_DTI_BOARD+1,
			TYPE_R4_MSI_BOARD		= TYPE_R4_DTI_TIMESLOT+1,
			TYPE_R4_MSI_STATION	    = TYPE_R4_MSI_BOARD+1,
			TYPE_R4_FAX_BOARD		= TYPE_R4_MSI_STATION+1,
			TYPE_R4_FAX_CHANNEL	    = TYPE_R4_FAX_BOARD+1,
			TYPE_R4_VR_BOARD		= TYPE_R4_FAX_CHANNEL+1,
			TYPE_R4_VR_CHANNEL	    = TYPE_R4_VR_BOARD+1,
			TYPE_R4_BRI_BOARD		= TYPE_R4_VR_CHANNEL+1,
			TYPE_R4_BRI_TIMESLOT   = TYPE_R4_BRI_BOARD+1,
			TYPE_R4_SCX_BOARD		= TYPE_R4_BRI_TIMESLOT+1,
			TYPE_R4_DCB_BOARD	    = TYPE_R4_SCX_BOARD+1,
			TYPE_SW_DCP		        = TYPE_R4_DCB_BOARD+1,
			TYPE_R4_DPD_BOARD      = TYPE_SW_DCP+1,
			TYPE_R4_DPD_CHANNEL    = TYPE_R4_DPD_BOARD+1,
			TYPE_R4_TTS_BOARD      = TYPE_R4_DPD_CHANNEL+1,
			TYPE_R4_TTS_CHANNEL    = TYPE_R4_TTS_BOARD+1,
			TYPE_R4_DMX_BOARD      = TYPE_R4_TTS_CHANNEL+1,
			TYPE_R4_CSP_BOARD      = TYPE_R4_DMX_BOARD+1,
			TYPE_R4_CSP_CHANNEL	= TYPE_R4_CSP_BOARD+1,
			TYPE_R4_BRI_DATA_BOARD	= TYPE_R4_CSP_CHANNEL+1,
			TYPE_R4_BRI_DATA_CHANNEL	= TYPE_R4_BRI_DATA_BOARD+1,
			TYPE_R4_IPT_BOARD			= TYPE_R4_BRI_DATA_CHANNEL+1,
			TYPE_R4_IPT_TIMESLOT		= TYPE_R4_IPT_BOARD+1,
			TYPE_R4_IPM_BOARD			= TYPE_R4_IPT_TIMESLOT+1,
			TYPE_R4_IPM_CHANNEL		= TYPE_R4_IPM_BOARD+1,
			TYPE_R4_DCB_DSP				= TYPE_R4_IPM_CHANNEL+1,
			TYPE_R4_MOH_BOARD			= TYPE_R4_DCB_DSP+1,
            TYPE_R4_TPI_BOARD           = TYPE_R4_MOH_BOARD+1,
            TYPE_R4_PHYSICAL_BOARD      = TYPE_R4_TPI_BOARD+1,
            TYPE_R4_MM_BOARD            = TYPE_R4_PHYSICAL_BOARD+2,
            TYPE_R4_MM_CHANNEL          = TYPE_R4_MM_BOARD+1,
            TYPE_R4_CNF_BOARD           = TYPE_R4_MM_CHANNEL+1
		}

		/// <summary>
		/// Returned by the bufferless first call; the methods take it as the sign that the count
		/// has been filled in.
		/// </summary>
		private const int ESR_INSUFBUF	= 15;			// buffer not large enough
		private const int ESR_NOERR		= 0;			// No error

		/// <summary>
		/// libsrlmt.dll must be loadable at run time; each entry point takes a count by reference
		/// and a buffer pointer.
		/// </summary>
		[DllImport("libsrlmt.dll")]
		private static extern int SRLGetAllPhysicalBoards (ref int piNumPhyBds, IntPtr ip);
		[DllImport("libsrlmt.dll")]
		private static extern int SRLGetVirtualBoardsOnPhysicalBoard (int AUID, ref int piNumVrtBds, IntPtr ip);
		[DllImport("libsrlmt.dll", CharSet = CharSet.Ansi)]
		private static extern int SRLGetSubDevicesOnVirtualBoard ([MarshalAs(UnmanagedType.LPStr)] string szVirtualBoard, ref int piNumDevices, IntPtr ip);

		public static int[] GetAllPhysicalBoards()
		{
			IntPtr ip;
			int[] ret;
			int numboards=0;
			int res=0;

			ret = null;
			// Get the count first
			res = SRLLib.SRLGetAllPhysicalBoards(ref numboards,IntPtr.Zero);
			// Board ids are 32-bit integers, so 3 boards need a buffer of 3 × 4 + 100 = 112 bytes,
			// and entry i is read at offset i × 4.
			if (res == ESR_INSUFBUF && numboards > 0)
			{					
				// Now that I have the buffer size, allocate and get the data
                ip = Marshal.AllocHGlobal(Marshal.SizeOf(numboards.GetType()) * numboards + 100);
				try
				{
					res = SRLLib.SRLGetAllPhysicalBoards(ref numboards,ip);
					// The count written by the second call bounds the copy loop.
					if (numboards > 0)
					{
						ret = new int[numboards];
						for (int i=0; i<numboards;i++)
						{
							ret[i] = Marshal.ReadInt32(ip, i*Marshal.SizeOf(numboards.GetType()));
						}
					}
				}
				finally
				{
					Marshal.FreeHGlobal(ip);
				}
			}

			return ret;
		}
		public static SRLDEVICEINFO[] GetVirtualBoardsOnPhysicalBoard (int AUID)
		{
			IntPtr ip;
			SRLDEVICEINFO[] ret;
			int numboards=0;
			int res=0;
            int offset = 0;

			ret = null;
			// Get the count first
			res = SRLLib.SRLGetVirtualBoardsOnPhysicalBoard(AUID,ref numboards,IntPtr.Zero);
			// Same pattern with 16-byte entries, so 2 virtual boards get a buffer of 2 × 16 + 100
			// = 132 bytes.
			if (res == ESR_INSUFBUF && numboards > 0)
			{					
				// Now that I have the buffer size, allocate and get the data
				ip = Marshal.AllocHGlobal((Marshal.SizeOf(typeof(SRLDEVICEINFO)) * numboards) + 100);
				try
				{
					res = SRLLib.SRLGetVirtualBoardsOnPhysicalBoard(AUID,ref numboards,ip);
					if (numboards > 0)
					{
						ret = new SRLDEVICEINFO[numboards];
						for (int i=0;i<numboards;i++)
						{
                            offset = (i * Marshal.SizeOf(typeof(SRLDEVICEINFO)));
                            // Adding the offset through ToInt64 keeps the address arithmetic
                            // correct in 64-bit processes.
                            IntPtr temp = new IntPtr(ip.ToInt64() + offset);
                            ret[i] = (SRLDEVICEINFO) Marshal.PtrToStructure(temp, typeof(SRLDEVICEINFO));
						}
					}
				}
				finally
				{
					Marshal.FreeHGlobal(ip);
				}
			}			
			return ret;		
		}

		/// <summary>
		/// The virtual board is named by a string, marshalled as an ANSI pointer and passed on both
		/// calls.
		/// </summary>
		public static SRLDEVICEINFO[] GetSubDevicesOnVirtualBoard (string szVirtualBoard)
		{
			IntPtr ip;
			SRLDEVICEINFO[] ret;
			int numboards=0;
			int res=0;

			ret = null;
			// Get the count first
			res = SRLLib.SRLGetSubDevicesOnVirtualBoard(szVirtualBoard,ref numboards,IntPtr.Zero);
			if (res == ESR_INSUFBUF && numboards > 0)
			{					
				// Now that I have the buffer size, allocate and get the data
				ip = Marshal.AllocHGlobal((Marshal.SizeOf(typeof(SRLDEVICEINFO)) * numboards)+100);
				try
				{
					res = SRLLib.SRLGetSubDevicesOnVirtualBoard(szVirtualBoard,ref numboards,ip);
					if (numboards > 0)
					{
						ret = new SRLDEVICEINFO[numboards];
						int offset;						
						for (int i=0;i<numboards;i++)
						{
                            offset = (i * Marshal.SizeOf(typeof(SRLDEVICEINFO)));
                            IntPtr temp = new IntPtr(ip.ToInt64() + offset);
                            ret[i] = (SRLDEVICEINFO)Marshal.PtrToStructure(temp, typeof(SRLDEVICEINFO));
                        }
					}
				}
				finally
				{
					Marshal.FreeHGlobal(ip);
				}
			}			
			return ret;		
		}
    }
}
