/*
 * Uses the extra-data base manager with the small packet layout and reports no car model by
 * returning null.
 */
using GameReaderCommon;

namespace LorvoTro
{
    [GameInstallManager(typeof(RaceDriverGridInstallManager))]
    public class CodemastersRaceDriverGridManager : CodemastersExtradata1Manager
    {
        public CodemastersRaceDriverGridManager() : base(largeBin: false)
        {
        }

        protected override string GD_CarModel()
        {
            return null;
        }
    }
}
