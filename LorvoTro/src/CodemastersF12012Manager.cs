/*
 * Declares the game manager tied to CodemasterF12012InstallManager on CodemastersManager, passing
 * false and reporting the car model as "F1".
 */
using GameReaderCommon;

namespace LorvoTro
{
    [GameInstallManager(typeof(CodemasterF12012InstallManager))]
    public class CodemastersF12012Manager : CodemastersManager
    {
        public CodemastersF12012Manager() : base(false)
        {
        }

        protected override string GD_CarModel() => "F1";
    }
}
