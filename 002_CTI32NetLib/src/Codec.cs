namespace CTI32NetLib
{
    /// <summary>
    /// Codec is used to specify how audio data is represented during recording and playing
    /// </summary>
    /// <remarks> Consult with appendix of manual for more detailed explanations
    /// The main codec difference lies in bitrate and quality.
    /// </remarks>
    public enum Codec : int
    {
        /// <summary>
        /// Automatically chooses between VAP and Dialogic ADPCM for file formats WAV and VOX, otherwise an exception is thrown.
        /// </summary>
        /// <remarks>For maximum backward compatibility older recordings are detected automatically.</remarks>
        Automatic = 0,
        /// <summary> ADPCM 6kHz 4Bit </summary>
        DXPR_ADPCM_6Khz_4Bit = 1,
        /// <summary>
        /// Values are grouped in tens per codec family, and the units digit picks the variant. Gaps
        /// are left between families.
        /// </summary>
        DXPR_ADPCM_8Khz_4Bit = 2,
        DXPR_PCM_6Khz_8Bit = 11,
        DXPR_PCM_8Khz_8Bit = 12,
        DXPR_PCM_ALAW_6Khz_8Bit = 21,
        DXPR_PCM_ALAW_8Khz_8Bit = 22,
        /// <summary>
        /// Alias names share the value of their G711 member, so ToString on 31 may give either
        /// name, and a switch cannot list both as cases.
        /// </summary>
        ALAW_6Khz_8Bit = G711_ALAW_6Khz_8Bit,
        G711_ALAW_6Khz_8Bit = 31,
        ALAW_8Khz_8Bit = G711_ALAW_8Khz_8Bit,
        G711_ALAW_8Khz_8Bit = 32,
        ALAW_11Khz_8Bit = G711_ALAW_11Khz_8Bit,
        G711_ALAW_11Khz_8Bit = 33,
        MULAW_6Khz_8Bit = G711_MULAW_6Khz_8Bit,
        G711_MULAW_6Khz_8Bit = 41,
        MULAW_8Khz_8Bit = G711_MULAW_8Khz_8Bit,
        G711_MULAW_8Khz_8Bit = 42,
        MULAW_11Khz_8Bit = G711_MULAW_11Khz_8Bit,
        G711_MULAW_11Khz_8Bit = 43,
        G721_8Khz_4Bit = 51,
        PCM_6Khz_8Bit = 61,
        PCM_8Khz_8Bit = 62,
        PCM_8Khz_16Bit = 63,
        PCM_11Khz_8Bit = 64,
        PCM_11Khz_16Bit = 65,
        DIALOGIC_ADPCM_6Khz_4Bit = 71,
        DIALOGIC_ADPCM_8Khz_4Bit = 72,
        G726_8Khz_2Bit = 81,
        G726_8Khz_3Bit = 82,
        G726_8Khz_4Bit = 83,
        G726_8Khz_5Bit = 84,
        GSM610_MICROSOFT_8Khz = 91,
        /// <summary>
        /// GSM610_8Khz equals 91, so it means the Microsoft variant, not ETSI 92 or TIPHON 93.
        /// </summary>
        GSM610_8Khz = GSM610_MICROSOFT_8Khz,
        GSM610_ETSI_8Khz = 92,
        GSM610_TIPHON_8Khz = 93,
        LC_CELP_8Khz = 101,
        /// <summary>
        /// TRUESPEECH_8Khz has the same value 101 as LC_CELP_8Khz. It is not a separate codec id.
        /// </summary>
        TRUESPEECH_8Khz = LC_CELP_8Khz,
    }
}
