/*
 * Callback signatures for log text, a nullable touch point, and an integer command number.
 */
using System.Drawing;

namespace SimHub.BitmapDisplay.Core
{
    public delegate void MessageDelegate(string message);

    public delegate void TouchChangeDelegate(Point? p);

    public delegate void CommandTriggeredDelegate(int command);
}
