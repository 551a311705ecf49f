/*
 * Reuses ETS2Manager unchanged, under the same install package attribute.
 */
using GameReaderCommon;
using ETS2Reader;
using Ets2SdkClient;

namespace ETS2Reader
{
    [GamePakInstallManager("_Addons\\GamePlugins\\EuroTruckSimulator2\\install.pak")]
    public class ATSManager : ETS2Manager
    {

    }
}
