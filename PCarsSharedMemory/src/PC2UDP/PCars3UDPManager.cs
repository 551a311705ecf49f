namespace PCarsSharedMemory.PC2UDP
{
    /// <summary>
    /// Project CARS 3 sends the Project CARS 2 UDP packets; the game list names this reader.
    /// </summary>
    public class PCars3UDPManager : PCars2UDPManager
    {
    }
}
