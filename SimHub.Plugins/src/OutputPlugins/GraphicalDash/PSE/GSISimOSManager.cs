/*
 * Holds the abstract GSISimOSManager base. It keeps vid and pid for serial-number lookups and
 * stores a requested serial only when the GSI serial setting is on. Alongside it are a generic
 * subclass that receives its ids and mapper at construction, and two fixed device managers. Every
 * GetDriver here reads RequestedSerialNumber when called, so SetRequestedSerialNumber has to run
 * first for a serial to reach GSISimOSDriver.GetDevice.
 */
using LanleLio;
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GenericGSISimOSManager
        : GSISimOSManager
    {
        private readonly IPhysicalMapper physicalMapper;
        private readonly int pid;
        private readonly int vid;

        public GenericGSISimOSManager() : base(0, 0)
        {
            // The parameterless constructor always throws after base(0, 0) has run, so creating
            // this type without arguments fails. Ids and mapper come only through the
            // three-argument constructor.
            throw new System.InvalidOperationException("Use the constructor with vid/pid/mapper");
        }


        public GenericGSISimOSManager(int vid, int pid, IPhysicalMapper physicalMapper) : base(vid, pid)
        {
            this.vid = vid;
            this.pid = pid;
            this.physicalMapper = physicalMapper;
        }

        /// <summary>
        /// Unlike the fixed subclasses, this passes vid as a fourth argument. The mapper given at
        /// construction is passed on as is, including null.
        /// </summary>
        public override GSISimOSDriver GetDriver() => (GSISimOSDriver)GSISimOSDriver.GetDevice(
            physicalMapper, pid, RequestedSerialNumber, vid);
    }

    public abstract class GSISimOSManager
        : LedsGenericManager<GSISimOSDriver>
        , ISerialNumberManager
        , ILedDeviceManager
    {
        private int pid;
        private readonly int vid;

        public GSISimOSManager(int vid, int pid) : base(vid, pid)
        {
            this.pid = pid;
            this.vid = vid;
        }

        public string RequestedSerialNumber { get; private set; }

        /// <summary>
        /// Queries the store with the vid and pid given to the constructor.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetKnownSerialNumbers() => SerialNumbersStore.GetKnownSerialNumbers(new TaltaZa.Serial.SerialPortRequest(vid, pid));

        public void SetRequestedSerialNumber(string sn)
        {
            // When ShowGSISerialNumbers returns false the call returns early.
            // RequestedSerialNumber then keeps its previous value (null if never set), and
            // GetDriver keeps using that.
            if (!LedModuleSettings_Extensions.ShowGSISerialNumbers())
            {
                return;
            }
            
            RequestedSerialNumber = sn;
        }
    }

    public class GSISimOSX29
        : GSISimOSManager
    {
        public GSISimOSX29() : base(13817, 4102) { }

        /// <summary>
        /// RepeatGroup is given one 2-element group and a count of 10. GSISimOSX29_Raw binds the
        /// same 4102 with NeutralButtonsMapper(20), matching 2 × 10 = 20.
        /// </summary>
        public override GSISimOSDriver GetDriver() => (GSISimOSDriver)GSISimOSDriver.GetDevice(
            new PhysicalMapper(
                new RepeatGroup(new ButtonGroupMap(0, 2), 10)),
            4102,
            RequestedSerialNumber);
    }

    public class GSISimOSInterlock
        : GSISimOSManager
    {
        public GSISimOSInterlock() : base(13817, 4112) { }

        /// <summary>
        /// Fourteen groups give 4 + 4 + 12 × 2 = 32 button elements, followed by 23 LEDs and a
        /// MatrixRangeMap(0, 35). This is the only mapper here with a matrix range.
        /// </summary>
        public override GSISimOSDriver GetDriver() => (GSISimOSDriver)GSISimOSDriver.GetDevice(
            new PhysicalMapper(
                new ButtonGroupMap(0, 4),
                new ButtonGroupMap(1, 4),
                new ButtonGroupMap(2, 2),
                new ButtonGroupMap(3, 2),
                new ButtonGroupMap(4, 2),
                new ButtonGroupMap(5, 2),
                new ButtonGroupMap(6, 2),
                new ButtonGroupMap(7, 2),
                new ButtonGroupMap(8, 2),
                new ButtonGroupMap(9, 2),
                new ButtonGroupMap(10, 2),
                new ButtonGroupMap(11, 2),
                new ButtonGroupMap(12, 2),
                new ButtonGroupMap(13, 2),
                new LedRangeMap(0, 23),
                new MatrixRangeMap(0, 35)),
                4112,
            RequestedSerialNumber);
    }
}
