namespace PCarsSharedMemory.PC2
{
    /// <summary>
    /// Project CARS 3 publishes the Project CARS 2 shared memory; the game list names this reader.
    /// </summary>
    public class PCars3Manager : PCars2Manager
    {
        public PCars3Manager()
            : base()
        {
        }
    }
}
