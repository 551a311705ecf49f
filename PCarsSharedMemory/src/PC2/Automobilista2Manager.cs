namespace PCarsSharedMemory.PC2
{
    using GameReaderCommon;

    /// <summary>
    /// Adds no members, so all its behavior is inherited from PCars2Manager.
    /// </summary>
    public class Automobilista2Manager : PCars2Manager
    {
        public Automobilista2Manager()
            : base()
        {
        }
    }
}
