// Stand-in for the HmpElements.Interface message classes: the requests, replies and events that
// CTI32NetLib exchanges with the call and media server. Only the members the library reads or
// writes are here; they use CTI32NetLib's own enums, so this file compiles into that assembly.
using System;
using System.Collections.Generic;
using CTI32NetLib;

namespace HmpElements.Interface
{
    public enum CallProgress { CT_CPNONE, CT_CPDIAL, CT_CPRXR, DspCallProgressNone, DspCallProgressDXX, DspCallProgressRXX }

    public enum HmpSipState
    {
        HmpSipNull, HmpSipCalling, HmpSipIncoming, HmpSipTrying, HmpSipEarly, HmpSipRinging, HmpSipProceeding,
        HmpSipConfirmed, HmpSipCancelled, HmpSipDisconnected, HmpSipFailed, HmpSipAnswered, HmpSipConnected
    }

    /// <summary>SIP response codes; ChannelResource turns a name into cause text by dropping the underscores.</summary>
    public enum SipCode
    {
        _200_OK = 200, _404_Not_Found = 404, _408_Request_Timeout = 408, _480_Temporarily_Unavailable = 480,
        _486_Busy_Here = 486, _487_Request_Terminated = 487, _500_Server_Internal_Error = 500,
        _503_Service_Unavailable = 503, _603_Decline = 603
    }

    public enum BargeInMode { BargeInNone, UponRecognition, UponVad, UponRecognitionRequiresVad }

    public enum FaxEventType { FaxCompletedNormally, FaxCompletedOnHangup, FaxPageBreak, FaxError }

    public enum FaxMessageCode { T30_NULL, T30_PIN, T30_EOP, T30_MPS, T30_EOM, T30_PRI_EOP, T30_PRI_MPS, T30_PRI_EOM, T30_MCF, T30_RTN, T30_PIP }

    public enum FaxErrorCode
    {
        FM_Complete, FM_ProtoerrTTCSent, FM_ReceiveCSInvalid, FM_ReceiveCSTimeout, FM_ReceiveCSTooManyRetries,
        FM_ReceiveNoPage, FM_ReceivePageInvalid, FM_ReceivePageTruncated, FM_ReceiveTooManyRetryAttempts,
        FM_RxAbortedByUser, FM_RxAbortPRI_RTN, FM_RxAbormal, FM_RxInvalidMessageTypeReceived, FM_RxMPS_NoNMF_Error,
        FM_RxMPS_Error, FM_RxNoCompatibility, FM_RxNoDIS_DTC_DSR, FM_RxPageError, FM_RxPage_And_PRI_Error,
        FM_RxPage_And_Session_Error, FM_RxPartial, FM_RxUserRejection, FM_TxNoDIS_DTC_DSR, FM_TxNoDCS_CSI_Received,
        FM_TFFd_PageNotFound, FM_TFFd_ZeroByteFile, FM_TransmitATI, FM_TransmitCLS_ProtoError, FM_TransmitCLS_Rejected,
        FM_TransmitMPS_EOPError, FM_TransmitMPS_ProtoError, FM_TransmitMPS_RTN_CFR, FM_TransmitMPS_RTP_CFR,
        FM_TransmitMPS_RTX_ProtoError, FM_TransmitMPS_Timeout1, FM_TxMPS_Timeout2, FM_TransmitPartialPage,
        FM_TransmitPartialPageBadMCF, FM_TransmitPartialPageCTC_FTT_CFR, FM_TransmitPartialPageRTN,
        FM_TransmitPartialPageRTP, FM_Cancelled
    }

    public class Message { }

    /// <summary>A request or event that names one device by its handle.</summary>
    public class MHandleMessage : Message { public int Handle; }

    public class HmpUri
    {
        public string DisplayName, User, Password, Host;
        public int Port;
    }

