/*
 * Declares the game manager tied to CodemasterF12015InstallManager on CodemastersManager, passing
 * true and reporting the car model as "F1".
 */
using GameReaderCommon;

namespace LorvoTro
{
    [GameInstallManager(typeof(CodemasterF12015InstallManager))]
    public class CodemastersF12015Manager : CodemastersManager
    {
        public CodemastersF12015Manager() : base(true)
        {
        }

        protected override string GD_CarModel() => "F1";

    }
}
