namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// The contacts now on the display; an empty array when nothing touches it.
    /// </summary>
    public delegate void TouchPointsChangeDelegate(BitmapTouchPoint[] points);
}
