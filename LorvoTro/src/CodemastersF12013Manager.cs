/*
 * Declares the game manager tied to CodemasterF12013InstallManager on CodemastersManager, passing
 * false and reporting the car model as "F1".
 */
using GameReaderCommon;

namespace LorvoTro
{
    [GameInstallManager(typeof(CodemasterF12013InstallManager))]
    public class CodemastersF12013Manager : CodemastersManager
    {
        public CodemastersF12013Manager() : base(false)
        {
        }

        protected override string GD_CarModel() => "F1";
    }
}
