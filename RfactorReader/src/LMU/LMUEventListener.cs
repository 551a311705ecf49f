namespace RfactorReader.LMU
{
    /// <summary>
    /// Listener for the events that Le Mans Ultimate signals in SharedMemoryGeneric.events. LMUManager
    /// exposes one as a property; nothing sets or calls it yet, so it holds no members.
    /// </summary>
    public class LMUEventListener
    {
    }
}
