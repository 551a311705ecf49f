/*
 * Three GSISimOSManager subclasses, each passing vendor 13817 and one product number to the base.
 * Each builds its driver through GSISimOSDriver.GetDevice with a mapper, the same product number
 * and RequestedSerialNumber. That serial stays null unless SetRequestedSerialNumber ran while the
 * GSI serial setting was on. Two of them use a NeutralLedsMapper of fixed size; the V2 uses a
 * PhysicalMapper.
 */
using LanleLio;
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GSIFormulaProEliteSimOSManager
        : GSISimOSManager
    {
        public GSIFormulaProEliteSimOSManager() : base(13817, 4099) { }

        public override GSISimOSDriver GetDriver() => (GSISimOSDriver)GSISimOSDriver.GetDevice(
            new NeutralLedsMapper(16),
            4099,
            RequestedSerialNumber);
    }

    public class GSIGTMax32LabManager_Raw
        : GSISimOSManager
    {
        public GSIGTMax32LabManager_Raw() : base(13817, 4100) { }

        /// <summary>
        /// Uses 76 neutral LEDs against 16 for the Formula Pro Elite. Unlike
        /// GenericGSISimOSManager, no vendor is passed to GetDevice.
        /// </summary>
        public override GSISimOSDriver GetDriver() => (GSISimOSDriver)GSISimOSDriver.GetDevice(
            new NeutralLedsMapper(76),
            4100,
            RequestedSerialNumber);
    }
    
    public class GSIGSIFormulaProEliteV2Manager
        : GSISimOSManager
    {
        public GSIGSIFormulaProEliteV2Manager() : base(13817, 4104) { }

        /// <summary>
        /// The groups come before the 20-LED range here. Groups 0-4 hold 5 + 4 + 5 + 5 + 5 = 24
        /// elements, and groups 5-16 hold 2 each except groups 7 and 13 with 1, giving 22, so 46
        /// button elements in all.
        /// </summary>
        public override GSISimOSDriver GetDriver() => (GSISimOSDriver)GSISimOSDriver.GetDevice(
            new PhysicalMapper(
                              new ButtonGroupMap(0, 5),
                              new ButtonGroupMap(1, 4),
                              new ButtonGroupMap(2, 5),
                              new ButtonGroupMap(3, 5),
                              new ButtonGroupMap(4, 5),
                              new ButtonGroupMap(5, 2),
                              new ButtonGroupMap(6, 2),
                              new ButtonGroupMap(7, 1),
                              new ButtonGroupMap(8, 2),
                              new ButtonGroupMap(9, 2),
                              new ButtonGroupMap(10, 2),
                              new ButtonGroupMap(11, 2),
                              new ButtonGroupMap(12, 2),
                              new ButtonGroupMap(13, 1),
                              new ButtonGroupMap(14, 2),
                              new ButtonGroupMap(15, 2),
                              new ButtonGroupMap(16, 2),
                              new LedRangeMap(0, 20)),
            4104,
            RequestedSerialNumber);
    }
}
