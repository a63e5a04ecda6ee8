/*
 * Keeps a process-wide list of every device ever constructed, where a device's handle is its index
 * in that list. The constructor adds the device and takes its handle under a writer lock.
 * FromHandle and GetAllDevices read the list under a reader lock. Every lock wait is capped at
 * 5000 ms; on timeout it logs and rethrows. Nothing is ever removed from the list: Close only
 * changes the device's status, so handles stay stable for the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CTI32NetLib
{
	/// <summary>
	/// Device base class
	/// </summary>
	abstract class Device
	{
		// All devices that are allocated get stored in this list
		private static List<Device> _Devices = new List<Device>();
		/// <summary>
		/// Guards _Devices so concurrent constructors and lookups see a consistent list; it is
		/// shared by all Device subclasses.
		/// </summary>
		private static ReaderWriterLock _DevicesReaderWriterLock = new ReaderWriterLock();

		/// <summary>
		/// Index of this device in _Devices, fixed at construction.
		/// </summary>
		private int m_Handle;
		private int m_HmpElementsHandle;
		private string m_DeviceName;
		/// <summary>
		/// Left at the enum's default value until Close sets it to Closed.
		/// </summary>
		private DeviceStatus m_DeviceStatus;

		#region Log Method
		public static void Log(string s, params object[] args)
		{
			cti.LogMessage(s, args);
		}

		/// <summary>
		/// Prefixes the message with the id, so id "D1" and "ready" log as "D1: ready"; args are
		/// passed through for formatting.
		/// </summary>
		public static void LogWithId(string id, string s, params object[] args)
		{
			cti.LogMessage(id + ": " + s, args);
		}
		#endregion

		#region Public static Methods
		/// <summary>
		/// Returns null for any index outside the list, e.g. with 3 devices handle 3 or -1 gives
		/// null.
		/// </summary>
		public static Device FromHandle(int handle)
		{
			if (handle < 0 || handle >= _Devices.Count)
			{
				// Handle is outside the list of allocated devices
				return null;
			}
			try
			{
				// ReaderWriterLock signals a timeout with ApplicationException, which is why only
				// that type is caught.
				_DevicesReaderWriterLock.AcquireReaderLock(5000);
			}
			catch (ApplicationException appException)
			{
				Device.Log("Device::FromHandle Timeout acquiring reader lock!");
				throw appException;
			}
			try
			{
				return _Devices[handle];
			}
			finally
			{
				_DevicesReaderWriterLock.ReleaseReaderLock(); 
			}
		}

		/// <summary>
		/// Returns a copy of the list taken under the lock, so devices constructed afterwards do
		/// not appear in it.
		/// </summary>
		public static Device[] GetAllDevices()
		{
			try
			{
				_DevicesReaderWriterLock.AcquireReaderLock(5000);
			}
			catch (ApplicationException appException)
			{
				Device.Log("Device::FromHandle Timeout acquiring reader lock!");
				throw appException;
			}
			try
			{
				return _Devices.ToArray(); 
			}
			finally
			{
				_DevicesReaderWriterLock.ReleaseReaderLock(); 
			}
		}
		#endregion

		#region Public Methods and properties
		public int Handle
		{
			get { return m_Handle; }
		}

		public int HmpElementsHandle
		{
			get { return m_HmpElementsHandle; }
			set { m_HmpElementsHandle = value; }
		}

		public string DeviceName
		{
			get { return m_DeviceName; }
		}

		internal DeviceStatus DeviceStatus
		{
			get { return m_DeviceStatus; }
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Each construction registers the device; the first device gets handle 0, the next 1, and
		/// so on.
		/// </summary>
		protected Device(string deviceName)
		{
			m_DeviceName = deviceName;
			try
			{
				_DevicesReaderWriterLock.AcquireWriterLock(5000);
			}
			catch (ApplicationException appException)
			{
				Device.Log("Device::FromHandle Timeout acquiring reader lock!");
				throw appException;
			}
			try
			{
				_Devices.Add(this);
				// Taken while the writer lock is still held, so two devices built at once cannot
				// get the same index.
				m_Handle = _Devices.Count - 1;
			}
			finally
			{
				_DevicesReaderWriterLock.ReleaseWriterLock(); 
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Only marks the status; the device stays registered and FromHandle still returns it.
		/// </summary>
		public void Close()
		{
			m_DeviceStatus = DeviceStatus.Closed;
		}
		#endregion
	}
}
