using System;

namespace LanleLio.Reports
{
    /// <summary>
    /// Interface to a class that have to provide the current device state,
    /// implemented as a device report
    /// </summary>
    public interface IReportProvider
    {
        /// <summary>
        /// Unique ID to identify a certain provider
        /// </summary>
        Guid ProviderId { get; }

        /// <summary>
        /// Defines the report sending mode (on state changes or from time to time in a fixed frequency)
        /// </summary>
        ReportFrequency FrequencyMode { get; }

        /// <summary>
        /// Maximum report send frequency in Hertz
        /// </summary>
        int MaxFrequency { get; }

        /// <summary>
        /// How the report have to be sent to the device. 
        /// Some device support only one way, other both.
        /// </summary>
        ReportSendMode SendMode { get; }

        /// <summary>
        /// Length of the device report (Must be exactly this number of bytes)
        /// </summary>
        int ReportLength { get; }

        /// <summary>
        /// The device report write to the device is asynchron, 
        /// the changes may not immediatly visible.
        /// This property defines a write delay in ms to avoid writing to fast.
        /// </summary>
        int PostWriteDelayMs { get; }

        /// <summary>
        /// Gets the current state of an device report
        /// </summary>
        /// <returns>The device report (byte[] with exact lenght of ReportLength)</returns>
        byte[] GetReport();
    }
}
