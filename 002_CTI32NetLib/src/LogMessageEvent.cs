namespace CTI32NetLib
{   
    /// <summary>
    /// Invoked when any log message is written by the toolkit.
    /// </summary>
    /// <param name="message">Log message</param>
    public delegate void LogMessageEvent(string message);
}
