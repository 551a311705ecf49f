/*
 * Serves as a generic HID LED manager configured entirely through its constructor. The stored
 * settings are handed to StandardHIDLedDriver.GetDevice on each GetDriver call. Known serial
 * numbers are read from SerialNumbersStore for the same vid and pid.
 */
using LanleLio;
using LanleLio.Mapper;
using LanleLio.Reports;

using TaltaZa.Serial;

using System.Collections.Generic;


namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class StandardHIDLedManager : LedsGenericManager<StandardHIDLedDriver>, ISerialNumberManager
    {
        private readonly int pid;
        private readonly IPhysicalMapper mapper;
        private readonly int reportSize;
        private readonly int reportId;
        private readonly bool enableShutdownReport;
        private readonly bool enableConnectReport;
        private readonly int? usage;
        private readonly bool dumpDevices;
        private readonly int? usagePage;
        private readonly IList<IReportProvider> reportProviders;
        private readonly int vid;

        /// <summary>
        /// Defaults are reportSize 64 and reportId 0x68, with usagePage, usage and reportProviders
        /// null and all flags false. A null mapper is replaced in GetDriver, not here.
        /// </summary>
        public StandardHIDLedManager(int vid, int pid, IPhysicalMapper mapper = null, int reportSize = 64, int reportId = 0x68, int? usagePage = null, int? usage = null, bool dumpDevices = false
            , IList<IReportProvider> reportProviders = null, bool enableShutdownReport = false, bool enableConnectReport = false) : base(vid, pid)
        {
            this.pid = pid;
            this.mapper = mapper;
            this.reportSize = reportSize;
            this.reportId = reportId;
            this.usage = usage;
            this.dumpDevices = dumpDevices;
            this.reportProviders = reportProviders;
            this.enableShutdownReport = enableShutdownReport;
            this.enableConnectReport = enableConnectReport;
            this.usagePage = usagePage;
            this.vid = vid;
        }

        public string RequestedSerialNumber { get; private set; }

        /// <summary>
        /// A null mapper falls back to NeutralLedsMapper(128) on every call. Arguments follow
        /// GetDevice's order, where reportId comes after reportProviders instead of after
        /// reportSize.
        /// </summary>
        public override StandardHIDLedDriver GetDriver() => StandardHIDLedDriver.GetDevice(this.mapper ?? new NeutralLedsMapper(128), 
            this.vid, 
            this.pid,
            RequestedSerialNumber, this.reportSize, this.usagePage, this.usage, this.dumpDevices, this.reportProviders, this.reportId, this.enableShutdownReport, this.enableConnectReport);

        public IEnumerable<string> GetKnownSerialNumbers() => SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(this.vid, this.pid));

        /// <summary>
        /// Unlike GSISimOSManager, this stores the value with no settings check, so null or any
        /// string replaces the previous one.
        /// </summary>
        public void SetRequestedSerialNumber(string sn) => RequestedSerialNumber = sn;
    }
}
