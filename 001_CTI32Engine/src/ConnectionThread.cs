using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Net.Sockets;
using System.Xml;
using CTI32BaseLibrary;


namespace CTI32Engine
{
	internal class ConnectionThread
	{
		public Socket client;
		public Log log;
		public MonitorServer ms;
		public NetworkStream ns;
		public int handle;
		// Set by a good S or M login; every other service needs it.
		public bool loggedIn = false;

		public NetworkFileStreamer nfs = null;

		internal void HandleConnection()
		{
			XmlDocument xd = null;
			nfs = null;

			byte[] bytes = new byte[1024];
			log.Write("Connection {0} Started", handle);
			ns = new NetworkStream(client);
			int bytesRead = 0;

			bool carryover = false;
			string leftovers = "";
			string assembled = "";
			int nDocs = 0;
			bool dropped = false;

			while (true) 
			{
				try
				{
					if (ms.shutdown)
						break;
					if (client.Poll(0,SelectMode.SelectRead) && client.Available==0)
						break;

					if (client.Connected)
					{
						try 
						{
							if (ns.DataAvailable)
								bytesRead = ns.Read(bytes, 0, 1024);
							else
							{
								Thread.Sleep(100);
								continue;
							}
						}
						catch (IOException e)
						{
							if (e.InnerException.GetType() == typeof(SocketException))
							{
								SocketException i = (SocketException)e.InnerException;
								if (i.ErrorCode == (int)SocketError.TimedOut)
								{
									continue;
								}
							}
							log.Write("Socket Error: {0}", e.ToString());
							break;
						}
						if (bytesRead == 0)
							break;
				
				
						if (ms.shutdown)
							break;

						lock(this)	// to serialize access to carryover and leftovers
						{
							// the socket read should have messages which are streamed, but the ip address of the library
							// bogs down after a while -- so there can sometimes be only partial messages
							// and there can be multiple messages per read
							// so we build up the message until we can parse it successfully
							// then leftovers carry over to the next message; or we couldn't read a full
							// message so carry back over waiting for the next nessage

							if (carryover)
							{
								leftovers = assembled;	// use the previous chars
								carryover = false;
							}
							else
								leftovers = "";	// there was no previous unused char

							// convert bytes to string
							string strRead = System.Text.Encoding.ASCII.GetString(bytes,0,bytesRead);
							if (!strRead.EndsWith("</XML>"))
							{
								// a previous message wasn't finished, so keep the chars for the next one
								carryover = true;
								int to = strRead.LastIndexOf("</XML>");
								if (to < 0)
								{
									// we couldn't find a full message here
									// save it for the next one
									// this assumes an XML tag can't be split over 2 messages - yikes
									assembled = leftovers + strRead;
									continue; // wait for another read before processing
								}
								leftovers += strRead.Substring(0,to+6);
								assembled = strRead.Substring(to+6); //skip the />\r\n
							}
							else 
								leftovers += strRead;	// complete message

							// 2013-06 monitor TCP slowed and messages got split, lost or corrupted			

							// divide leftovers into <XML>..</XML> bunches

							int numXML = 0;
							int nextXML = 0;
							int[] starts = new int[5000];
							while (true)
							{
								starts[numXML] = leftovers.IndexOf("<?xml",nextXML);
								if (starts[numXML] < 0) break;
								nextXML = starts[numXML] + 1;
								numXML++;
							}
							string s;
							for (int i = 0; i < numXML; i++)
							{
								// s is the XML string we work with from here
								if (i == numXML-1)
								{
									// end of string - point to end
									s = leftovers.Substring(starts[i]);
								}
								else
								{
									int l = starts[i+1] - starts[i];
									s = leftovers.Substring(starts[i],l);
								}
								
								nDocs++;
								if (nDocs % 100 == 0)
									log.Write("Parsing Document {0}, Connection {1}: \r\n{2}",nDocs,handle,s);  

								// parse the message as XML
								xd = new XmlDocument();
								xd.LoadXml(s);  // this takes about 0.2 mS (5 per mS), will ignore extra on end

								if (ProcessDocument(xd))
								{
									dropped = true;
									break;
								}
							} //for
							
						} // lock(this)
						if (dropped)
							break;
					}
				}
				catch (Exception e)
				{
					log.Write("Exception in Connection Thread: {0}",e.ToString());
					if (xd != null)
						log.Write(xd.OuterXml);
				}
				Thread.Sleep(500);
			}

			log.Write("Connection {0} dropped out of loop", handle);

			lock(ms)
			{
				ms.connected[handle] = false;
				ms.cService[handle] = "";
				ns.Close();
				client.Close();
				client  = null;
				ns = null;
			}
			log.Write("Connection {0} Ended", handle);

			if (nfs != null)
			{
				nfs.StopStreaming();
				nfs = null;
			}
		}

