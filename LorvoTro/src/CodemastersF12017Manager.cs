using GameReaderCommon;

namespace LorvoTro
{
    /// <summary>
    /// F1 2017 sends the long motion datagram of F1 2016, with F1 gear numbering.
    /// </summary>
    [GameInstallManager(typeof(CodemastersF12017InstallManager))]
    public class CodemastersF12017Manager : CodemastersManager
    {
        public CodemastersF12017Manager() : base(largeBin: true)
        {
        }

        protected override string GD_CarModel() => "F1";
    }
}
