namespace CTI32NetLib
{
    /// <summary>
    /// DataFormat is used to specify file types written by recording or read by playing.
    /// </summary>
    /// <remarks>
    /// Raw file formats can encode audio data in several codecs, see Codec.  Wave file
    /// format encode audio data with pulse-code modulation (PCM).
    ///  
    /// VAP file format, the recommended format, is highly recommended for storing voice prompts due to
    /// the fact it optimizes space and computationally cost on-the-fly.
    /// </remarks>
    public enum DataFormat : int
    {
        /// <summary> Raw file format </summary>
        Raw,
        /// <summary> Wave file format </summary>
        Wave,
        /// <summary> VAP file format </summary>
        Vap,
    }
}
