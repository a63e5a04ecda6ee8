/*
 * Three delegate signatures for reporting QoS alarms, each passing a QoS type and an alarm state.
 */
namespace CTI32NetLib
{
    /// <summary>
    /// HMP高清通道上报QOS事件
    /// </summary>
    /// <param name="dev">设备句柄</param>
    /// <param name="qosType">QOS事件类型</param>
    /// <param name="alarmState">事件状态，0表示恢复正常，非0表示异常状态</param>
    public delegate void HmpQosAlarm(int dev, int qosType, int alarmState);

    public delegate void OnQosAlarmEvent(string deviceName, int deviceHandle, int qosType, int alarmState);

    /// <summary>
    /// Names the source by media server and port as well as device handle.
    /// </summary>
    public delegate void QosAlarm(int dev, IpMediaServer ipMediaServer, int iPort, int qosType, int alarmState);
}
