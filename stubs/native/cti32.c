/*
 * Plain stand-in for the native device library: cti32.dll (the CTI* exports), Cti32.dll (the bare
 * exports) and Cti32Hp.dll (the two TTS exports), built by CTI32NetLib.csproj as cti32.dll.so and
 * copied as libCti32.dll.so and Cti32Hp.dll.so. It exports every entry point that the managed
 * declarations bind. There is no device layer here: CTIStart answers -99 (the demo licence has
 * expired) and CTICheckLicense refuses, always; every other entry answers as a device that is not
 * there, with its failure value, and leaves its out parameters as they were.
 */

#define TM_ERROR 0x80000   /* cti.TermCode.TM_ERROR */
#define CR_ERROR 256       /* cti.DialResult.CR_ERROR */

int CTIStart(void) { return -99; }
int CTICheckLicense(void) { return -1; }

/* Entries returning a cti.TermCode. */
#define X(name) int name(void) { return TM_ERROR; }
    X(CTIGetDigits) X(CTIPlay) X(CTIPlayAndRecognizeWord) X(CTIPlayChars) X(CTIPlayDate)
    X(CTIPlayDateSpanish) X(CTIPlayError) X(CTIPlayNumber) X(CTIPlayNumberSpanish)
    X(CTIPlayOrdinal) X(CTIPlayTime) X(CTIPlayTimeSpanish) X(CTIPlayTone)
    X(CTIPlayToPotentialMachine) X(CTIPlayTTS) X(CTIPlayTTSAndRecognizeWord)
    X(CTIPlayTTSAndRecognizeWordW) X(CTIPlayTTSwVoiceAndRecognizeWord)
    X(CTIPlayTTSwVoiceAndRecognizeWordW) X(CTIPlayWithCSP) X(CTIRecord) X(CTIRecordConversation)
    X(GetSilence) X(GetSilenceEx) X(Play) X(PlayToPotentialMachineEx) X(PlayTTSW)
    X(PlayTTSWVoice) X(Record) X(RecordWithTermination)
#undef X

/* Entries returning a cti.DialResult. */
#define X(name) int name(void) { return CR_ERROR; }
    X(CTIDial) X(CTIDialE1)
#undef X

/* Entries returning an int (or cti.ISDNState): -1. */
#define X(name) int name(void) { return -1; }
    X(BlindTransfer) X(CTI_ISDN_DChanState) X(CTI_ISDN_DNIS_ANI) X(CTI_ISDN_DNIS_ANI_EX)
    X(CTI_ISDN_IsConnect) X(CTI_ISDN_Restart) X(CTI_ISDN_SetChanState) X(CTI_ISDN_Shutdown)
    X(CTI_TBCT) X(CTIAddStreamBuffer) X(CTIAddToConf) X(CTIAllocateStream) X(CTIAppendToWave)
    X(CTICallTime) X(CTIClearDigitBuffer) X(CTICloseDCB) X(CTICloseGCPort) X(CTICloseISDNPort)
    X(CTICloseStation) X(CTICloseT1Port) X(CTICloseVoicePort) X(CTIClrCap) X(CTIConfFlushDtmf)
    X(CTIConfGetDtmf) X(CTIConfGetTalkers) X(CTIConfMusicOnHold) X(CTIConfMuteChannel)
    X(CTIConfSetVolume) X(CTICustomRead) X(CTICustomSeek) X(CTICustomWrite) X(CTIDChannelTrace)
    X(CTIDeallocateStream) X(CTIDelConf) X(CTIDelExtCon) X(CTIDigitBufferCount)
    X(CTIDisableFaxResource) X(CTIEnableFaxResource) X(CTIEstConf) X(CTIEstExtCon)
    X(CTIFaxCancel) X(CTIFileClose) X(CTIFileOpen) X(CTIFileRead) X(CTIFileSeek) X(CTIFileTTS)
    X(CTIFileTTSW) X(CTIFileWrite) X(CTIFreeFaxResource) X(CTIGetAnalogCallerId)
    X(CTIGetBytesPlayed) X(CTIGetCallNumber) X(CTIGetCap) X(CTIGetCapResult) X(CTIGetCrn)
    X(CTIGetFaxResource) X(CTIGetFaxResult) X(CTIGetIncomingSipHeader) X(CTIGetLastCauseValue)
    X(CTIGetLineDev) X(CTIGetParmInt) X(CTIGetSipStats) X(CTIGetStationHookState)
    X(CTIGetTimeSlot) X(CTIGetToneDigit) X(CTIGetVoices) X(CTIHalfRoute) X(CTIInitializeFax)
    X(CTIIsFaxPortReady) X(CTIIsHangUp) X(CTIIsIsdnAnswering) X(CTIIsStreamDone)
    X(CTIIsToneComplete) X(CTILastPlay) X(CTIMonitorConf) X(CTIOpenDCB) X(CTIOpenGCPort)
    X(CTIOpenISDNPort) X(CTIOpenStation) X(CTIOpenT1Port) X(CTIOpenVoicePort) X(CTIPlayStream)
    X(CTIReceiveFax) X(CTIRegisterIPMediaChannelIvl) X(CTIRemFromConf) X(CTIRestartBChannel)
    X(CTIRestartBChannelChdev) X(CTIRingStation) X(CTIRoute) X(CTISendEmail) X(CTISendFax)
    X(CTISendStatsReport) X(CTISetCallBack) X(CTISetCap) X(CTISetCapOverride)
    X(CTISetConfAttributes) X(CTISetDialOption) X(CTISetDigitCallBack) X(CTISetDigType)
    X(CTISetEndOfData) X(CTISetFaxCallBack) X(CTISetFaxMode) X(CTISetGCOption)
    X(CTISetGlobalTone) X(CTISetHangupCallBack) X(CTISetHook) X(CTISetHookEx)
    X(CTISetIPMCIvlCallback) X(CTISetParmInt) X(CTISetQosAlarmCallBack) X(CTISetSpeed)
    X(CTISetStatistic) X(CTISetStatsCallBacks) X(CTISetVolume) X(CTIShutdownFax)
    X(CTISipHeadersAdd) X(CTISipHeadersClear) X(CTISipRefer) X(CTISipReinvite)
    X(CTIStartTDDDetection) X(CTIStartTrace) X(CTIStationVolume) X(CTIStop) X(CTIStopChannel)
    X(CTIStopDial) X(CTIStopTDDDetection) X(CTIStopTrace) X(CTIUnmonitorConf) X(CTIVersion)
    X(CTIWaitEvent) X(CTIWaitForHangup) X(CTIWaitForOffhook) X(CTIWaitForRing) X(CTIWaitForWink)
    X(CTIWink) X(CTIZipAndSendLogs) X(CTIZiptoneStation) X(GetComfortCSP) X(GetEosDelay)
    X(GetFacilityMessages) X(GetFaxResourceInfo) X(GetLastCauseCodes) X(ISDN_AcceptCall)
    X(ISDN_GetState) X(OffHookMonitorSilence) X(PbxCallInfo) X(PbxDisplay) X(SetComfortCSP)
    X(SetEosDelay) X(SetGlobalToneMode) X(SetIPMediaChannelMode) X(SetStdCspCallBack)
    X(SetStdUio) X(SoftPhoneDestroy) X(SoftPhoneInitialize) X(SoftPhoneStart) X(SoftPhoneStop)
    X(SpeechRecognitionStartAsync) X(SpeechRecognitionWaitForResult)
#undef X
