/*
 * Declares the display operations a host calls on a remote bitmap-display service, together with
 * the touch, command and log events that service raises back, and the Status values a connection
 * can report. Most operations return a bool result, while ConnectToScreen turns a ConnectRequest
 * into a ConnectionResult.
 */
using System.Drawing;

namespace SimHub.BitmapDisplay.Core
{
    public interface IBitmapDisplayService : IRemoteProcessService, IRemoteLoggingService
    {
        event TouchChangeDelegate TouchChange;

        /// <summary>
        /// All contacts on the display, for displays that read several at once.
        /// </summary>
        event TouchPointsChangeDelegate TouchPointsChange;

        event CommandTriggeredDelegate CommandTriggered;

        event MessageDelegate LoggingMessage;

        ConnectionResult ConnectToScreen(ConnectRequest request);

        bool Draw(DrawRequest drawRequest);

        bool ClearScreen();

        bool CloseDisplay();

        bool SetBrightness(int brightness);

        bool PollTouch();

        bool SendLeds(Color[] colors);

        void ShutdownRemoteProcess();

        bool IsOpen();

        bool NoPicture();
    }

    public enum Status
    {
        Connected,

        IdleOff,

        IdleDash,

        Disconnected,

        SearchingDevice,

        NotFound
    }
}
