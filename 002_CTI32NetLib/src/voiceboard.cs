namespace CTI32NetLib {
	/// <summary>  
	/// The VoiceBoard class encapsulates a physical voice chassis.  Manages lines and other resources for a system.
	/// </summary>
	internal class VoiceBoard:Device {
		/// <summary>
		/// Gives null when the handle belongs to a device of another type, because of the as cast.
		/// </summary>
		public static new VoiceBoard FromHandle(int handle) {
			return Device.FromHandle(handle) as VoiceBoard;
		}

		public VoiceBoard(string deviceName):base(deviceName) {
			Log("VoiceBoard::VoiceBoard - Board {0} Opened.", deviceName);
		}
	}
}
