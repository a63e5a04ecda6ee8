namespace CTI32NetLib
{ 
    /// <summary>
	/// Status of a device
	/// </summary>
    internal enum DeviceStatus : int
    {
        /// <summary> Not inted or opened </summary>
        Null,
        /// <summary> Device has been opened </summary>
        Open,
        /// <summary> Device has been closed </summary>
        Closed,
    }
}
