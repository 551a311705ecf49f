/*
 * Declares the game manager tied to CodemastersDirt2InstallManager, inheriting all behavior from
 * CodemastersExtradata1Manager with false passed to its constructor.
 */
using GameReaderCommon;

namespace LorvoTro
{
    [GameInstallManager(typeof(CodemastersDirt2InstallManager))]
    public class CodemastersDirt2Manager : CodemastersExtradata1Manager
    {
        public CodemastersDirt2Manager() : base(false)
        {
        }

    }
}
