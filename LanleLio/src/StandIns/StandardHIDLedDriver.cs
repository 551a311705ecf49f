// Stand-in for the standard HID LED protocol device driver (its sending side; the device scan is in ../StandardHIDLedDriver.cs): the report layout is not in the repo, so GetDevice finds no device and nothing is sent.
using System.Collections.Generic;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using LanleLio.Reports;

namespace LanleLio
{
    public partial class StandardHIDLedDriver : ILedDriverBase
    {
        private StandardHIDLedDriver()
        {
        }

        public bool IsConnected => false;

        /// <summary>
        /// No device is found: always null.
        /// </summary>
        public static StandardHIDLedDriver GetDevice(IPhysicalMapper mapper, int vid, int pid, string requestedSerialNumber, int reportSize, int? usagePage, int? usage, bool dumpDevices, IList<IReportProvider> reportProviders, int reportId, int fansReportId, int motorsReportId, int fansCount, int motorsCount, bool enableShutdownReport, bool enableConnectReport) => null;

        public void Clear()
        {
        }

        public void Dispose()
        {
        }
    }
}
