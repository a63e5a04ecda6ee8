namespace CTI32NetLib
{
    /// <summary>
	/// Invoked when call() method is called
	/// </summary>
    public delegate bool CallBack();

    /// <summary>
    /// Invoked when channel Media successfully moved to another media server
    /// </summary>
    /// <param name="dev">device handle</param>
    /// <param name="ipMediaServer">new media server address</param>
    /// <param name="iPort">port in new media server</param>
    /// <returns>置True表示表示允许QOS，否则都false</returns>
    public delegate bool ChannelMediaChanged(int dev, IpMediaServer ipMediaServer, int iPort);

    /// <summary>
    /// Receives only the device handle, unlike ChannelMediaChanged, which also gets the server and
    /// port.
    /// </summary>
    public delegate bool ChannelMediaStarted(int dev);

    /// <summary>
    /// Asynchronous callback function for sending FAX.
    /// </summary>
    /// <param name="faxdev">Indicates which fax device</param>
    /// <param name="pagesSoFar">Indicates how many pages have been transfered so far</param>
    /// <param name="duration">Indicates contiuous time of this task</param>
    /// <param name="remoteCSID">Remote device ID</param>
    public delegate int FaxCallBack(int faxdev, int pagesSoFar, int duration, string remoteCSID);

	/// <summary>
	/// Invoked when isDTMFHit() method is called
	/// </summary>
    public delegate bool HangUp();
    /// <summary>
    /// Carries one device and a timeslot, where OnCtiRoute carries both ends as device and type
    /// pairs.
    /// </summary>
    public delegate void OnCtiHalfRoute(cti.RouteEnum route, int dev1, cti.DevType type1, int timeslot);
    public delegate void OnCtiRoute(cti.RouteEnum route, int dev1, cti.DevType type1, int dev2, cti.DevType type2);
	
    /// <summary>
    /// Notified when dialing a number.
    /// </summary>
    /// <remarks>
    /// The application can disconnect the call or continue the progress.
    /// A disconnect request can be submitted by calling the DevObject's hangUp method.
    /// </remarks>
    /// <param name="chdev">对应哪个通道</param>
    /// <param name="dialstr">实际拨打的号码串 </param>
    /// <param name="call_progress">是否支持smart dial，真表示是，详细讲解参考“hmpConnect.h”中关于callProgress的描述</param>
    /// <param name="maxtime">如果支持smart dial，代表smart dial的最大等待时间</param>
    public delegate void OnDial(int chdev, string dialstr, int call_progress, int maxtime, string originating_phone_number);

    /// <summary>
    /// Notified when dialing a number has completed.
    /// </summary>
    /// <param name="chdev">Device handle</param>
    /// <param name="result">Result of the dialing</param>
    public delegate void OnDialComplete(int chdev, cti.DialResult result);
    /// <summary>
    /// The digit arrives as an int, not a char.
    /// </summary>
    public delegate void OnDigitEvent(int chdev, int value);

    /// <summary>
    /// Invoked when hookstate changed.
    /// </summary>
    /// <param name="chdev">Device handle</param>
    /// <param name="hook">New hook state</param>
    public delegate void OnSetHook(int chdev, cti.HookState hook);

}
