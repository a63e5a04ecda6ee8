/*
 * Declares the engine's shared enums, its callback delegate signatures and a plain data struct for
 * test calls, with no logic or state of its own.
 */
using System.Runtime.CompilerServices;
using CTI32NetLib;

namespace CTI32Engine
{
	public enum CtiEngineState
	{
		Stopped = 0,
		Starting = 1,
		Running = 2,
		StoppingControlled = 3,
		StoppingImmediate = 4,
	}
	/// <summary>
	/// Board and port line types, with the values of cti.LineType.
	/// </summary>
	public enum CtiLineTypes
	{
		/// <summary>
		/// Because each member reuses the matching cti.LineType constant, casting a value between
		/// the two enums keeps the same line type.
		/// </summary>
		Analog = cti.LineType.ANALOG,
		T1 = cti.LineType.T1,
		PRI = cti.LineType.PRI,
		MSI = cti.LineType.MSI,
		PBX = cti.LineType.PBX,
	}

	/// <summary>
	/// Only this delegate carries data, the state being entered; the other three take no arguments.
	/// </summary>
	public delegate void EngineStateChange(CtiEngineState newState);
	public delegate void StartDispatch();
	public delegate void StopDispatch();
	public delegate void ShuttingDown();

	/// <summary>
	///  ISDNCategory指示由JTAPI IU_ISDN_PRIMARYCAUSE事件报告的值所表示的错误类型。
	///  SDK定义并提供了这些值，TAPI服务提供程序设置的这些特定值并不是由TAPI驱动程序和
	///  定义的标准TAPI错误代码。 
	/// </summary>
	public enum ISDNCategory 
	{
		None = 0,
		NetworkError = 1,
		TelecomError = 2,
		Disconnect = 3,
		NonError = 4
	}

	/// <summary>
	/// 用于指示自测呼入结构
	/// </summary>
	public struct TestDialInfo 
	{
		public string PhoneNumber;
		public string OutboundCallerId;
		public int CallProgress;
		public bool SendFax;
		public string SendFaxFile;
	}
}
