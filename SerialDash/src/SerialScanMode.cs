namespace SerialDash
{
    /// <summary>
    /// Device scan mode
    /// </summary>
    public enum SerialScanMode
    {
        /// <summary>
        /// Scan for any dash
        /// </summary>
        All = 0,

        /// <summary>
        /// Scan whitelisted ports only
        /// </summary>
        WhiteList = 1,

        /// <summary>
        /// Scan all ports except blacklisted ones
        /// </summary>
        BlackList = 2
    }
}
