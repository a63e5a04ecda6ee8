namespace CTI32NetLib
{
    /// <summary>
    /// The desired output of the SpeechString method class.
    /// </summary>
    public enum FormatSpoken : int
    {
        /// <summary> Standard Chinese </summary>
        Standard,
        /// <summary> Intelligently. Meaning '1' will be spoken as string and '10.5' will be spoken as floating number.</summary>
        Intelligently,
        /// <summary> Read out currency units.</summary>
        Currency,
    }
}
