using SimHub.Plugins;
using LanleLio;
using LanleLio.Mapper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    #region IXTADOR_SimOS

    #region IXTADOR Formula Pro Elite

    /// <summary>
    /// IXTADOR models use vendor ID 13817 and a GetDevice call that takes no vendor argument, so
    /// the product ID must match the one given to the base constructor.
    /// </summary>
    public class IXTADORFormulaProEliteSimOSManager : IXTADORSimOSManager
    {
        public IXTADORFormulaProEliteSimOSManager() : base(13817, 4099) { }

        public override IXTADORSimOSDriver GetDriver()
        {
            // NeutralLedsMapper takes only an LED count, 16 here.
            return (IXTADORSimOSDriver)IXTADORSimOSDriver.GetDevice(
                new NeutralLedsMapper(16)
                    ,
                4099,
                RequestedSerialNumber);
        }
    }

    #endregion

    #region IXTADOR GT Max 32

    /// <summary>
    /// Product ID 4100 with a NeutralLedsMapper of 76 LEDs.
    /// </summary>
    public class GSIGTMax32LabManager_Raw : IXTADORSimOSManager
    {
        public GSIGTMax32LabManager_Raw() : base(13817, 4100) { }

        public override IXTADORSimOSDriver GetDriver()
        {
            return (IXTADORSimOSDriver)IXTADORSimOSDriver.GetDevice(
                new NeutralLedsMapper(76)
                    ,
                4100,
                RequestedSerialNumber);
        }
    }

    #endregion

    #endregion
}
