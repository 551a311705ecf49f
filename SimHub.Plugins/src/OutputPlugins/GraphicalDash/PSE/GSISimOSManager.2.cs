/*
 * Subclasses pass their vid and pid, which go to the base manager and are also kept here to query
 * SerialNumbersStore for known serial numbers. The subclasses' GetDriver overrides hand
 * RequestedSerialNumber to GSISimOSDriver.GetDevice.
 */
using LanleLio;
using LanleLio.Mapper;

using TaltaZa.Serial;

using System.Collections.Generic;

using static SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules.LedModuleSettings_Extensions;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public abstract class GSISimOSManager : LedsGenericManager<GSISimOSDriver>, ISerialNumberManager
    {
        private readonly int pid;
        private readonly int vid;

        public GSISimOSManager(int vid, int pid) : base(vid, pid)
        {
            this.pid = pid;
            this.vid = vid;
        }

        public string RequestedSerialNumber { get; private set; }

        public IEnumerable<string> GetKnownSerialNumbers() => SerialNumbersStore.GetKnownSerialNumbers(new SerialPortRequest(this.vid, this.pid));
        
        public void SetRequestedSerialNumber(string sn)
        {
            // ShowGSISerialNumbers comes from the static import. When it returns false the call is
            // ignored and the previous value, initially null, is kept.
            if (ShowGSISerialNumbers())
                RequestedSerialNumber = sn;
        }
    }
}
