namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// Runs the display service T at the far end of a PipeBitmapDisplayServer.
    /// </summary>
    public class PipeBitmapDisplayClient<T> : PipeClient<T> where T : IBitmapDisplayService
    {
    }
}
