namespace LanleLio.Reports.Field
{
    /// <summary>
    /// Interface to a field within a device report
    /// </summary>
    public interface IReportField
    {
        /// <summary>
        /// Get the byte presentation of a report filed
        /// </summary>
        /// <returns>Array of bytes for this field</returns>
        byte[] GetBytes();
    }
}
