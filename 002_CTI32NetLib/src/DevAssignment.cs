/*
 * Tracks digit collection and stop state for one port. DigitReceived, ChannelStopped and the
 * term-digit setters lock the object, update DigitBuffer and TermCode, and then set
 * TerminationEvent so whoever waits on it can read why collection ended. The Qos methods pass
 * alarm on/off changes for this Dev and PortId to the IpMediaServer.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Threading;

namespace CTI32NetLib
{
    class DevAssignment
    {
        public int Dev;
        public IpMediaServer IpMediaServer;
        public int PortId;
        public cti.TermCode TermCode;
        public bool KeepTerminatingDigit;
        private long LastDigitEvent;
        /// <summary>
        /// This is an AutoResetEvent. Each Set releases one wait and then resets. A Set made when
        /// nothing is waiting stays signalled until the next wait.
        /// </summary>
        public AutoResetEvent TerminationEvent = new AutoResetEvent(false);
        public string DigitBuffer = "";
        /// <summary>
        /// -1 means there is no digit-count limit, and DigitReceived checks for it before it
        /// compares the buffer length.
        /// </summary>
        private int MaxDigits = -1;
        public string TermDigits = "";

        public DevAssignment()
        {
            IpMediaServer.QueryPerformanceCounter(out LastDigitEvent);
        }
        public void SetMaxDigits(int maxDigits)
        {
            lock (this)
            {
                this.MaxDigits = maxDigits;
            }
        }
        public void SetTermDigits(string termDigits)
        {
            lock (this)
            {
                // A term string that contains "any" or "@", in any case, makes every DTMF key a
                // terminator, limits collection to one digit and keeps that digit. Otherwise the
                // string is stored as given, MaxDigits is left alone, and a "+" in the string
                // keeps the terminating digit.
                if (termDigits.ToLower().Contains("any") ||
                    termDigits.ToLower().Contains("@"))
                {
                    // This sets them all.
                    this.TermDigits = "0123456789#*";
                    this.MaxDigits = 1;
                    KeepTerminatingDigit = true;
                }
                else
                {
                    this.TermDigits = termDigits;
                    KeepTerminatingDigit = termDigits.Contains("+");
                }
            }
        }
        /// <summary>
        /// The digit is appended before the checks, so a terminating digit stays in DigitBuffer.
        /// The term-digit test wins over the length limit. Example: with TermDigits "#" and
        /// MaxDigits 4, the digits 1, 2, # end with TM_DIGIT and the buffer "12#".
        /// </summary>
        public void DigitReceived(string digit)
        {
            lock (this)
            {
                DigitBuffer += digit;
                if (this.TermDigits.Contains(digit))
                {
                    this.TermCode = cti.TermCode.TM_DIGIT;
                    IpMediaServer.QueryPerformanceCounter(out LastDigitEvent);
                    this.TerminationEvent.Set();
                }
                else if (this.MaxDigits != -1 && this.DigitBuffer.Length >= this.MaxDigits)
                {
                    // This branch runs only for a non-term digit. Example: with MaxDigits 3, the
                    // digits 1, 2, 3 end with TM_MAXDTMF.
                    this.TermCode = cti.TermCode.TM_MAXDTMF;
                    IpMediaServer.QueryPerformanceCounter(out LastDigitEvent);
                    this.TerminationEvent.Set();
                }
            }
        }
        public void ChannelStopped(string reason)
        {
            lock (this)
            {
                // A reason other than "eod" or "error" leaves TermCode as it was, but termination
                // is still signalled.
                switch (reason.ToLower())
                {
                    case "eod":
                        this.TermCode = cti.TermCode.TM_EOD;
                        break;
                    case "error":
                        this.TermCode = cti.TermCode.TM_ERROR;
                        break;
                }
                this.TerminationEvent.Set();
            }
        }
        /// <summary>
        /// The three Qos methods differ only in the alarm number. A state of exactly "On"
        /// (case-sensitive) raises the alarm, and any other state clears it.
        /// </summary>
        public void QosRtpTimeout(string state)
        {
            cti.LogMessage("DevAssignment::QosRtpTimeout() New State: " + state);
            int alarm = 6;              // RTP timeout
            int alarmBitMask = 0;       // Cleared
            if (state == "On")
                alarmBitMask = 1;       // Alarmed

            this.IpMediaServer.PerformQosAlarm(this.Dev, this.PortId, alarm, alarmBitMask);
        }
        public void QosLostPackets(string state)
        {
            cti.LogMessage("DevAssignment::QosLostPackets() New State: " + state);
            int alarm = 2;              // Lost packets
            int alarmBitMask = 0;       // Cleared
            if (state == "On")
                alarmBitMask = 1;       // Alarmed

            this.IpMediaServer.PerformQosAlarm(this.Dev, this.PortId, alarm, alarmBitMask);
        }
        public void QosJitter(string state)
        {
            cti.LogMessage("DevAssignment::QosJitter() New State: " + state);
            int alarm = 3;              // Jitter
            int alarmBitMask = 0;       // Cleared
            if (state == "On")
                alarmBitMask = 1;       // Alarmed
            
            this.IpMediaServer.PerformQosAlarm(this.Dev, this.PortId, alarm, alarmBitMask);
        }

        /// <summary>
        /// Only the buffer is reset. TermCode and TerminationEvent keep their current state.
        /// </summary>
        public void ClearDigitBuffer()
        {
            lock (this)
            {
                this.DigitBuffer = "";
            }
        }
    }
}