		internal bool ProcessDocument(XmlDocument xd)
		{
			string o = xd.OuterXml;
			ms.cService[handle] = GetValue(xd,"Service");
			string llev = GetValue(xd,"LogLevel");
			if (llev != null)
				ms.cLevel[handle] = Convert.ToInt32(llev);
			if (ms.cService[handle] == "S") 
			{
				//status
				string login = GetValue(xd,"Login");
				string password = GetValue(xd,"Password");
				if (login != log.serverLogin || password != log.serverPassword)
				{
					ms.cService[handle] = "";
					log.Write("Invalid Login or Password");
					return true; //should drop the connection
				}

				loggedIn = true;
				log.ConfirmLogin(handle);
				DateTime dt = new System.DateTime(2000,1,1);
				log.StatusSendAll(handle,dt);
			}

			if (ms.cService[handle] == "M")
			{
				//monitor server login
				string login = GetValue(xd,"Login");
				string password = GetValue(xd,"Password");
				if (login != log.serverLogin || password != log.serverPassword)
				{
					ms.cService[handle] = "";
					log.Write("Invalid Login or Password");
					return true; //should drop the connection
				}
				else 
				{
					loggedIn = true;
					log.Write("Monitor Login Accepted!");
					return false;
				}
			}

			if (!loggedIn)
			{
				log.Write("Service {0} refused: not logged in", ms.cService[handle]);
				ms.cService[handle] = "";
				return true; //should drop the connection
			}

			if (ms.cService[handle] == "R") 
			{
				string lastr = GetValue(xd,"LastRefresh");
				if (lastr == null)
					lastr = System.DateTime.Now.ToString();
				if ((lastr).Length == 0)
					lastr = System.DateTime.Now.ToString();
				DateTime dt = Convert.ToDateTime(lastr);
				log.StatusSendAll(handle,dt);
			}


			if (ms.cService[handle] == "T")
			{
				string sPort = GetValue(xd,"Port");
				string sPhone = GetValue(xd,"PhoneNumber");
				string sOutID = GetValue(xd,"OutboundCallerId");
				int sCallProg = Int32.Parse(GetValue(xd,"CallProgress"));
				bool sFax = Boolean.Parse(GetValue(xd,"SendFax"));
				string sFaxFile = GetValue(xd,"SendFaxFile");
				log.Write("Received Test Dial for Port {0} - PhoneNumber {1} - OutboundCallerId {2} - Call Progress {3} - Fax Status {4} - Fax File {5}",
					sPort, sPhone, sOutID, sCallProg, sFax, sFaxFile);

				TestDialInfo ti = new TestDialInfo();
				ti.PhoneNumber = sPhone;
				ti.OutboundCallerId = sOutID;
				ti.CallProgress = sCallProg;
				ti.SendFax = sFax;
				ti.SendFaxFile = sFaxFile;

				int h = Engine.gCfg.eng.GetOutboundHandleForSpecificPort(Convert.ToInt32(sPort));	// could be totally free, like if ports in use were just freed
				log.Write("Got Handle {0}",h);
				if (h < 0)
				{
					log.StatusSendMessage(handle,"Sorry. Test Dial Failed.  The system could not get a handle to the port!");
					return false;
				}
				Engine.gCfg.eng.StartOutboundCall(h,"CTIUtility.DLL", "OutboundCall", "CTIUtility.CTIUtility", ti);
				log.StatusSendMessage(handle,String.Format("Test Dial Issued for port {0}!",sPort));
			}
			
			if (ms.cService[handle] == "L") 
			{
				string sPort = GetValue(xd,"Port");
				string sPhone = GetValue(xd,"PhoneNumber");

				log.Write("Received Line Tap for Port {0} - PhoneNumber {1} - Total Ports {2}",sPort, sPhone, Engine.gCfg.numPorts);
				int h = Engine.gCfg.eng.GetOutboundHandle();
				log.Write("Got Handle {0}",h);
				if (h >= 0)
					Engine.gCfg.eng.StartOutboundCall(h,"CTIUtility.DLL", "LineTap","CTIUtility.CTIUtility",o);
				else 
					return false;
			}

			if (ms.cService[handle] == "E") 
			{
				string sPort = GetValue(xd,"Port");
				int iPort=Convert.ToInt32(sPort);

				log.Write("Received Line Record for Port {0}", sPort);

				ChannelData g = Engine.gCfg.eng.GetChannelDataForSpecificPort(iPort);
				if (g == null)
				{
					log.Write("Unable To Find ChannelData For Requested Tap Port: {0}",iPort);
					log.StatusSendMessage(handle, String.Format("Unable To Find ChannelData For Requested Tap Port: {0}",iPort));
					return false;
				}
					
				lock(g.syncVar)
				{
					if (g.isRecording)
					{
						log.Write("Port {0} is already being recorded!", sPort);
						log.StatusSendMessage(handle, String.Format("Port {0} is already being recorded!",sPort));
						return false;
					}
					else
					{
						g.isRecording = true;
						g.recordedByPort = -2; // A temp value - Until GetOutboundHandle determines the Port number

					}
				}


				int h = -1;
				h = Engine.gCfg.eng.GetOutboundHandle();
				log.Write("GetOutboundHandle Returned {0}",h);
				
				if (h < 0) // if we couldn't get an outbound handle
				{
					log.Write("No Outbound Ports Available! Queueing Request...");
					log.StatusSendMessage(handle,"No Outbound Ports Available! Queueing Request...");
					lock (Engine.gCfg.eng.RecordingQueue)
					{
						Engine.gCfg.eng.RecordingQueue.Enqueue(o);
					}
					lock(g.syncVar)
					{
						g.recordedByPort = -1;	// A flag value to mark it as Queued so that someone could come back and cancel the Queued request.
					}
					return false;
				}
			
				if ( Engine.gCfg.channelData[h].isRecording || Engine.gCfg.channelData[h].port == iPort)
				{
					// Cancel the outbound request since we haven't actually launched the thread
					Engine.gCfg.eng.CancelOutboundCall(h);

					// Queue the request
					log.Write("Record Request Was Queued...");
					log.StatusSendMessage(handle,"Record Request Was Queued...");
					lock (Engine.gCfg.eng.RecordingQueue)
					{
						Engine.gCfg.eng.RecordingQueue.Enqueue(o);
					}
					lock(g.syncVar)
					{
						g.recordedByPort = -1;	// A flag value to mark it as Queued so that someone could come back and cancel the Queued request.
					}

					return false;
				}

				lock(g.syncVar)
				{
					g.recordedByPort = Engine.gCfg.channelData[h].port;
				}
				log.StatusSendMessage(handle,"Line Record Launched!");
				Engine.gCfg.eng.StartOutboundCall(h,"CTIUtility.DLL", "LineRecord","CTIUtility.CTIUtility",o);
			}

			if (ms.cService[handle] == "F") 
			{
				string sPort = GetValue(xd,"Port");
				int iPort=Convert.ToInt32(sPort);
				log.Write("Received Line Record Stop for Port {0}", sPort);

				ChannelData g = Engine.gCfg.eng.GetChannelDataForSpecificPort(iPort);
				if (g == null)
				{
					log.StatusSendMessage(handle,"Can't Locate ChannelData For Port " + sPort.ToString());
					log.Write("Can't Locate ChannelData For Port " + sPort.ToString());
					return false;
				}

				lock(g.syncVar)
				{
					if (!g.isRecording)
					{
						log.Write("Port {0} was not being recorded!", sPort);
						log.StatusSendMessage(handle, String.Format("Port {0} was not being recorded!",sPort));
						return false;
					}

					if (g.recordedByPort == -2)	// A temp state to indicate GetOutoundHandle has been called and we don't know the port at this point but it will be assigned soon.
					{
						log.Write("Port {0} record request can't be cancelled at this moment.  Try again in a few seconds.", sPort);
						log.StatusSendMessage(handle, String.Format("Port {0} record request can't be cancelled at this moment.  Try again in a few seconds.",sPort));
						return false;
					}
					else if (g.recordedByPort == -1)	// Queued it... Cancel all matching commands from the queue.
					{
						bool bRemoved=false;
						lock (Engine.gCfg.eng.RecordingQueue)
						{
							string szQueued=null;
							while (Engine.gCfg.eng.RecordingQueue.Count > 0)
							{
								if ( (szQueued != null) && szQueued.Equals( (string)Engine.gCfg.eng.RecordingQueue.Peek() ) )
									break;
								
								// Get the object from the queue
								string szSavedDocument = (string)Engine.gCfg.eng.RecordingQueue.Dequeue();
								// Parse the document
								XmlDocument xmlSavedDocument = new XmlDocument();
								xmlSavedDocument.LoadXml(szSavedDocument);
								// Determine what port the document referes to
								string szSavedDocPort = GetValue(xmlSavedDocument,"Port");
								int iSavedDocPort=Int32.Parse(szSavedDocPort);
								if (iSavedDocPort == iPort)
								{
									log.Write("Port {0} record request cancelled.", sPort);
									log.StatusSendMessage(handle,String.Format("Port {0} record request cancelled.",sPort));
									bRemoved = true;
									g.isRecording = false;
									g.recordedByPort = 0;
								}
								else
								{
									Engine.gCfg.eng.RecordingQueue.Enqueue(szSavedDocument);
									if (szQueued == null)
										szQueued = szSavedDocument;
								}
							}
						}

						if (!bRemoved)
						{
							log.Write("Port {0} record request can't be cancelled at this moment.  Try again in a few seconds.", sPort);
							log.StatusSendMessage(handle, String.Format("Port {0} record request can't be cancelled at this moment.  Try again in a few seconds.",sPort));
						}

						return false;
					}
					else
					{
						Engine.gCfg.eng.IssueStopChannel(g.recordedByPort);

						log.StatusSendMessage(handle,"Line Record Is Being Stopped for port " + sPort.ToString());
						log.Write("Line Record Is Being Stopped for port " + sPort.ToString());

					}
				} // lock(g.syncVar)
			
			}

			if (ms.cService[handle] == "B") 	// Busy Out port
			{
				try
				{
					string sPort = GetValue(xd,"Port");
					int iPort=Convert.ToInt32(sPort);
					log.Write("Received Busy Out Port Request for port {0}.", sPort);

					ChannelData g = Engine.gCfg.eng.GetChannelDataForSpecificPort(iPort);
					if (g == null)
					{
						log.StatusSendMessage(handle,"Can't Locate ChannelData For Port " + sPort.ToString());
						log.Write("Can't Locate ChannelData For Port " + sPort.ToString());
						return false;
					}

					lock(g.syncVar)
					{
						if (g.busyOutStatus > 0)
						{
							log.StatusSendMessage(handle,"Pending BusyOut Commands Are Already Pending For the Port.");
						}
						else
						{
							g.busyOutStatus |= 1;	// Set the flag
							g.threadEvent.Set();	// Set the Event to wake up the thread
							log.StatusSendMessage(handle,"BusyOut Command Sent.");
						}
						
						switch(g.busyOutStatus)
						{
							case 0:	// Normal Operation
								log.StatusSetValue(iPort, "BusyOutStatus", "Normal Operation", false);
								break;
							case 1:	// Pending Busy Out
								log.StatusSetValue(iPort, "BusyOutStatus", "Busy Out Pending", false);
								break;
							case 2:	// Busied Out
								log.StatusSetValue(iPort, "BusyOutStatus", "Busied Out", false);
								break;
							case 3:
								log.StatusSetValue(iPort, "BusyOutStatus", "Cancel Busy Out Pending", false);
								break;
							default:	// Mixed State.
								log.StatusSetValue(iPort, "BusyOutStatus", "Busied Out - Mixed Status", false);
								break;
						}

					} // lock(g.syncVar)
				}
				catch(Exception eBusyOut)
				{
					string szEBusyOutMsg=String.Format("Error Processing Busy Out Request: {0}",eBusyOut.Message);
					log.Write(szEBusyOutMsg);
					log.StatusSendMessage(handle, szEBusyOutMsg);
				}
			}

			if (ms.cService[handle] == "A") 	// Cancel Busy Out port
			{
				try
				{
					string sPort = GetValue(xd,"Port");
					int iPort=Convert.ToInt32(sPort);
					log.Write("Received Cancel Busy Out Port Request for port {0}.", sPort);

					ChannelData g = Engine.gCfg.eng.GetChannelDataForSpecificPort(iPort);
					if (g == null)
					{
						log.StatusSendMessage(handle,"Can't Locate ChannelData For Port " + sPort.ToString());
						log.Write("Can't Locate ChannelData For Port " + sPort.ToString());
						return false;
					}

					lock(g.syncVar)
					{
						g.busyOutStatus |= 4;	// Set the flag
						g.threadEvent.Set();	// Set the Event to wake up the thread
						log.StatusSendMessage(handle,"Cancel BusyOut Command Sent.");

						// Any status with the cancel flag (4) set is a pending cancel.
						switch(g.busyOutStatus >= 4 ? 3 : g.busyOutStatus)
						{
							case 0:	// Normal Operation
								log.StatusSetValue(iPort, "BusyOutStatus", "Normal Operation", false);
								break;
							case 1:	// Pending Busy Out
								log.StatusSetValue(iPort, "BusyOutStatus", "Busy Out Pending", false);
								break;
							case 2:	// Busied Out
								log.StatusSetValue(iPort, "BusyOutStatus", "Busied Out", false);
								break;
							case 3:
								log.StatusSetValue(iPort, "BusyOutStatus", "Cancel Busy Out Pending", false);
								break;
							default:	// Mixed State.
								log.StatusSetValue(iPort, "BusyOutStatus", "Busied Out - Mixed Status", false);
								break;
						}
					} // lock(g.syncVar)
				}
				catch(Exception eCancelBusyOut)
				{
					string szEBusyOutMsg=String.Format("Error Processing Cancel Busy Out Request: {0}",eCancelBusyOut.Message);
					log.Write(szEBusyOutMsg);
					log.StatusSendMessage(handle, szEBusyOutMsg);
				}
			}

			if (ms.cService[handle] == "N") 	// Stop Streaming Last Line Record
			{
				try
				{
					log.Write("Received Stop Stream Request.");
					if (nfs != null)
					{
						nfs.StopStreaming();
						nfs = null;
					}
				}
				catch (Exception eStopStream)
				{
					string szStopStreamMsg=String.Format("Error Processing Stop Stream Request: {0}",eStopStream.Message);
					log.Write(szStopStreamMsg);
					log.StatusSendMessage(handle, szStopStreamMsg);
				}
			}

			if (ms.cService[handle] == "Z") 	// Stream Last Line Record
			{
				string sport = GetValue(xd,"Port");
				int port = Convert.ToInt32(sport);
				try
				{
					log.Write("Received Line Record Stream Request for Port {0}", sport);
					if (nfs != null)
					{
						nfs.StopStreaming();
						nfs = null;
					}
					nfs = new NetworkFileStreamer(log, port, handle);
					nfs.StartStreaming();
				}
				catch (Exception e)
				{
					string sStreamError = String.Format("Error Processing Line Record Stream Request for Port {0}: {1}",sport,e.Message);
					log.Write(sStreamError);
					log.StatusSendMessage(handle, sStreamError);
				}
			}

			// As of Version 1.10.1.1
			if (ms.cService[handle] == "C") 	//Clear all existing channels
			{
				for (int i=0; i < Engine.gCfg.numPorts; i++)
				{
					if (Engine.gCfg.channelData != null)
					{
						Engine.gCfg.channelData[i].shutdown = 1;
						Engine.gCfg.channelData[i].threadEvent.Set();
					}
				}
			}
			
			// As of Version 2.9.2.0
			if (ms.cService[handle] == "H") 	//Set Hook
			{
				try
				{
					string sPort = GetValue(xd,"Port");
					int iPort=Convert.ToInt32(sPort);
					log.Write("Received Set Hook request for port {0}.", sPort);
					Engine.gCfg.eng.IssueSetHook(iPort);
					log.StatusSendMessage(handle,"SetHook Command Sent.");
				}
				catch (Exception eSetHook)
				{
					string szESetHookMsg=String.Format("Error Processing SetHook Request: {0}",eSetHook.Message);
					log.Write(szESetHookMsg);
					log.StatusSendMessage(handle, szESetHookMsg);
				}
			}
			
			// As of Version 2.9.6.0
			if (ms.cService[handle] == "U")
			{
				UserQueueData qd = new UserQueueData();
				qd.enterTime = System.DateTime.Now;

				qd.parm1 = "";
				string parms = GetValue(xd,"Parm1");
				if (parms != null) qd.parm1 = parms;

				qd.parm2 = "";
				parms = GetValue(xd,"Parm2");
				if (parms != null) qd.parm2 = parms;

				qd.parm3 = "";
				parms = GetValue(xd,"Parm3");
				if (parms != null) qd.parm3 = parms;

				qd.parm4 = "";
				parms = GetValue(xd,"Parm4");
				if (parms != null) qd.parm4 = parms;

				qd.parm5 = "";
				parms = GetValue(xd,"Parm5");
				if (parms != null) qd.parm5 = parms;

				if (Engine.gCfg.dispatchUserQueue != null)
				{
					Engine.gCfg.dispatchUserQueue.Enqueue(qd);
					log.Write("User Command entered into Queue - {0} {1} {2} {3} {4}",qd.parm1,qd.parm2,qd.parm3,qd.parm4,qd.parm5);
				}
				else
				{
					log.Write("User Command IGNORED Queue not created in dispatch thread - {0} {1} {2} {3} {4}",qd.parm1,qd.parm2,qd.parm3,qd.parm4,qd.parm5);
				}

			}

			return false;
		}

