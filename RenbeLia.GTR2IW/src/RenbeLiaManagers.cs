using GameReaderCommon;
using RenbeLia.GTR2IW;
using RfactorReader;

namespace RenbeLia
{
    // The RenbeLia (ISI engine) games of the game list. Those read through the rFactor 1 telemetry
    // plugin share RFManager and its install pak, as the other rFactor 1 engine games do; those
    // read through the GTR2 shared memory map plugin share GTR2IWManager, given their game code.

    [GamePakInstallManager("_Addons\\GamePlugins\\RFactor1\\install.pak", null, null)]
    public class RENBELIARace07Manager : RFManager
    {
        public RENBELIARace07Manager()
        {
        }
    }

    [GamePakInstallManager("_Addons\\GamePlugins\\RFactor1\\install.pak", null, null)]
    public class RENBELIARaceWTCCManager : RFManager
    {
        public RENBELIARaceWTCCManager()
        {
        }
    }

    [GamePakInstallManager("_Addons\\GamePlugins\\RFactor1\\install.pak", null, null)]
    public class RENBELIAVolvoTheGameManager : RFManager
    {
        public RENBELIAVolvoTheGameManager()
        {
        }
    }

    [GamePakInstallManager("_Addons\\GamePlugins\\RFactor1\\install.pak", null, null)]
    public class SIMBINGTR2Manager : RFManager
    {
        public SIMBINGTR2Manager()
        {
        }
    }

    [GamePakInstallManager("_Addons\\GamePlugins\\RFactor1\\install.pak", null, null)]
    public class SIMBINGTRManager : RFManager
    {
        public SIMBINGTRManager()
        {
        }
    }

    [GamePakInstallManager("_Addons\\GamePlugins\\RFactor1\\install.pak", null, null)]
    public class SIMBINGTLegendsManager : RFManager
    {
        public SIMBINGTLegendsManager()
        {
        }
    }

    public class SIMBINGTR2ManagerLegacy : GTR2IWManager
    {
        public SIMBINGTR2ManagerLegacy() : base("SIMBINGTR2")
        {
        }
    }

    public class BMWM3CHALLENGEManager : GTR2IWManager
    {
        public BMWM3CHALLENGEManager() : base("BMWM3CHALLENGE")
        {
        }
    }
}
