/*
 * Registers the rFactor 2 reader with its install pak path and RF2InstallManager, building on
 * RF2ManagerBase over RF2.WrapV2.
 */
using GameReaderCommon;

namespace RfactorReader
{
    [GamePakInstallManagerAttribute(@"_Addons\GamePlugins\RFactor2\install.pak", typeof(RF2InstallManager))]
    public class RF2Manager : RF2ManagerBase<RF2.WrapV2>
    {

        public RF2Manager(string gamecode) : base(gamecode)
        {

        }
        public RF2Manager()
        {

        }
    }
}
