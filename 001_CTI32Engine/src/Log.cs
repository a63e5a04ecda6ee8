/*
 * Writes timestamped log lines to a trace file, to the console and to connected monitor clients,
 * and keeps in-memory status tables that clients receive as XML: one table per port and one
 * system-wide table. The constructor rotates an oversized file and allocates the tables. It then
 * seeds the system-wide values, starts a MonitorServer on its own thread and waits up to five
 * seconds for it to listen. Write, the status setters and the call counters all lock on the Log
 * instance, so callers' threads and connection threads share them safely in turn. Each XML sender
 * builds one document in memory and writes it to the stream of the connection slot named by its
 * handle. Stop closes the listener and releases the trace file.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.Xml;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace CTI32Engine
{
    public class Log
    {
        /// <summary>
        /// Passed to StatusSetHook: OFFHOOK only records the state, while ONHOOK also erases every
        /// port value stored with its clear flag set.
        /// </summary>
        public enum HookState
        {
            ONHOOK,
            OFFHOOK
        };

        /// <summary>
        /// Size threshold in bytes; a log file larger than this is moved to fname + ".bak" at
        /// construction and at each size check in Write.
        /// </summary>
        public int maxSize = 1000000;
        /// <summary>
        /// Number of lines written between size checks; zero or less turns off rotation inside
        /// Write, leaving only the check in the constructor.
        /// </summary>
        public int checkSize = 10000;
        public string monitorLogin = "Monitor";
        public string monitorPassword = "Monitor";
        /// <summary>
        /// When true, each line that passes the level filter is also echoed to the console.
        /// </summary>
        public bool writeConsole;
        /// <summary>
        /// Set true by the constructor; when false, lines skip the file but can still reach the
        /// console and monitor clients.
        /// </summary>
        public bool writeLog;

        /// <summary>
        /// Minimum level for the file and console: a message with a lower level is not written
        /// there. Monitor clients are filtered by their own level instead.
        /// </summary>
        public int logLevel;

        /// <summary>
        /// Chooses the send argument that the four-argument StatusSetValue passes on.
        /// </summary>
        public bool push;

        internal string serverName;
        internal string serverLogin;
        internal string serverPassword;
        /// <summary>
        /// TCP port the MonitorServer listens on.
        /// </summary>
        internal int serverIpPort;
        /// <summary>
        /// This value and serverNumPorts are reported to each client by ConfirmLogin.
        /// </summary>
        internal int serverUserDefinedFields;
        internal int serverNumPorts;
        private Thread monitorThread;
        /// <summary>
        /// Listener through which Trace output reaches the file; Write replaces it with a new one
        /// after each size check.
        /// </summary>
        private TextWriterTraceListener t1;

        private MonitorServer cm;
        /// <summary>
        /// Lines written since the last size check.
        /// </summary>
        int logCount;
        String fname;

        // One dimensional array of ports. For each port, there is a two dimensional array of name and value.  
        // This is how the data is sent down to the clients

        int maxPorts = 1010;
        /// <summary>
        /// Slot capacity of each per-port row and of the global table. A setter that needs slot 200
        /// throws IndexOutOfRangeException, which it catches and logs.
        /// </summary>
        int maxNameValuePairs = 200;
        /// <summary>
        /// Highest port index ever set. RollCallCount and StatusSendAll scan ports 0 through
        /// portCount inclusive.
        /// </summary>
        int portCount;
        /// <summary>
        /// Per-port high-water mark of slots used. Slots below it may be null after an on-hook
        /// clear, and the setters reuse them.
        /// </summary>
        int[] nameValueCount;
        /// <summary>
        /// These four tables are indexed [port, slot]. A slot is in use while its name is non-null.
        /// </summary>
        public string[,] statusName;
        public string[,] statusValue;
        public DateTime[,] statusChanged;
        /// <summary>
        /// Marks values that StatusSetHook erases when the port goes on hook.
        /// </summary>
        public bool[,] statusClearFlag;

        /// <summary>
        /// Per-port call counters. The "today" pair is reset by RollCallCount, and the totals last
        /// for the life of the process.
        /// </summary>
        public int[] portCallsTodayIn;
        public int[] portCallsTodayOut;
        public int[] portTotalCallsIn;
        public int[] portTotalCallsOut;


        // One dimensional array of system wide name and values.
        // The array is three arrays, name, value, and changed to illustrate the different status
        // values and help build the XML document when sent to the client.

        int gblNameValueCount;
        /// <summary>
        /// Global name/value table, handled like one port row but with no clear flags.
        /// </summary>
        public string[] gblStatusName;
        public string[] gblStatusValue;
        public DateTime[] gblStatusChanged;

        internal int totalCallsIn;
        internal int totalCallsOut;
        internal int callsTodayIn;
        internal int callsTodayOut;

        /// <summary>
        /// Counts StatusSendAll calls so that every 100th packet is copied to the log.
        /// </summary>
        internal int iSendStatusAllCounter = 0;

        // Real time stats, not persistent

        internal DateTime systemStart;

        /// <summary>
        /// Six days of call history, 01 being the most recent; RollCallCount shifts each value one
        /// place down and drops 06.
        /// </summary>
        internal int callYester01In;
        internal int callYester02In;
        internal int callYester03In;
        internal int callYester04In;
        internal int callYester05In;
        internal int callYester06In;
        internal int callYester01Out;
        internal int callYester02Out;
        internal int callYester03Out;
        internal int callYester04Out;
        internal int callYester05Out;
        internal int callYester06Out;


        /// <summary>
        /// New Log which uses a shared monitor to send logs.  Log can be used for both
        /// reading attached log usage as well as connecting for central management.
        /// </summary>
        /// <param name="fname">File name of the log which will be created.</param>

        public Log(String fname, int logLevel, string serverName, string serverLogin, string serverPassword, int serverIpPort, int serverUserDefinedFields, int serverNumPorts)
        {
            int i;
            // The connection values are stored before MonitorServer starts, because its Server
            // method reads serverIpPort.
            this.fname = fname;

            // Connection Information

            this.serverName = serverName;
            this.serverLogin = serverLogin;
            this.serverPassword = serverPassword;
            this.serverIpPort = serverIpPort;
            this.serverUserDefinedFields = serverUserDefinedFields;
            this.serverNumPorts = serverNumPorts;

            // Move anything bigger than 1 mb
            FileInfo f = new FileInfo(fname);
            // Only one backup is kept: an existing .bak is deleted first. If the delete or move
            // fails, the error is ignored and logging goes on in the oversized file.
            if (f.Exists && f.Length > maxSize)
            {
                String nname = fname + ".bak";
                FileInfo f2 = new FileInfo(nname);
                try
                {
                    if (f2.Exists)
                    {
                        f2.Delete();
                    }
                    f.MoveTo(nname);
                }
                catch
                {
                }
            }

            // Open for reading and writing ask to share

            t1 = new TextWriterTraceListener(fname);
            // Adding the listener to Trace.Listeners sends every Trace.WriteLine in the process to
            // this file. AutoFlush pushes each line out without an explicit flush.
            Trace.Listeners.Add(t1);
            Trace.AutoFlush = true;

            writeLog = true;
            systemStart = DateTime.Now;

            // cm must be assigned before the first Write, because Write reads cm.monitorStarted on
            // every call.
            cm = new MonitorServer();
            cm.log = this;

            this.logLevel = logLevel;
            // Allocates 1010 × 200 slots per status table (202,000 each), plus per-port counters.
            if (maxPorts > 0)
            {
                statusName = new string[maxPorts, maxNameValuePairs];
                statusValue = new string[maxPorts, maxNameValuePairs];
                statusClearFlag = new bool[maxPorts, maxNameValuePairs];
                statusChanged = new DateTime[maxPorts, maxNameValuePairs];
                portCallsTodayIn = new int[maxPorts];
                portCallsTodayOut = new int[maxPorts];
                portTotalCallsIn = new int[maxPorts];
                portTotalCallsOut = new int[maxPorts];
                nameValueCount = new int[maxPorts];
            }
            gblStatusName = new string[maxNameValuePairs];
            gblStatusValue = new string[maxNameValuePairs];
            gblStatusChanged = new DateTime[maxNameValuePairs];
            gblNameValueCount = 0;

            // Unused slots start with null names, so senders skip them whatever their timestamps
            // hold.
            for (i = 0; i < maxNameValuePairs; i++)
            {
                gblStatusName[i] = null;
                gblStatusValue[i] = null;
                gblStatusChanged[i] = System.DateTime.Now;
            }

            for (int j = 0; j < maxPorts; j++)
            {
                portCallsTodayIn[j] = 0;
                portCallsTodayOut[j] = 0;
                portTotalCallsIn[j] = 0;
                portTotalCallsOut[j] = 0;
                nameValueCount[j] = 0;
                for (i = 0; i < maxNameValuePairs; i++)
                {
                    statusName[j, i] = null;
                    statusValue[j, i] = null;
                    statusClearFlag[j, i] = false;
                    statusChanged[j, i] = System.DateTime.Now;
                }
            }

            // Default system wide stuff
            GblStatusSetValue("SystemStart", systemStart.ToString());
            // At startup every counter is zero. RollCallCount therefore publishes "0 (In:0 Out:0)"
            // entries for CallsToday and CallYester01 to CallYester06, so clients see those names
            // from the start.
            RollCallCount();
            string s;
            s = String.Format("{0} (In:{1} Out:{2})", totalCallsIn + totalCallsOut, totalCallsIn, totalCallsOut);
            GblStatusSetValue("TotalCalls", s);

            // Server runs on its own thread and sets monitorStarted only once its listener is
            // accepting.
            monitorThread = new Thread(cm.Server);
            monitorThread.Start();
            Write("Waiting for Monitor to start . . .");
            // Polls ten times at 500 ms, up to five seconds. If the server starts later, Write
            // begins sending to monitors once monitorStarted becomes true.
            for (i = 0; i < 10; i++)
            {
                Thread.Sleep(500);
                if (cm.monitorStarted)
                    break;
            }
            if (i == 10)
            {
                Write("Error starting Monitor");
                return;
            }
            Write("Monitor started");
        }


        public void Stop()
        {
            // Setting shutdown before tcp1.Stop lets Server treat the resulting AcceptSocket
            // exception as a normal exit. Clearing monitorStarted stops Write from sending to
            // clients from here on.
            Write("Log Stopping, waiting for monitor shutdown");
            cm.shutdown = true;
            cm.monitorStarted = false;
            cm.tcp1.Stop();
            int i;
            // First wait, up to five seconds, for every connection slot to report not connected.
            for (i = 0; i < 10; i++)
            {
                int j;
                // j reaches maxConnections only when no slot is still marked connected.
                for (j = 0; j < cm.maxConnections; j++)
                    if (cm.connected[j])
                        break;
                if (j == cm.maxConnections)
                    break;
                Thread.Sleep(500);
            }
            if (i == 10)
                Write("Monitor did not stop");
            else
                Write("Monitor Threads stopped");
            // Second wait, up to five seconds, for Server's loop to set monitorStopped.
            for (i = 0; i < 10; i++)
            {
                if (cm.monitorStopped)
                    break;
                Thread.Sleep(500);
            }
            if (i == 10)
                Write("Main Monitor Thread would not stop");
            else
                Write("Main Monitor Stopped");

            // The listeners are removed before t1 is closed, so no later Trace call writes to a
            // closed writer.
            Trace.Listeners.Clear();
            t1.Flush();
            t1.Close();
            t1.Dispose();
        }

        /// <summary>
        /// Write to the log.
        /// </summary>
        /// <param name="logMessage">Line to write to the log.</param>

        public void Write(String logMessage)
        {
            Write(0, logMessage);
        }

        public void Write(int logLevel, String logMessage)
        {
            // The lock on this serializes file writes, rotation and socket sends with the status
            // setters and counters, which lock the same object. Monitor locks are reentrant, so a
            // nested Write from a setter's catch block does not deadlock.
            lock (this)
            {
                DateTime now = DateTime.Now;
                // The prefix is month-day, then 24-hour time with milliseconds and a trailing
                // space. The same text goes to the file, the console and the monitors.
                String t =
                    now.ToString("M-d H:mm:ss.fff ") + logMessage;

                // Example: with this.logLevel at 1, Write(String), which uses level 0, reaches
                // neither the file nor the console, but can still reach a monitor whose cLevel is
                // 0.
                if (writeLog && logLevel >= this.logLevel)
                {
                    Trace.WriteLine(t);
                    logCount++;

                    // With checkSize at 10000, the size is checked when logCount reaches 10001,
                    // and the count restarts from zero.
                    if (checkSize > 0 && logCount > checkSize)  // Like 10000 to save fileinfo
                    {
                        logCount = 0;

                        // The writer is closed before FileInfo reads the length and before the
                        // move, so the length covers every flushed line and the file is not held
                        // open.
                        Trace.Listeners.Clear();
                        t1.Flush();
                        t1.Close();
                        t1.Dispose();

                        FileInfo f = new FileInfo(fname);
                        if (f.Length > maxSize)
                        {
                            String nname = fname + ".bak";
                            FileInfo f2 = new FileInfo(nname);
                            try
                            {
                                if (f2.Exists)
                                {
                                    f2.Delete();
                                }
                                f.MoveTo(nname);
                            }
                            catch { }
                        }

                        // Reopen for next round
                        t1 = new TextWriterTraceListener(fname);
                        // A new listener on the same name starts a fresh file if the old one was
                        // moved, and otherwise keeps writing to the same file.
                        Trace.Listeners.Add(t1);
                    }
                }

                if (writeConsole && logLevel >= this.logLevel)
                    Console.WriteLine(t);

                // Before the server starts and after Stop, lines go only to the file and the
                // console.
                if (cm.monitorStarted == false)
                    return;

                // Send the data available
                for (int i = 0; i < cm.maxConnections; i++)
                {
                    if (cm.connected[i] == false)
                        continue;

                    // Only send to Monitors today this is how we know it is a monitor connected
                    // Might be a management connection, so use M for Monitor and only handle the 
                    // Log connection
                    // Log Level test is required here as well to only send desired
                    // messages to each client, matched to log level set with client
                    if (cm.cService[i] == "M" && logLevel >= cm.cLevel[i])
                    {
                        try
                        {
                            // ASCII encoding replaces any non-ASCII character with '?'. Each line
                            // is ended with CR LF.
                            Byte[] sendData = System.Text.Encoding.ASCII.GetBytes(t);
                            cm.ct[i].ns.Write(sendData, 0, sendData.Length);
                            sendData = System.Text.Encoding.ASCII.GetBytes("\r\n");
                            cm.ct[i].ns.Write(sendData, 0, 2);
                            cm.ct[i].ns.Flush();
                        }
                        catch (Exception e)
                        {
                            // The error goes straight to Trace rather than through Write, so it is
                            // not sent on to monitors. The loop moves to the next client.
                            System.Diagnostics.Trace.WriteLine("Error Writing Data To Monitor: " +
                                e.Message);
                            continue;
                        }
                    }
                }
            }
        }

        public void Write(int logLevel, String s, params object[] args)
        {
            // The arguments are formatted before the level test in Write, so formatting runs even
            // for lines that are filtered out.
            String t = String.Format(s, args);
            Write(logLevel, t);
        }


        public void Write(String s, params object[] args)
        {
            String t = String.Format(s, args);
            Write(0, t);
        }

        public void WritePort(int port, String logMessage)
        {
            // Example: port 5 and "Ringing" produce "(5): Ringing", logged at level 0.
            String p = "(" + port.ToString() + "): ";
            String t =
                p + logMessage;
            Write(0, t);
        }
        public void WritePort(int port, String s, params object[] args)
        {
            String p = "(" + port.ToString() + "): ";
            String t = p + String.Format(s, args);
            Write(0, t);
        }

        public void WriteWithStatus(int port, String s)
        {
            // The same text is also stored as the port's "Status" value. Its clear flag is false,
            // so going on hook keeps it.
            Write(0, "(" + port.ToString() + "): " + s);
            StatusSetValue(port, "Status", s, false);
        }
        public void WriteWithStatus(int port, String s, params object[] args)
        {
            String t = String.Format(s, args);
            Write(0, "(" + port.ToString() + "): " + t);
            StatusSetValue(port, "Status", t, false);
        }


        /// <summary>
        /// Call these to maintain counting of daily calls
        /// </summary>
        /// <param name="incoming">true for incoming calls, false for outgoing</param>
        public void AddToCallCount(int port, bool incoming)
        {
            // port must be in 0..1009. Unlike the status setters, this method has no catch, so an
            // out-of-range port throws to the caller.
            lock(this)
            {
                if (incoming)
                {
                    totalCallsIn++;
                    callsTodayIn++;
                    portCallsTodayIn[port]++;
                    portTotalCallsIn[port]++;
                }
                else
                {
                    totalCallsOut++;
                    callsTodayOut++;
                    portCallsTodayOut[port]++;
                    portTotalCallsOut[port]++;
                }

                string s;
                // Example: 3 incoming and 2 outgoing calls today produce "5 (In:3 Out:2)".
                s = String.Format("{0} (In:{1} Out:{2})", portCallsTodayIn[port] + portCallsTodayOut[port], portCallsTodayIn[port], portCallsTodayOut[port]);
                // These updates pass send as false, whatever push is set to.
                StatusSetValue(port, "CallsToday", s, false, false);
                s = String.Format("{0} (In:{1} Out:{2})", portTotalCallsIn[port] + portTotalCallsOut[port], portTotalCallsIn[port], portTotalCallsOut[port]);
                StatusSetValue(port, "CallsSinceStartup", s, false, false);
                DateTime time;
                time = System.DateTime.Now;
                StatusSetValue(port, "TimeOfLastCall", time.ToString(), false, false);
                s = String.Format("{0} (In:{1} Out:{2})", totalCallsIn + totalCallsOut, totalCallsIn, totalCallsOut);
                GblStatusSetValue("TotalCalls", s);
                s = String.Format("{0} (In:{1} Out:{2})", callsTodayIn + callsTodayOut, callsTodayIn, callsTodayOut);
                GblStatusSetValue("CallsToday", s);
            }
        }

        public void RollCallCount()
        {
            lock (this)
            {
                int j;
                // Example: if callsTodayIn is 12, callYester01In becomes 12, the old 01 moves to
                // 02, and so on; the old 06 value is dropped.
                callYester06In = callYester05In;
                callYester05In = callYester04In;
                callYester04In = callYester03In;
                callYester03In = callYester02In;
                callYester02In = callYester01In;
                callYester01In = callsTodayIn;
                callsTodayIn = 0;

                callYester06Out = callYester05Out;
                callYester05Out = callYester04Out;
                callYester04Out = callYester03Out;
                callYester03Out = callYester02Out;
                callYester02Out = callYester01Out;
                callYester01Out = callsTodayOut;
                callsTodayOut = 0;

                string s;
                // Only ports up to portCount that had calls today are reset and republished, as "0
                // (In:0 Out:0)". Ports with no calls keep their existing CallsToday entry.
                for (j = 0; j <= portCount; j++)
                {
                    if (portCallsTodayIn[j] > 0 || portCallsTodayOut[j] > 0)
                    {
                        portCallsTodayIn[j] = 0;
                        portCallsTodayOut[j] = 0;
                        s = String.Format("{0} (In:{1} Out:{2})", portCallsTodayIn[j] + portCallsTodayOut[j], portCallsTodayIn[j], portCallsTodayOut[j]);
                        StatusSetValue(j, "CallsToday", s, false, false);
                    }
                }
                s = String.Format("{0} (In:{1} Out:{2})", callsTodayIn + callsTodayOut, callsTodayIn, callsTodayOut);
                GblStatusSetValue("CallsToday", s);
                s = String.Format("{0} (In:{1} Out:{2})", callYester01In + callYester01Out, callYester01In, callYester01Out);
                GblStatusSetValue("CallYester01", s);
                s = String.Format("{0} (In:{1} Out:{2})", callYester02In + callYester02Out, callYester02In, callYester02Out);
                GblStatusSetValue("CallYester02", s);
                s = String.Format("{0} (In:{1} Out:{2})", callYester03In + callYester03Out, callYester03In, callYester03Out);
                GblStatusSetValue("CallYester03", s);
                s = String.Format("{0} (In:{1} Out:{2})", callYester04In + callYester04Out, callYester04In, callYester04Out);
                GblStatusSetValue("CallYester04", s);
                s = String.Format("{0} (In:{1} Out:{2})", callYester05In + callYester05Out, callYester05In, callYester05Out);
                GblStatusSetValue("CallYester05", s);
                s = String.Format("{0} (In:{1} Out:{2})", callYester06In + callYester06Out, callYester06In, callYester06Out);
                GblStatusSetValue("CallYester06", s);
            }
        }

        // This function sets the status results for a port.
        public void StatusSetValue(int port, string name, string val, bool clearFlag)
        {
            // Forwards to the five-argument overload with send taken from push.
            if (push)
                StatusSetValue(port, name, val, clearFlag, true);
            else
                StatusSetValue(port, name, val, clearFlag, false);
        }
        public void StatusSetValue(int port, string name, string val, bool clearFlag, bool send)
        {
            // freeCnt holds the first null slot found while scanning. The name is updated in place
            // if it is found; otherwise it goes into that freed slot, or is appended at
            // nameValueCount. Example: with slots [A, null, B], setting C fills slot 1 and setting
            // B updates slot 2.
            int freeCnt = -1;
            bool foundIt = false;

            // We will try to protect from any issues here
            try
            {
                // Lock it up as the database is shared across threads
                lock (this)
                {
                    // Raising portCount lets the whole-table scans reach this port.
                    if (port > portCount)
                        portCount = port;

                    for (int i = 0; i < nameValueCount[port]; i++)
                    {
                        if (statusName[port, i] == null)
                        {
                            if (freeCnt == -1)
                                freeCnt = i;
                        }
                        else
                        {
                            // For C# strings, == compares content, not reference.
                            if (statusName[port, i] == name)
                            {
                                statusValue[port, i] = val;
                                statusClearFlag[port, i] = clearFlag;
                                statusChanged[port, i] = System.DateTime.Now;
                                foundIt = true;
                                break;
                            }
                        }
                    }

                    if (!foundIt)
                    {
                        // A freed slot below the high-water mark is reused before the row grows.
                        if (freeCnt >= 0)
                        {
                            statusName[port, freeCnt] = name;
                            statusValue[port, freeCnt] = val;
                            statusClearFlag[port, freeCnt] = clearFlag;
                            statusChanged[port, freeCnt] = System.DateTime.Now;
                        }
                        else
                        {
                            // A port outside 0..1009 or a full row of 200 throws here before the
                            // count is incremented. The catch below logs it, and the row is left
                            // as it was.
                            statusName[port, nameValueCount[port]] = name;
                            statusValue[port, nameValueCount[port]] = val;
                            statusClearFlag[port, nameValueCount[port]] = clearFlag;
                            statusChanged[port, nameValueCount[port]] = System.DateTime.Now;
                            nameValueCount[port]++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Write("Exception caught while in StatusSetValue: " + e.Message + "\r\n" + e.StackTrace);
            }
        }

        public string StatusGetValue(int port, string name)
        {
            // We will try to protect from any issues here
            try
            {
                // Lock it up as the database is shared across threads
                lock (this)
                {
                    // Returns the first slot whose name matches. If the name is not found, or an
                    // exception occurs, the method returns null, so a missing name cannot be told
                    // apart from a null value.
                    for (int i = 0; i < nameValueCount[port]; i++)
                    {
                        if (statusName[port, i] == name)
                        {
                            return statusValue[port, i];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Write("Exception caught while in StatusGetValue: " + e.Message + "\r\n" + e.StackTrace);
            }

            return null;
        }

        public void GblStatusSetValue(string name, string val)
        {
            int freeCnt = -1;
            bool foundIt = false;

            // We will try to protect from any issues here
            try
            {
                // Lock it up as the database is shared across threads
                lock (this)
                {
                    // Same find, reuse or append steps as StatusSetValue, on the single global
                    // table. It holds at most 200 names before appends throw and are logged.
                    for (int i = 0; i < gblNameValueCount; i++)
                    {
                        if (gblStatusName[i] == null)
                        {
                            if (freeCnt == -1)
                                freeCnt = i;
                        }
                        else
                        {
                            if (gblStatusName[i] == name)
                            {
                                gblStatusValue[i] = val;
                                gblStatusChanged[i] = System.DateTime.Now;
                                foundIt = true;
                                break;
                            }
                        }
                    }

                    if (!foundIt)
                    {
                        if (freeCnt >= 0)
                        {
                            gblStatusName[freeCnt] = name;
                            gblStatusValue[freeCnt] = val;
                            gblStatusChanged[freeCnt] = System.DateTime.Now;
                        }
                        else
                        {
                            gblStatusName[gblNameValueCount] = name;
                            gblStatusValue[gblNameValueCount] = val;
                            gblStatusChanged[gblNameValueCount] = System.DateTime.Now;
                            gblNameValueCount++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Write("Exception caught while in GblStatusSetValue: " + e.Message + "\r\n" + e.StackTrace);
            }
        }

        public string GblStatusGetValue(string name)
        {
            // We will try to protect from any issues here
            try
            {
                // Lock it up as the database is shared across threads
                lock (this)
                {
                    for (int i = 0; i < gblNameValueCount; i++)
                    {
                        if (gblStatusName[i] == name)
                        {
                            return gblStatusValue[i];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Write("Exception caught while in GblStatusGetValue: " + e.Message + "\r\n" + e.StackTrace);
            }

            return null;
        }

        // This function sets the status results for a port.  Handles the catch 
        // collective for hookstate

        public void StatusSetHook(int port, HookState hookState)
        {
            // Going off hook only records the state; no values are cleared.
            if (hookState == HookState.OFFHOOK)
            {
                StatusSetValue(port, "HookState", "OffHook", false);
            }
            else
            {
                // Going on hook clears every value flagged for clearing.

                // Lock it up as the database is shared across threads
                lock (this)
                {
                    // A cleared slot keeps its position below nameValueCount and is reused by the
                    // next new name. StatusSendAll skips it, so clients receive no element for it.
                    for (int i = 0; i < nameValueCount[port]; i++)
                    {
                        if (statusName[port, i] != null)
                        {
                            if (statusClearFlag[port, i] == true)
                            {
                                statusName[port, i] = null;
                                statusValue[port, i] = null;
                            }
                        }
                    }
                }
                // HookState is written after the clearing pass and with its clear flag false, so
                // this value survives later on-hook clears.
                StatusSetValue(port, "HookState", "OnHook", false);

            }
        }

        // Special routines for sending XML status messages to the clients.
        //

        internal void StatusSendMessage(int handle, string message)
        {
            // Builds <XML><SystemMessage><Message>text</Message></SystemMessage></XML>. new
            // UTF8Encoding() writes no byte-order mark. handle indexes cm.ct, and errors from the
            // stream write reach the caller.
            MemoryStream m2 = new MemoryStream();
            XmlTextWriter x2 = new
            XmlTextWriter(m2, new System.Text.UTF8Encoding());

            x2.WriteStartDocument();
            x2.WriteStartElement("XML");
            x2.WriteStartElement("SystemMessage");

            // This just writes the data to memory stream and returns

            x2.WriteElementString("Message", message);

            x2.WriteEndElement();
            x2.WriteEndElement();
            x2.WriteEndDocument();
            x2.Close();
            Byte[] x3 = m2.ToArray();

            cm.ct[handle].ns.Write(x3, 0, x3.Length);
            cm.ct[handle].ns.Flush();
        }

        internal void PortStreamData(int handle, int port, Byte[] dataBuffer, int byteCount)
        {
            // Sends port, byte count and data under <XML><PortStreamData>. handle must be a
            // connected slot.
            MemoryStream m2 = new MemoryStream();
            XmlTextWriter x2 = new
            XmlTextWriter(m2, new System.Text.UTF8Encoding());

            x2.WriteStartDocument();
            x2.WriteStartElement("XML");
            x2.WriteStartElement("PortStreamData");

            // This just writes the data to memory stream and returns

            x2.WriteElementString("Port", port.ToString());
            x2.WriteElementString("ByteCount", byteCount.ToString());
            x2.WriteStartElement("Data");
            // BinHex writes two hex characters per byte, so 3 bytes become 6 characters. Only the
            // first byteCount bytes of dataBuffer are sent.
            x2.WriteBinHex(dataBuffer, 0, byteCount);
            // The three closes end Data, PortStreamData and XML, in that order.
            x2.WriteEndElement();
            x2.WriteEndElement();

            x2.WriteEndElement();
            x2.WriteEndDocument();
            x2.Close();

            Byte[] x3 = m2.ToArray();

            cm.ct[handle].ns.Write(x3, 0, x3.Length);
            cm.ct[handle].ns.Flush();
        }

        internal void PortStreamingDone(int handle, int port)
        {
            // Marks the end of a port's stream with a document that carries only the port number.
            MemoryStream m2 = new MemoryStream();
            XmlTextWriter x2 = new
            XmlTextWriter(m2, new System.Text.UTF8Encoding());

            x2.WriteStartDocument();
            x2.WriteStartElement("XML");
            x2.WriteStartElement("PortStreamingDone");

            // This just writes the data to memory stream and returns

            x2.WriteElementString("Port", port.ToString());
            x2.WriteEndElement();

            x2.WriteEndElement();
            x2.WriteEndDocument();
            x2.Close();

            Byte[] x3 = m2.ToArray();

            cm.ct[handle].ns.Write(x3, 0, x3.Length);
            cm.ct[handle].ns.Flush();
        }

        internal void StatusSendAll(int handle, DateTime lastChecked)
        {
            // The time is taken before the tables are read. It goes out as LastRefresh so the
            // client can pass it back as the next lastChecked.
            string time = System.DateTime.Now.ToString();

            MemoryStream m2 = new MemoryStream();
            XmlTextWriter x2 = new
            XmlTextWriter(m2, new System.Text.UTF8Encoding());

            x2.WriteStartDocument();
            x2.WriteStartElement("XML");
            // The document is <XML><SystemStats>…</SystemStats><Port>…</Port>…</XML>; each Port
            // element is a sibling of SystemStats, not a child of it.
            x2.WriteStartElement("SystemStats");


            // The tables are read under the same lock as their writers, so a slot cleared on
            // another thread is never seen half-cleared.
            lock (this)
            {
                // This just writes the data to memory stream and returns

                for (int i = 0; i < gblNameValueCount; i++)
                {
                    if (gblStatusName[i] != null)
                    {
                        // Is this newer than the timestamp we are checking? 
                        if (gblStatusChanged[i].CompareTo(lastChecked) > 0)
                        {
                            // Stored names are used as XML element names.
                            x2.WriteElementString(gblStatusName[i], gblStatusValue[i]);
                        }
                    }
                }
                x2.WriteElementString("LastRefresh", time);
                x2.WriteEndElement();
                bool first;

                // Write all the ports now, only those with changed values
                for (int j = 0; j <= portCount; j++)
                {
                    // A port gets a Port element only if at least one of its values changed after
                    // lastChecked. first tracks whether that element is open yet.
                    first = true;
                    for (int i = 0; i < nameValueCount[j]; i++)
                    {

                        if (statusName[j, i] != null)
                        {
                            // Is this newer than the timestamp we are checking? 
                            if (statusChanged[j, i].CompareTo(lastChecked) > 0)
                            {
                                // Open the Port element once, on the first changed value
                                if (first)
                                {
                                    first = false;
                                    x2.WriteStartElement("Port");
                                    x2.WriteElementString("ID", j.ToString());
                                }
                                x2.WriteElementString(statusName[j, i], statusValue[j, i]);
                            }
                        }
                    }
                    // Closes the Port element only when one was opened for this port.
                    if (!first)
                    {
                        x2.WriteEndElement();
                    }
                }
            }

            x2.WriteEndElement();
            x2.WriteEndDocument();
            x2.Close();
            Byte[] x3 = m2.ToArray();
            // The ASCII string is used only for the log copy below; the client receives the UTF-8
            // bytes.
            string Str2 = System.Text.Encoding.ASCII.GetString(x3);

            iSendStatusAllCounter++;
            // Only every 100th packet is logged, cut to its first 500 characters when it is
            // longer.
            if (iSendStatusAllCounter % 100 == 0)
            {
                if (Str2.Length > 500)
                    Write("Sending Packet {0} to Connection {1} (First 500 chars):\r\n{2}", iSendStatusAllCounter, handle, Str2.Substring(0, 500));
                else
                    Write("Sending Packet {0} to Connection {1}:\r\n{2}", iSendStatusAllCounter, handle, Str2);
            }

            // This call runs outside the lock, once the tables have been read.
            cm.ct[handle].ns.Write(x3, 0, x3.Length);
            cm.ct[handle].ns.Flush();
        }

        internal void ConfirmLogin(int handle)
        {
            MemoryStream m2 = new MemoryStream();
            XmlTextWriter x2 = new
            XmlTextWriter(m2, new System.Text.UTF8Encoding());

            // This just writes the data to memory stream and returns
            x2.WriteStartDocument();
            x2.WriteStartElement("XML");
            x2.WriteStartElement("Login");

            // Replies with the field count and port count given to the constructor.
            x2.WriteElementString("udfCount", serverUserDefinedFields.ToString());
            x2.WriteElementString("NumberPorts", serverNumPorts.ToString());

            x2.WriteEndElement();
            x2.WriteEndElement();
            x2.WriteEndDocument();
            x2.Close();
            Byte[] x3 = m2.ToArray();

            cm.ct[handle].ns.Write(x3, 0, x3.Length);
            cm.ct[handle].ns.Flush();
        }
    }
}
