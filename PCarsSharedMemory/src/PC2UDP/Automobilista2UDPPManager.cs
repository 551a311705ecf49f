namespace PCarsSharedMemory.PC2UDP
{
    /// <summary>
    /// Automobilista 2 sends the Project CARS 2 UDP packets; the game list names this reader.
    /// </summary>
    public class Automobilista2UDPPManager : PCars2UDPManager
    {
    }
}
