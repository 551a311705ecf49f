/*
 * Default settings shared by report providers: a new random id per instance, fixed-frequency
 * sending at up to 60 reports per second, 64-byte reports, write mode and a zero post-write delay.
 * Subclasses supply only GetReport.
 */
using System;
using LanleLio.Reports;

namespace LanleLio.Reports
{
    public abstract class ReportProviderBase : IReportProvider
    {
        public Guid ProviderId { get; protected set; } = Guid.NewGuid();
        public ReportFrequency FrequencyMode { get; set; } = ReportFrequency.FixedFrequency;
        public int MaxFrequency { get; set; } = 60; // Hz
        public ReportSendMode SendMode { get; set; } = ReportSendMode.Write;
        public int ReportLength { get; set; } = 64;
        public int PostWriteDelayMs { get; set; } = 0;

        public abstract byte[] GetReport();
    }
}
