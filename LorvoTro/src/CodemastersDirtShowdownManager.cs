/*
 * Declares the game manager tied to CodemastersDirtShowdownInstallManager, inheriting everything
 * from CodemastersExtradata1Manager with false passed to its constructor.
 */
using GameReaderCommon;

namespace LorvoTro
{
    [GameInstallManager(typeof(CodemastersDirtShowdownInstallManager))]
    public class CodemastersDirtShowdownManager : CodemastersExtradata1Manager
    {
        public CodemastersDirtShowdownManager() : base(false)
        {
        }

    }
}
