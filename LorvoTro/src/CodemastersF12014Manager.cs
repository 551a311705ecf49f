/*
 * Declares the game manager tied to CodemasterF12014InstallManager on CodemastersManager, passing
 * false and reporting the car model as "F1".
 */
using GameReaderCommon;

namespace LorvoTro
{

    [GameInstallManager(typeof(CodemasterF12014InstallManager))]
    public class CodemastersF12014Manager : CodemastersManager
    {
        public CodemastersF12014Manager() : base(false)
        {
        }

        protected override string GD_CarModel() => "F1";

    }
}
