namespace LorvoTro
{
    using GameReaderCommon;

    /// <summary>Reader for the WRC Generations game</summary>
    [GameInstallManager(typeof(WRCGenerationsInstallManager))]
    public class WRCGenerationsManager: KTManager
    {
        /// <summary>
        /// All reading behaviour comes from KTManager. The attribute links this reader to its
        /// install manager.
        /// </summary>
        public WRCGenerationsManager()
        {
        }
    }
}