    // Generic
    public class MOkReply : Message { public int Ok; }
    public class MConnectReply : Message { }
    public class MDisconnectedEvent : Message { }
    public class MGetPortCount : Message { public string PortType; }
    public class MPortCount : Message { public int PortCount; }
    public class MSetOption : MHandleMessage { public string Option; public int IntValue; public string StringValue; }
    public class MRouteInvoke : Message { public int Handle1, Handle2; public bool RouteFull; }
    public class MUnrouteInvoke : Message { public int[] Handles; }
    public class MConferenceAction : MHandleMessage
    {
        public string Action;
        public int ConferenceId;
        public cti.ConfAttrib ConfAttributes;
        public cti.ConfChanAttr ConfChanAttributes;
    }
    public class MConferenceReply : Message { public int Result; public int[] Devs; }
    public class MTransactionalOptionsInvoke : Message
    {
        public HmpUri SourceUri, DestinationUri;
        public string AcceptHeaderValue;
        public int TransactionalHandle;
    }
    public class MTransactionalOptionsReply : Message
    {
        public int TransactionalHandle, SipStatusCode;
        public string[] ResponseHeaders, ResponseSdp;
    }

    // Fax
    public class MFaxAction : Message
    {
        public string Action, Parm, Csid, Cover, HeaderText;
        public int FaxHandle, DeviceHandle, ParmInt;
        public string[] Filenames;
    }
    public class MFaxReply : Message { public int Result, InternalHandle; public string DeviceName; public bool Busy; }
    public class FaxEventStats
    {
        public int Encoding, Width, YRresolution, ErrorCorrectingMode, ErrorCorrectingModeRetries, BitRate, ImageSize;
        public int PagesReceived, PagesTransmitted;
        public FaxMessageCode FaxMessageCode;
        public FaxErrorCode FaxErrorCode;
        public string RxSenderIdent, TxSenderIdent;
    }
    public class MFaxEvent : Message { public int FaxHandle; public FaxEventType FaxEventType; public FaxEventStats FaxEventStats; }

    // DSP (voice devices)
    public class MDspOpenInvoke : Message { public string ClientDeviceName; public int ClientHandle; }
    public class MDspOpenReply : Message { public int HmpElementsHandle; }
    public class MDspEventInvoke : MHandleMessage
    {
        public string DspEventType;
        public cti.TermCode DspTerminationCode;
        public string DigitBuffer, SpeechRecognitionRecognizedWord;
        public int SpeechRecognitionScore;
    }
    public class MDspDigitEventInvoke : MHandleMessage { public string DigitBuffer; }
    public class MDspPlayInvoke : MHandleMessage
    {
        public DataFormat DataFormat;
        public Codec Codec;
        public string Filename, TerminationDigits;
        public byte[] Buffer;
        public bool ClearDigitBuffer, FileIsStreaming;
    }
    public class MDspPlayVapInvoke : MHandleMessage
    {
        public DataFormat DataFormat;
        public Codec Codec;
        public string Filename, TerminationDigits;
        public int[] Indices;
        public bool ClearDigitBuffer;
    }
    public class MDspRecordInvoke : MHandleMessage
    {
        public DataFormat DataFormat;
        public Codec Codec;
        public string Filename, TerminationDigits;
        public int MaximumTimeMs, MaximumSilenceMs;
        public bool ClearDigitBuffer, Beep;
    }
    public class MDspRecordConversationInvoke : MDspRecordInvoke { public int Device1, Device2; }
    public class MDspGetDigitsInvoke : MHandleMessage
    {
        public int MaximumDigits, MaximumTimeMs, InterDigitTimeoutMs;
        public bool ClearDigitBuffer, InterDigitTimeoutStartsAfterFirstDigit;
        public string TerminationDigits;
    }
    public class MDspGetSilenceInvoke : MHandleMessage { public int MaximumSilenceMs, MaximumTimeMs; }
    public class MDspDialInvoke : MHandleMessage { public string DialString; public CallProgress CallProgress; public int MaximumTimeMs; }
    public class MDspPlayToneInvoke : MHandleMessage { public int Frequency1, Frequency2, Amplitude1, Amplitude2, DurationMs; }
    public class MDspSetToneInvoke : MHandleMessage { public string ToneId; public int Frequency1, Frequency2, DebounceOn, DebounceOff; }
    public class MDspSpeechRecognitionStartInvoke : MHandleMessage
    {
        public string GrammarFile, ComfortNoiseFilename;
        public BargeInMode BargeInMode;
        public int ComfortNoiseDelayMs, EndOfSpeechDelayMs;
    }
    public class MDspSpeechRecognitionWaitForResultInvoke : MHandleMessage { public int MaximumTimeMs; }
    public class MDspEnableDigitEventsInvoke : MHandleMessage { public bool Value; }
    public class MDspSetCallProgressTemplateInvoke : MHandleMessage { public string TemplateName; public Dictionary<string, string> Overrides; }
    public class MDspBeepDetectionStartInvoke : MHandleMessage
    {
        public float FrequencyRangeLowHz, FrequencyRangeHighHz, PercentOfEnergy, MinimumRequiredDb;
        public int TimeOnToTriggerMs, MaximumTimeMs, DebouncerOn, DebouncerOff;
        public float ToneOnEnergyDeviationDb, ToneOnFrequencyDeviation;
        public int ShortToneMs, ShortToneSilenceTriggerMs;
        public string MetaData;
    }
    public class MDspBeepDetectionStopInvoke : MHandleMessage { }
    public class MDspBeepDetectionRestartInvoke : MHandleMessage { }
    public class MDspStopInvoke : MHandleMessage { }
    public class MDspClearDigitBufferInvoke : MHandleMessage { }
    public class MDspDigitBufferCountInvoke : MHandleMessage { }
    public class MDspDigitBufferCountReply : Message { public int Count; }

