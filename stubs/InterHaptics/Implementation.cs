// Stand-in for the InterHaptics SDK's service side (outside library, not served; the vest is a
// device): InterHapticsServer forwards each call over the pipe to the InterhapticsService that the
// pipe client hosts; that service keeps the last command it was given, as no vest is driven here.
using System;
using InterHaptics.Contracts;
using SimHub.BitmapDisplay.Core;

namespace InterHaptics.Implementation
{
    public class InterHapticsServer : PipeServerBase, IInterhapticsService
    {
        public event MessageDelegate LoggingMessage;

        public event EventHandler HostShutdownRequested;

        public void Init() => Call(nameof(Init));

        public void Update(UpdateCommand command) => Call(nameof(Update), command);

        public void Close() => Call(nameof(Close));

        protected override void OnRemoteEvent(string name, object[] arguments)
        {
            if (name == nameof(LoggingMessage))
                LoggingMessage?.Invoke((string)arguments[0]);
            else if (name == nameof(HostShutdownRequested))
                HostShutdownRequested?.Invoke(this, EventArgs.Empty);
        }
    }

    public class InterhapticsService : IInterhapticsService
    {
        public event MessageDelegate LoggingMessage;

        public event EventHandler HostShutdownRequested;

        public bool IsOpen { get; private set; }

        public UpdateCommand LastCommand { get; private set; }

        public void Init() => IsOpen = true;

        public void Update(UpdateCommand command) => LastCommand = command;

        public void Close() => IsOpen = false;
    }
}
