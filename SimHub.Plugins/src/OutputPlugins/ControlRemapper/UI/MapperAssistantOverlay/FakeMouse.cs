// Written for the control remapper: the cursor that the overlay window shows, since a
// window that never takes focus gets no mouse moves; no file declared it. Built from
// MapperAssistantOverlayWindow (FakeMouse(window), FakeMouseCursorPosition).
using System;
using System.Windows;
using System.Windows.Threading;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI.MapperAssistantOverlay
{
    /// <summary>
    /// Follows the real cursor every 30 ms and gives its position in the window's coordinates,
    /// from the window's load to its close.
    /// </summary>
    public class FakeMouse
    {
        private readonly Window window;
        private readonly DispatcherTimer timer;

        public FakeMouseCursorPosition FakeMouseCursorPosition { get; } = new FakeMouseCursorPosition();

        public FakeMouse(Window window)
        {
            this.window = window;
            timer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(30) };
            timer.Tick += (s, e) => Update();
            window.Loaded += (s, e) => timer.Start();
            window.Closed += (s, e) => timer.Stop();
        }

        private void Update()
        {
            if (PresentationSource.FromVisual(window) == null)
                return;
            var screen = System.Windows.Forms.Cursor.Position;
            var point = window.PointFromScreen(new Point(screen.X, screen.Y));
            FakeMouseCursorPosition.X = (int)point.X;
            FakeMouseCursorPosition.Y = (int)point.Y;
        }
    }
}
