// Stand-in for ToastNotifications (outside library, not served): a notifier that shows each message as a
// small borderless window stacked up from a corner of the primary screen's work area, closes it after
// its time, keeps at most the configured number open (the oldest goes first), pauses a message's timer
// while the mouse is over it when its options ask so, and runs the click action when it is clicked.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Position;

namespace ToastNotifications
{
    public class NotifierConfiguration
    {
        public IPositionProvider PositionProvider { get; set; }

        public INotificationsLifetimeSupervisor LifetimeSupervisor { get; set; }

        public DisplayOptions DisplayOptions { get; } = new DisplayOptions();

        public Dispatcher Dispatcher { get; set; }
    }

    public class Notifier
    {
        private readonly NotifierConfiguration configuration = new NotifierConfiguration();
        private readonly List<Window> open = new List<Window>();

        public Notifier(Action<NotifierConfiguration> configure)
        {
            configure(configuration);
        }

        internal void Show(string message, MessageOptions options)
        {
            var dispatcher = configuration.Dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(new Action(() => ShowNow(message, options ?? new MessageOptions())));
        }

        private void ShowNow(string message, MessageOptions options)
        {
            var supervisor = configuration.LifetimeSupervisor as TimeAndCountBasedLifetimeSupervisor;
            if (supervisor != null)
            {
                while (open.Count >= supervisor.MaximumCount.Count && open.Count > 0)
                {
                    open[0].Close();
                }
            }

            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                SizeToContent = SizeToContent.Height,
                Width = configuration.DisplayOptions.Width,
                Background = new SolidColorBrush(Color.FromRgb(0x2D, 0x7D, 0xD2)),
                Content = new TextBlock { Text = message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12) }
            };
            var notification = new Notification();

            var timer = new DispatcherTimer { Interval = supervisor?.NotificationLifetime ?? TimeSpan.FromSeconds(5) };
            timer.Tick += (s, e) => window.Close();
            window.MouseEnter += (s, e) => { if (options.FreezeOnMouseEnter) timer.Stop(); };
            window.MouseLeave += (s, e) => { if (options.UnfreezeOnMouseLeave && !timer.IsEnabled) timer.Start(); };
            window.MouseLeftButtonUp += (s, e) => options.NotificationClickAction?.Invoke(notification);
            window.Closed += (s, e) =>
            {
                timer.Stop();
                open.Remove(window);
                Arrange();
            };

            open.Add(window);
            window.Show();
            Arrange();
            timer.Start();
        }

        /// <summary>The newest message sits at the corner, older ones stack away from it.</summary>
        private void Arrange()
        {
            double offset = 0;
            for (int i = open.Count - 1; i >= 0; i--)
            {
                var window = open[i];
                var place = configuration.PositionProvider?.GetPosition(window.ActualWidth, window.ActualHeight, offset) ?? new Point(0, offset);
                window.Left = place.X;
                window.Top = place.Y;
                offset += window.ActualHeight + 5;
            }
        }
    }

    public class DisplayOptions
    {
        public double Width { get; set; } = 250;
    }
}

namespace ToastNotifications.Core
{
    /// <summary>The message shown, as handed to its click action.</summary>
    public class Notification
    {
        internal Notification()
        {
        }
    }

    public class MessageOptions
    {
        public bool FreezeOnMouseEnter { get; set; }

        public bool UnfreezeOnMouseLeave { get; set; }

        public Action<Notification> NotificationClickAction { get; set; }
    }
}

namespace ToastNotifications.Messages
{
    using ToastNotifications.Core;

    public static class NotifierExtensions
    {
        public static void ShowInformation(this Notifier notifier, string message, MessageOptions options)
        {
            notifier.Show(message, options);
        }
    }
}

namespace ToastNotifications.Lifetime
{
    public interface INotificationsLifetimeSupervisor
    {
    }

    public class MaximumNotificationCount
    {
        private MaximumNotificationCount(int count)
        {
            Count = count;
        }

        public int Count { get; }

        public static MaximumNotificationCount FromCount(int count) => new MaximumNotificationCount(Math.Max(1, count));
    }

    public class TimeAndCountBasedLifetimeSupervisor : INotificationsLifetimeSupervisor
    {
        public TimeAndCountBasedLifetimeSupervisor(TimeSpan notificationLifetime, MaximumNotificationCount maximumCount)
        {
            NotificationLifetime = notificationLifetime;
            MaximumCount = maximumCount;
        }

        public TimeSpan NotificationLifetime { get; }

        public MaximumNotificationCount MaximumCount { get; }
    }
}

namespace ToastNotifications.Position
{
    public enum Corner
    {
        BottomRight,
    }

    public interface IPositionProvider
    {
        /// <summary>Where a message of this size goes, the given distance away from the corner along the stack.</summary>
        Point GetPosition(double width, double height, double stackOffset);
    }

    public class PrimaryScreenPositionProvider : IPositionProvider
    {
        private readonly Corner corner;
        private readonly double offsetX;
        private readonly double offsetY;

        public PrimaryScreenPositionProvider(Corner corner, double offsetX, double offsetY)
        {
            this.corner = corner;
            this.offsetX = offsetX;
            this.offsetY = offsetY;
        }

        public Point GetPosition(double width, double height, double stackOffset)
        {
            // Corner has the bottom-right corner only.
            var area = SystemParameters.WorkArea;
            return new Point(area.Right - offsetX - width, area.Bottom - offsetY - height - stackOffset);
        }
    }
}