    // SIP (call channels)
    public class MSipOpenInvoke : Message { public string ClientDeviceName; public int ClientHandle; }
    public class MSipOpenReply : Message { public int HmpElementsHandle; }
    public class MSipStatusInvoke : MHandleMessage { }
    public class MSipStatusReply : Message { public bool Disconnected; public HmpSipState HmpSipState; }
    public class MSipDialInvoke : MHandleMessage
    {
        public string DestinationUser, DestinationHost, SourceDisplayName, SourceUser, SourcePassword, SourceHost;
        public int DestinationPort, SourcePort, MaximumTimeMs;
        public CallProgress CallProgress;
    }
    public class MSipDialReply : Message { }
    public class MSipEventInvoke : MHandleMessage
    {
        public string Result, CauseCodeText;
        public cti.DialResult DialResult;
        public int CauseCode;
    }
    public class MSipOfferInvoke : MHandleMessage
    {
        public string DestinationUser, DestinationHost, SourceUser, SourceHost, SourceDisplayName, RemoteCallControlHost;
        public int DestinationPort, SourcePort, RemoteCallControlPort;
    }
    public class MSipDisconnectInvoke : MHandleMessage { public int CauseCode; }
    public class MSipAnswerInvoke : MHandleMessage { }
    public class MSipAcceptInvoke : MHandleMessage { }
    public class MSipStopDialInvoke : MHandleMessage { }
    public class MSipGetDialogInvoke : MHandleMessage { }
    public class MSipGetDialogReply : Message { public string Dialog; }
    public class MSipGetStatsInvoke : MHandleMessage { }
    public class MSipGetStatsReply : Message { public string Codec, Address, Sdp; public int Port; }
    public class MSipHeadersClearInvoke : MHandleMessage { }
    public class MSipHeadersAddInvoke : MHandleMessage { public string Header, Content; }
    public class MSipGetHeaderInvoke : MHandleMessage { public string Header; }
    public class MSipGetHeaderReply : Message { public string Header; }
    public class MSipGetCallTimersInvoke : MHandleMessage { }
    public class MSipGetCallTimersReply : Message { public DateTime CallStart, CallEnd, CallConnected; }
    public class MSipReferInvoke : MHandleMessage { public int Handle2; public string Address, PhoneNumber; }
    public class MSipReinviteInvoke : MHandleMessage { public string Codec, Address, Sdp; public int Port; }
    public class MSipChangeAudioInvoke : MHandleMessage { public string Host; public int Port, RtpType, StreamDuplex, Rfc2833, PacketTime; }
}
