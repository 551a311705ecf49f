/*
 * Configures the base manager with the large packet layout and reports the fixed car model "F1".
 */
using System.Reflection.Emit;
using GameReaderCommon;

namespace LorvoTro
{
    [GameInstallManager(typeof(CodemasterF12016InstallManager))]
    public class CodemastersF12016Manager : CodemastersManager
    {
        public CodemastersF12016Manager() : base(largeBin: true)
        {
        }

        protected override string GD_CarModel() => "F1";
    }
}
