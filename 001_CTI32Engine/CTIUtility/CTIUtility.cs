using System;
using System.IO;
using System.Threading;
using System.Xml;
using CTI32Engine;
using CTI32NetLib;

namespace CTIUtility
{
	/// <summary>
	/// The engine's own handler library for the monitor's test dial (T), line tap (L) and line
	/// record (E) commands. Each method runs on the line the engine reserved for it, with that
	/// line's ChannelData.
	/// </summary>
	public class CTIUtility
	{
		/// <summary>
		/// Dials the TestDialInfo's number with its caller id and call progress, sends its fax
		/// file when SendFax is set, and hangs up.
		/// </summary>
		public void OutboundCall(ChannelData cd)
		{
			TestDialInfo ti = (TestDialInfo)cd.userData;
			cti.DialResult result = Dial(cd, ti.PhoneNumber, ti.CallProgress, ti.OutboundCallerId);
			if (Connected(result) && ti.SendFax)
			{
				int fax = cti.GetFaxResource(-1, cd.t1dev);
				string csid = "";
				int pages = 0;
				int rc = cti.SendFax(fax, ti.SendFaxFile, "", "", 60, ref csid, ref pages, cd.t1dev, "CTI32 Test Fax");
				cd.log.WritePort(cd.port, "Test fax {0}: RC {1}, {2} pages to {3}", ti.SendFaxFile, rc, pages, csid);
				cti.FreeFaxResource(fax, cd.t1dev);
			}
			cti.SetHook(cd.t1dev, cti.HookState.ONHOOK);
		}

		/// <summary>
		/// Dials the request's PhoneNumber and lets that call listen to the tapped port until it
		/// hangs up.
		/// </summary>
		public void LineTap(ChannelData cd)
		{
			XmlDocument request = new XmlDocument();
			request.LoadXml((string)cd.userData);
			ChannelData tapped = Engine.gCfg.eng.GetChannelDataForSpecificPort(int.Parse(request.GetElementsByTagName("Port")[0].InnerText));
			if (tapped == null || !Connected(Dial(cd, request.GetElementsByTagName("PhoneNumber")[0].InnerText, cti.CT_CPDIAL, "")))
			{
				cti.SetHook(cd.t1dev, cti.HookState.ONHOOK);
				return;
			}
			cti.HalfRoute(cti.RouteEnum.DOROUTE, cd.t1dev, cti.DevType.SC_SIP_NATIVE, cti.GetTimeSlot(tapped.t1dev, cti.DevType.SC_SIP_NATIVE));
			cd.log.WritePort(cd.port, "Tapping port {0}", tapped.port);
			while (cti.IsHangUp(cd.t1dev) == 0 && cd.shutdown == 0)
				Thread.Sleep(500);
			cti.HalfRoute(cti.RouteEnum.UNROUTE, cd.t1dev, cti.DevType.SC_SIP_NATIVE, 0);
			cd.log.WritePort(cd.port, "Tap of port {0} ended", tapped.port);
			cti.SetHook(cd.t1dev, cti.HookState.ONHOOK);
		}

		/// <summary>
		/// Records the tapped port's conversation into StoredRecordings/LineRecording.&lt;port&gt;.WAV
		/// beside the engine (where the monitor's Z command streams it from) until the recording
		/// is stopped, then serves the next record request waiting in the engine's queue.
		/// </summary>
		public void LineRecord(ChannelData cd)
		{
			string requestXml = (string)cd.userData;
			while (requestXml != null)
			{
				XmlDocument request = new XmlDocument();
				request.LoadXml(requestXml);
				ChannelData tapped = Engine.gCfg.eng.GetChannelDataForSpecificPort(int.Parse(request.GetElementsByTagName("Port")[0].InnerText));
				Record(cd, tapped);
				requestXml = null;
				lock (Engine.gCfg.eng.RecordingQueue)
				{
					if (Engine.gCfg.eng.RecordingQueue.Count > 0)
						requestXml = (string)Engine.gCfg.eng.RecordingQueue.Dequeue();
				}
			}
		}

		private void Record(ChannelData cd, ChannelData tapped)
		{
			string dir = Path.Combine(Engine.GetMyDllWorkingDirectory(typeof(Engine).Assembly.CodeBase), "StoredRecordings");
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, string.Format("LineRecording.{0}.WAV", tapped.port));
			lock (tapped.syncVar)
			{
				tapped.recordedByPort = cd.port;
			}
			// The line's voice device listens to the tapped port instead of its own trunk.
			cti.Route(cti.RouteEnum.UNROUTE, cd.chdev, cti.DevType.SC_VOX, cd.t1dev, cti.DevType.SC_SIP_NATIVE);
			cti.HalfRoute(cti.RouteEnum.DOROUTE, cd.chdev, cti.DevType.SC_VOX, cti.GetTimeSlot(tapped.t1dev, cti.DevType.SC_SIP_NATIVE));
			cd.log.WritePort(cd.port, "Recording port {0} into {1}", tapped.port, file);
			int bytes = 0, seconds = 0;
			cti.TermCode rc = cti.TermCode.TM_ERROR;
			try
			{
				rc = cti.RecordConversation(cd.chdev, tapped.chdev, cti.DevType.SC_VOX, tapped.t1dev, cti.DevType.SC_SIP_NATIVE,
					cti.Source.CTI_FILE, cti.VoiceFormat.Wave8Mulaw, file, 0, 0, 0m, 0m, "", 0, 0, "", ref bytes, ref seconds);
			}
			catch (cti.HangupException)
			{
				rc = cti.TermCode.TM_LCOFF;
			}
			finally
			{
				cti.HalfRoute(cti.RouteEnum.UNROUTE, cd.chdev, cti.DevType.SC_VOX, 0);
				cti.Route(cti.RouteEnum.DOROUTE, cd.chdev, cti.DevType.SC_VOX, cd.t1dev, cti.DevType.SC_SIP_NATIVE);
				lock (tapped.syncVar)
				{
					tapped.isRecording = false;
					tapped.recordedByPort = 0;
				}
			}
			cd.log.WritePort(cd.port, "Recording of port {0} ended ({1}): {2} bytes", tapped.port, rc, bytes);
		}

		/// <summary>
		/// Dials on the line's trunk (SIP and ISDN lines) or voice device.
		/// </summary>
		private static cti.DialResult Dial(ChannelData cd, string number, int callProgress, string callerId)
		{
			int dev = cd.lineType == (int)cti.LineType.PRI ? cd.t1dev : cd.chdev;
			cti.DialResult result = cti.Dial(dev, number, callProgress, 60m, callerId);
			cd.log.WritePort(cd.port, "Dialed {0}: {1}", number, result);
			return result;
		}

		private static bool Connected(cti.DialResult result)
		{
			return result == cti.DialResult.CR_CNCT || result == cti.DialResult.CON_CAD || result == cti.DialResult.CON_LPC
				|| result == cti.DialResult.CON_PVD || result == cti.DialResult.CON_PAMD;
		}
	}
}
