/*
 * Shows toast notifications and marks the running process with a lock file in a plugin data
 * folder. SHToastManager sets up one Notifier when it is constructed, and both ShowInformation
 * overloads post through it. IgnoreMarker.Create opens a file named after the current process id
 * and keeps it open, while ExistsFor checks whether such a file exists for a given process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Lifetime;
using ToastNotifications.Messages;
using ToastNotifications.Position;
using SimHub.Plugins;

namespace SimHubWPF;

public class SHToastManager : IToastManager
{
    public Notifier NotificationManager { get; }

    public SHToastManager()
    {
        NotificationManager = new Notifier(
            delegate (NotifierConfiguration cfg)
            {
                cfg.PositionProvider = new PrimaryScreenPositionProvider(Corner.BottomRight, 10.0, 10.0);
                // Each toast closes after five seconds, and no more than two are shown at once.
                cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(TimeSpan.FromSeconds(5.0), MaximumNotificationCount.FromCount(2));
                cfg.DisplayOptions.Width = 400.0;
                // Toasts are marshalled onto the WPF application's dispatcher.
                cfg.Dispatcher = Application.Current.Dispatcher;
            });
    }

    public void ShowInformation(string message)
    {
        NotificationManager.ShowInformation(message, new MessageOptions
        {
            FreezeOnMouseEnter = true,
            UnfreezeOnMouseLeave = true
        });
    }

    public void ShowInformation(string message, Action onClick)
    {
        NotificationManager.ShowInformation(message, new MessageOptions
        {
            FreezeOnMouseEnter = true,
            UnfreezeOnMouseLeave = true,
            NotificationClickAction = delegate
            {
                // If onClick is null, clicking the toast does nothing.
                onClick?.Invoke();
            }
        });
    }
}

internal static class IgnoreMarker
{
    private static readonly object _lock = new object();
    private static FileStream _stream;
    private static bool _created;

    public static void Create(string folder = "PluginsData")
    {
        // The unlocked check skips the lock once the marker exists, and the second check inside
        // the lock stops two threads from both opening the file.
        if (_created)
        {
            return;
        }
        lock (_lock)
        {
            if (_created)
            {
                return;
            }
            Directory.CreateDirectory(folder);
            int id = Process.GetCurrentProcess().Id;
            // DeleteOnClose removes the file when this stream closes, so the marker lasts only as
            // long as the handle is held.
            _stream = new FileStream(Path.Combine(folder, $"{id}.lock"), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
            _created = true;
        }
    }

    public static bool ExistsFor(Process process, string folder = "PluginsData")
    {
        // Only tests whether the file name exists, not whether it is still held open.
        return File.Exists(Path.Combine(folder, $"{process.Id}.lock"));
    }
}
