/*
 * Configurable manager for HID LED devices. The constructor stores ids, an optional mapper, report
 * size and ids, usage filters, fan and motor counts and two report flags, and GetDriver forwards
 * them all to StandardHIDLedDriver.GetDevice. As an ISerialNumberManager, it looks up known
 * serials in SerialNumbersStore by vid and pid. Unlike the GSI managers, it stores a requested
 * serial with no setting check, and that serial is read at each GetDriver call.
 */
using System.Collections.Generic;
using LanleLio;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using LanleLio.Reports;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class StandardHIDLedManager
        : LedsGenericManager<StandardHIDLedDriver>
        , ISerialNumberManager
        , ILedDeviceManager
    {

        private int pid;
        private readonly IPhysicalMapper mapper;
        private readonly int reportSize;
        private readonly int reportId;
        private readonly int fansReportId;
        private readonly int motorsReportId;
        private readonly int fansCount;
        private readonly int motorsCount;
        private readonly bool enableShutdownReport;
        private readonly bool enableConnectReport;
        private readonly int? usage;
        private readonly bool dumpDevices;
        /// <summary>
        /// This holds the caller's list reference, not a copy, and is null unless one is supplied.
        /// </summary>
        private readonly IList<IReportProvider> reportProviders;
        private readonly int? usagePage;
        private int vid;

/// <summary>
/// The defaults are report size 64, report ids 104, 105 and 106 for main, fans and motors, zero
/// fans and motors, no usage filters, no dumping and both extra reports off. A null mapper is kept
/// as null here and is replaced only in GetDriver.
/// </summary>
public StandardHIDLedManager(int vid,
                             int pid,
                             IPhysicalMapper mapper = null,
                             int reportSize = 64,
                             int reportId = 104,
                             int? usagePage = null,
                             int? usage = null,
                             bool dumpDevices = false,
                             IList<IReportProvider> reportProviders = null,
                             bool enableShutdownReport = false,
                             bool enableConnectReport = false,
                             int fansReportId = 105,
                             int motorsReportId = 106,
                             int fansCount = 0,
                             int motorsCount = 0) : base(vid, pid)
        {
            this.pid = pid;
            this.mapper = mapper;
            this.reportSize = reportSize;
            this.reportId = reportId;
            this.fansReportId = fansReportId;
            this.motorsReportId = motorsReportId;
            this.fansCount = fansCount;
            this.motorsCount = motorsCount;
            this.usage = usage;
            this.dumpDevices = dumpDevices;
            this.reportProviders = reportProviders;
            this.enableShutdownReport = enableShutdownReport;
            this.enableConnectReport = enableConnectReport;
            this.usagePage = usagePage;
            this.vid = vid;
        }

        /// <summary>
        /// No ids: finds no device. LedModuleSettings&lt;StandardHIDLedManager&gt; needs it; its registries give
        /// the manager in LedModuleOptions.LedDriver.
        /// </summary>
        public StandardHIDLedManager() : this(0, 0)
        {
        }

        public string RequestedSerialNumber { get; private set; }

        /// <summary>
        /// A null mapper becomes a new NeutralLedsMapper(128) on every call, so each driver gets
        /// its own instance. usagePage and usage stay null when not given.
        /// </summary>
        public override StandardHIDLedDriver GetDriver() =>
            
            StandardHIDLedDriver.GetDevice(mapper ?? new NeutralLedsMapper(128), vid, pid,
                RequestedSerialNumber,
                reportSize,
                usagePage: usagePage,
                usage: usage,
                dumpDevices: dumpDevices,
                reportProviders: reportProviders,reportId: reportId,
                fansReportId: fansReportId, motorsReportId: motorsReportId,
                fansCount: fansCount, motorsCount: motorsCount,
                enableShutdownReport: enableShutdownReport,
                enableConnectReport: enableConnectReport);

        /// <summary>
        /// Keyed by the constructor's vid and pid, so an instance built with the parameterless
        /// constructor asks for ids 0, 0.
        /// </summary>
        public IEnumerable<string> GetKnownSerialNumbers()
            => SerialNumbersStore.GetKnownSerialNumbers(new TaltaZa.Serial.SerialPortRequest(vid, pid));

        /// <summary>
        /// No check is made here, so a null or empty sn is stored as is and reaches GetDevice on
        /// the next GetDriver call.
        /// </summary>
        public void SetRequestedSerialNumber(string sn)
        {
            RequestedSerialNumber = sn;
        }
    }
}
