using System;
using System.Runtime.InteropServices;

namespace CTI32NetLib
{
    public partial class cti
    {
        /// <summary>Call progress modes for Dial on a SIP channel: none (returns at once), on the dial, and on ringback.</summary>
        public const int CT_CPNONE = 0;
        public const int CT_CPDIAL = 1;
        public const int CT_CPRXR = 2;

        /// <summary>Dial modes, passed as Dial's call progress: a synchronous dial on the line device waits for the outcome.</summary>
        public enum DialMode
        {
            SyncLineDev = CT_CPDIAL,
        }

        /// <summary>Whether call progress analysis (human or machine) applies to a dial.</summary>
        public enum CallProgressAnalysis
        {
            Off = 0,
            On = 1,
        }

        /// <summary>
        /// Thrown by a wrapper whose call failed, when throwExceptions is set. The message names
        /// the function.
        /// </summary>
        public class CTIException : Exception
        {
            public CTIException(string message) : base(message) { }
        }

        /// <summary>
        /// Thrown by a wrapper whose operation ended because the caller hung up, when throwHangUp
        /// is set. The message names the function.
        /// </summary>
        public class HangupException : Exception
        {
            public HangupException(string message) : base(message) { }
        }

        /// <summary>
        /// The device's call progress analysis parameters, passed by reference to CTIGetCap and
        /// CTISetCapOverride. Fields are set by name through reflection.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DxCap
        {
            public ushort ca_nbrdna, ca_stdely, ca_cnosig, ca_lcdly, ca_lcdly1, ca_hedge, ca_cnosil;
            public ushort ca_lo1tola, ca_lo1tolb, ca_lo2tola, ca_lo2tolb, ca_hi1tola, ca_hi1tolb;
            public ushort ca_lo1bmax, ca_lo2bmax, ca_hi1bmax, ca_nsbusy, ca_logltch, ca_higltch;
            public ushort ca_lo1rmax, ca_lo2rmin, ca_intflg, ca_intfltr, rfu1, rfu2, rfu3, rfu4;
            public ushort ca_hisiz, ca_alowmax, ca_blowmax, ca_nbrbeg, ca_hi1ceil, ca_lo1ceil;
            public ushort ca_lowerfrq, ca_upperfrq, ca_timefrq, ca_rejctfrq, ca_maxansr, ca_ansrdgl;
            public ushort ca_mxtimefrq, ca_lower2frq, ca_upper2frq, ca_time2frq, ca_mxtime2frq;
            public ushort ca_lower3frq, ca_upper3frq, ca_time3frq, ca_mxtime3frq;
            public ushort ca_dtn_pres, ca_dtn_npres, ca_dtn_deboff;
            public ushort ca_pamd_failtime, ca_pamd_minring, ca_pamd_spdval, ca_pamd_qtemp;
            public ushort ca_noanswer, ca_maxintering;
        }
    }
}