		public string GetValue(XmlDocument xd, string name)
		{
			XmlNodeList nl = xd.GetElementsByTagName(name);
			if (nl.Count == 0) //if we can't find the element type
			{
				if (log != null)
					log.Write("Could not find XML tag: {0}",name);
				return null;
			}

			XmlNode n = nl.Item(0).FirstChild;
			if (n == null)
				return "";
			return n.Value;
		}
	}

	public class NetworkFileStreamer
	{
		private CTI32BaseLibrary.FileStreamer m_FileStreamer = new CTI32BaseLibrary.FileStreamer(8192);
		private Log log;
		private int m_Port;
		private int m_Handle;

		public NetworkFileStreamer( Log pLog, int port, int handle )
		{
			log = pLog;
			m_Port = port;
			m_Handle = handle;

			m_FileStreamer.StreamEvent +=new CTI32BaseLibrary.StreamEvent(m_FileStreamer_StreamEvent);
			m_FileStreamer.StreamEndOfDataEvent +=new CTI32BaseLibrary.StreamEndOfDataEvent(m_FileStreamer_StreamEndOfDataEvent);
			m_FileStreamer.StreamStopped +=new CTI32BaseLibrary.StreamStopped(m_FileStreamer_StreamStopped);
		}

		private void m_FileStreamer_StreamStopped()
		{
			log.StatusSendMessage(m_Handle,"Requested Streaming Has Stopped for port " + m_Port.ToString());
			log.Write("Requested Streaming Has Stopped for port " + m_Port.ToString());
		}

