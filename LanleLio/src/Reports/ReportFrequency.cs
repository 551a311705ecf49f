namespace LanleLio.Reports
{
    /// <summary>
    /// Defines when report have to be sent
    /// </summary>
    public enum ReportFrequency
    {
        /// <summary>
        /// Send report on state change
        /// </summary>
        OnChange,

        /// <summary>
        /// Send report in a given frequency (every x Milliseconds)
        /// </summary>
        FixedFrequency
    }
}
