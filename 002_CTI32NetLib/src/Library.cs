namespace CTI32NetLib
{
    /// <summary>
    /// The Idendification of library
    /// </summary>
    public enum Library : int
    {
        /// <summary>
        /// The values are explicit. CTI32 is 0, so a default Library selects it.
        /// </summary>
        CTI32 = 0,
        HmpElements = 1
    }
}