		private void m_FileStreamer_StreamEndOfDataEvent(CTI32BaseLibrary.StreamEndOfDataEventArgs seodea)
		{
			ChannelData g = Engine.gCfg.eng.GetChannelDataForSpecificPort(m_Port);
			if (g == null)
			{
				log.Write( "Cant Locate ChannelData For Port " + m_Port.ToString() + "   Cancelling Stream!" );
				return;
			}

			// Stream only while still recording
			if (g.isRecording)
				seodea.ContinueStreaming = true;
			else
			{
				log.Write( "StreamEndOfDataEvent for port " + m_Port.ToString() + "   Engine reports done recording." );
				log.PortStreamingDone(m_Handle, m_Port);
			}
		}

		private void m_FileStreamer_StreamEvent(CTI32BaseLibrary.StreamEventArgs sea)
		{
			try	{
				log.PortStreamData(m_Handle, m_Port, sea.DataBlock, (int)sea.ByteCount);
			}
			catch (Exception e)	{
				string msg = string.Format("Exception Caught in Stream Event: " + e.Message);
				log.Write(msg);
				m_FileStreamer.StopStreamingNoWait();
			}
		}

		public void StartStreaming()
		{
			// Start Streaming
			string cfgDir = Engine.GetMyDllWorkingDirectory(Assembly.GetExecutingAssembly().CodeBase);
			string strRecordingsPath = Path.Combine(cfgDir, "StoredRecordings", String.Format("LineRecording.{0}.WAV",m_Port));
			m_FileStreamer.SetFileName(strRecordingsPath);
			
			m_FileStreamer.StartStreaming(0);
			log.Write("Started Streaming For File: " + strRecordingsPath);
		}

		public void StopStreaming()
		{
			// Stop Streaming.
			m_FileStreamer.StopStreaming();
			log.Write("Stopped Streaming.");
		}
	}
}
