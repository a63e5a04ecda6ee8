/*
 * Accepts TCP clients on log.serverIpPort for its Log, gives each one a slot in fixed arrays, and
 * runs the slot's ConnectionThread.HandleConnection on a new thread. Log reads connected,
 * cService, cLevel and ct by slot index to send data, and its Stop sets shutdown and stops tcp1 to
 * end the accept loop. monitorStarted and monitorStopped are the flags Log polls to follow the
 * server's lifecycle.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace CTI32Engine
{
    // Monitor Server which will handle connections within the same process
    internal class MonitorServer
    {
        /// <summary>
        /// Number of client slots; the arrays are sized from it when Server starts.
        /// </summary>
        public int                  maxConnections = 100;
        public bool                 shutdown;
        public Log                  log;

        public bool[]               connected;
        public ConnectionThread[]   ct;
        public string[]             cService;
        /// <summary>
        /// Per-slot minimum level for log lines sent to that client.
        /// </summary>
        public int[]                cLevel;

        public bool                 monitorStarted;
        public bool                 monitorStopped;
        public TcpListener          tcp1;
        public Socket               newSocket;

        internal void Server()
        {
            // The arrays exist only once Server runs. Log reaches them only after monitorStarted
            // is true, which is set after this point.
            connected = new bool[maxConnections];
            ct = new ConnectionThread[maxConnections];
            cService = new string[maxConnections];
            cLevel = new int[maxConnections];
            int i;
            for (i = 0; i < maxConnections; i++)
            {
                connected[i] = false;
                cLevel[i] = 0;
            }

            tcp1 = new TcpListener(System.Net.IPAddress.Any, log.serverIpPort);
            tcp1.Start();
            monitorStarted = true;

            log.Write("Waiting for clients . . .");
            do
            {
                try
                {
                    newSocket = tcp1.AcceptSocket();
                    // Stop sets shutdown before stopping the listener. A connection accepted in
                    // that window is closed without being assigned a slot.
                    if (shutdown)
                    {
                        newSocket.Close();
                        break;
                    }
                    bool slotFree;
                    // Slot search and assignment run under the server's lock. With all 100 slots
                    // taken, the socket is closed and refused.
                    lock (this)
                    {
                        for (i = 0; i < maxConnections; i++)
                        {
                            if (connected[i] == false)
                            {
                                connected[i] = true;
                                break;
                            }
                        }

                        slotFree = i < maxConnections;
                        if (slotFree)
                        {
                            ct[i] = new ConnectionThread();
                            ct[i].client = newSocket;
                            ct[i].log = log;
                            ct[i].ms = this;
                            ct[i].handle = i;
                        }
                    }
                    if (!slotFree)
                    {
                        newSocket.Close();
                        log.Write("Connection refused, no free connection slot");
                        continue;
                    }
                    log.Write("New Connection");
                    // i still holds the slot assigned under the lock, so the thread serves that
                    // connection.
                    Thread t = new Thread(new ThreadStart(ct[i].HandleConnection));
                    t.Start();
                }
                catch (Exception e)
                {
                    // Stopping tcp1 makes AcceptSocket throw. That case is expected during
                    // shutdown and is not logged; any other error is, and the loop goes on.
                    if (!shutdown)
                        log.Write("MonitorServer: {0}", e.ToString());
                    else
                        break; // end the loop
                }
            } while (!shutdown);
            log.Write("Monitor Server shutdown");
            monitorStopped = true;
        }
    }
}
