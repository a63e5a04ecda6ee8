/*
 * Runs a polling loop that takes queued user requests and turns each into calls on the engine,
 * logging each result. Start blocks the calling thread until Stop, called from another thread,
 * sets the shared static flag. Because Start clears that flag on entry, a Stop issued before Start
 * does not end the next run.
 */
using System.Threading;
using CTI32Engine;

namespace TestHandlers
{
	/// <summary>
	/// A dispatch library: runs the commands that the monitor's U service queues (Parm1 the
	/// command, Parm2 and Parm3 its arguments) until its stop method is called.
	/// </summary>
	public class Dispatch
	{
		static volatile bool stopping;

		public void Start(ConfigData cfg)
		{
			stopping = false;
			cfg.log.Write("Dispatch started");
			while (!stopping)
			{
				// An empty queue is polled again after a 100 ms sleep rather than by waiting on a
				// signal.
				if (cfg.dispatchUserQueue.Count == 0)
				{
					Thread.Sleep(100);
					continue;
				}
				UserQueueData q = (UserQueueData)cfg.dispatchUserQueue.Dequeue();
				int h;
				// With no default case, a request whose first parameter matches none of these is
				// dequeued and dropped.
				switch (q.parm1)
				{
					case "launch":
						cfg.log.Write("Dispatch: launch {0} - {1}", q.parm3, cfg.eng.LaunchOutboundCall(q.parm2, "Outbound", "ExampleHandler.Handler", q.parm3));
						break;
					case "port":
						// The second parameter must be an integer port number, since int.Parse is
						// used.
						h = cfg.eng.GetOutboundHandleForSpecificPort(int.Parse(q.parm2));
						cfg.log.Write("Dispatch: handle {0} for port {1}", h, q.parm2);
						// A negative handle means no call is started, though the handle is still
						// logged.
						if (h >= 0)
							cfg.eng.StartOutboundCall(h, q.parm3, "Outbound", "ExampleHandler.Handler", q.parm4);
						break;
					case "cancel":
						// The handle is taken from the first GetOutboundHandle call; the second
						// call's value is only logged.
						h = cfg.eng.GetOutboundHandle(1);
						cfg.log.Write("Dispatch: handle {0} then {1}", h, cfg.eng.GetOutboundHandle(1));
						cfg.eng.CancelOutboundCall(h);
						cfg.log.Write("Dispatch: cancelled, port {0} busy {1}", cfg.channelData[h].port, cfg.eng.GetChannelDataForSpecificPort(cfg.channelData[h].port).busy);
						break;
					case "fax":
						int fax = cfg.eng.GetFaxResource();
						cfg.log.Write("Dispatch: fax resource {0}, then {1}", fax, cfg.eng.GetFaxResource());
						cfg.log.Write("Dispatch: fax resource freed {0}", cfg.eng.FreeFaxResource(fax));
						break;
				}
			}
			cfg.log.Write("Dispatch ended");
		}

		public void Stop(ConfigData cfg)
		{
			cfg.log.Write("Dispatch stop method");
			stopping = true;
		}
	}
}
