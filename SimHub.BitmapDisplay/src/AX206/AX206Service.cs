// Stands in for the AX206 display service (the USB picture-frame screens' connection, not in the repo):
// a plain stand-in that only lets the code run; it finds no screen, so ConnectToScreen reports not connected.
using SimHub.BitmapDisplay.Core;

namespace SimHub.BitmapDisplay.AX206
{
    public class AX206Service : BitmapDisplayServiceBase
    {
    }
}

namespace SimHub.BitmapDisplay.AX206.AX206Interface
{
    /// <summary>
    /// The screen the AX206 service reports on connection (ConnectionResult.ExtraInfos): its size, and
    /// whether it takes JPEG frames.
    /// </summary>
    public class ScreenData
    {
        public System.Drawing.Size Size { get; set; }

        public bool AllowJpeg { get; set; }
    }
}
