using System;
using System.Drawing;

namespace SimHub.BitmapDisplay.Core
{
    /// <summary>
    /// The host's IBitmapDisplayService: every call goes over the pipe to the display service that a
    /// PipeBitmapDisplayClient runs, and the service's events come back from it.
    /// </summary>
    public class PipeBitmapDisplayServer : PipeServerBase, IBitmapDisplayService
    {
        public event TouchChangeDelegate TouchChange;

        public event TouchPointsChangeDelegate TouchPointsChange;

        public event CommandTriggeredDelegate CommandTriggered;

        public event MessageDelegate LoggingMessage;

        public event EventHandler HostShutdownRequested;

        public ConnectionResult ConnectToScreen(ConnectRequest request) => Call<ConnectionResult>(nameof(ConnectToScreen), request);

        public bool Draw(DrawRequest drawRequest) => Call<bool>(nameof(Draw), drawRequest);

        public bool ClearScreen() => Call<bool>(nameof(ClearScreen));

        public bool CloseDisplay() => Call<bool>(nameof(CloseDisplay));

        public bool SetBrightness(int brightness) => Call<bool>(nameof(SetBrightness), brightness);

        public bool PollTouch() => Call<bool>(nameof(PollTouch));

        public bool SendLeds(Color[] colors) => Call<bool>(nameof(SendLeds), new object[] { colors });

        public bool IsOpen() => Call<bool>(nameof(IsOpen));

        public bool NoPicture() => Call<bool>(nameof(NoPicture));

        /// <summary>
        /// The remote shutdown runs even when the call fails.
        /// </summary>
        public void ShutdownRemoteProcess()
        {
            try
            {
                Call(nameof(ShutdownRemoteProcess));
            }
            finally
            {
                ShutdownRemote();
            }
        }

        /// <summary>
        /// Names and argument order match what PipeClient.SendEvent sends. Unknown names are
        /// ignored.
        /// </summary>
        protected override void OnRemoteEvent(string name, object[] arguments)
        {
            switch (name)
            {
                case nameof(TouchChange):
                    TouchChange?.Invoke((Point?)arguments[0]);
                    break;
                case nameof(TouchPointsChange):
                    TouchPointsChange?.Invoke((BitmapTouchPoint[])arguments[0]);
                    break;
                case nameof(CommandTriggered):
                    CommandTriggered?.Invoke((int)arguments[0]);
                    break;
                case nameof(LoggingMessage):
                    LoggingMessage?.Invoke((string)arguments[0]);
                    break;
                case nameof(HostShutdownRequested):
                    // Index 0 was the sender, nulled on the service side, so the EventArgs is at
                    // index 1. A null one becomes EventArgs.Empty.
                    HostShutdownRequested?.Invoke(this, (EventArgs)arguments[1] ?? EventArgs.Empty);
                    break;
            }
        }
    }
}
