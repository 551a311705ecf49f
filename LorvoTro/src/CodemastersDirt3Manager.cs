/*
 * Declares the game manager tied to CodemastersDirt3InstallManager on
 * CodemastersExtradata1Manager, passing false and reporting a track length of 0.
 */
using GameReaderCommon;

namespace LorvoTro
{
    [GameInstallManager(typeof(CodemastersDirt3InstallManager))]
    public class CodemastersDirt3Manager : CodemastersExtradata1Manager
    {
        public CodemastersDirt3Manager() : base(false)
        {
        }

        protected override double GD_TrackLength() => 0;
    }
}
