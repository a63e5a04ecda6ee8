using System;
using System.IO;
using CTI32Engine;
using CTI32NetLib;

namespace ExampleHandler
{
	/// <summary>
	/// The README's example handler library. The engine runs Inbound for each call a line takes
	/// (DefaultDLL, DefaultType, DefaultMethod in engine.xml) and Outbound for an outbound call
	/// launched with the number to dial as its user data.
	/// </summary>
	public class Handler
	{
		public static DialerStats Stats;

		/// <summary>
		/// Greets the caller, says the call's number, collects an account number (up to six
		/// digits, # ends it), records a message and hangs up.
		/// </summary>
		public void Inbound(ChannelData cd)
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(Engine.gCfg.xmlFile));
			cti.Play(cd.chdev, cti.Source.CTI_FILE, cti.VoiceFormat.Wave8Mulaw, Path.Combine(dir, "welcome.wav"), 0, "", "#", 1, "");
			cti.PlayNumber(cd.chdev, cti.Source.CTI_VAP, cti.VoiceFormat.WAV, "", cd.vapHandle, cd.callNumber.ToString(), "1", "#", 0, "");

			string account = "";
			cti.GetDigits(cd.chdev, 6, 10m, 3m, "#", ref account, 0);
			cd.callDetailUserData = account.TrimEnd('#');
			cd.log.WriteWithStatus(cd.port, "Account: {0}", cd.callDetailUserData);

			Directory.CreateDirectory(Path.Combine(dir, "messages"));
			string message = Path.Combine(dir, "messages", string.Format("message.{0}.wav", cd.callNumber));
			int bytes = 0, seconds = 0;
			cti.Record(cd.chdev, cti.Source.CTI_FILE, cti.VoiceFormat.Wave8Mulaw, message, 0, 0, 30, 2m, "#", 0, 1, "", ref bytes, ref seconds);
			cd.log.WritePort(cd.port, "Message: {0} ({1} bytes)", message, bytes);

			cti.SetHook(cd.t1dev, cti.HookState.ONHOOK);
		}

		/// <summary>
		/// Dials the number in the call's user data and reacts to how it answers.
		/// </summary>
		public void Outbound(ChannelData cd)
		{
			lock (typeof(Handler))
			{
				if (Stats == null)
					Stats = new DialerStats(cd.log);
			}
			Caller caller = new Caller(Engine.gCfg, cd);
			caller.PhoneNumber = (string)cd.userData;
			caller.DialerStats = Stats;
			caller.Go();
		}
	}

	/// <summary>
	/// An outbound call: a greeting when it is answered, a log line when it is not.
	/// </summary>
	public class Caller : DialWorker
	{
		public Caller(ConfigData cfg, ChannelData cd) : base(cfg, cd) { }

		protected override void OnPreDial() { }
		protected override void OnPostDial() { }

		protected override void OnConnect()
		{
			ChannelData.log.WritePort(ChannelData.port, "Connected to {0}", PhoneNumber);
			cti.PlayTTS(ChannelData.chdev, "Hello. This is a reminder of your appointment tomorrow.", "", 0, "");
		}

		protected override void OnHuman() { OnConnect(); }
		protected override void OnMachine() { OnConnect(); }
		protected override void OnFax() { OnNonConnect(); }

		protected override void OnNonConnect()
		{
			ChannelData.log.WritePort(ChannelData.port, "Not connected to {0}: {1}", PhoneNumber, DialResult);
		}

		protected override void OnComplete()
		{
			cti.SetHook(ChannelData.t1dev, cti.HookState.ONHOOK);
		}

		protected override void OnHangup() { }
	}
}
