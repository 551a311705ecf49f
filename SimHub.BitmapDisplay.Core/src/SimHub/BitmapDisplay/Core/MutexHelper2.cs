namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// The device-ownership mutex under the name the newer services use.
    /// </summary>
    public class MutexHelper2 : MutexHelper
    {
    }
}
