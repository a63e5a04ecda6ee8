/*
 * Opens a board device by name through the Device base class, and logs each board it opens.
 */
namespace CTI32NetLib
{
#region Class Notes
    // CTI Board object inherits a CTI Device object
#endregion
    class ChannelBoard : Device
    {
        new public static ChannelBoard FromHandle(int handle)
        {
            // The as-cast returns null instead of throwing when the device for this handle is not
            // a ChannelBoard.
            return Device.FromHandle(handle) as ChannelBoard;
        }
        public ChannelBoard(string deviceName)
            : base(deviceName)
        {
            Log("ChannelBoard::ChannelBoard - Board {0} Opened.", deviceName);
        }
    }
}
