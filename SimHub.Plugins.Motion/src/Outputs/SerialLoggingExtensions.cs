/*
 * Keeps one logging window per settings object in a static concurrent map and brings an already
 * visible window to the front instead of opening a second. Each window removes its own entry when
 * it closes, so the map only tracks live windows. Bringing a window forward forces Topmost on,
 * activates it, and sets Topmost back to its earlier value about 100 ms later on the UI
 * dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows;

namespace SimHub.Plugins.Motion.Outputs;

public static class SerialLoggingExtensions
{
    /// <summary>
    /// Keyed by the settings instance; a second call with the same settings finds the window stored
    /// here.
    /// </summary>
    private static readonly ConcurrentDictionary<ILoggableOutputSettings, UI.SerialLoggingWindow> _openWindows =
        new ConcurrentDictionary<ILoggableOutputSettings, UI.SerialLoggingWindow>();

    public static void ShowLoggingWindow(this ILoggableOutputSettings settings)
    {
        if (settings == null)
            return;

        if (_openWindows.TryGetValue(settings, out var existingWindow))
        {
            if (existingWindow.IsVisible)
            {
                // Window is already open — bring to front
                BringToFrontRespectingTopmost(existingWindow);
                return;
            }
            else
            {
                // A stored window that is no longer visible is dropped so that a fresh one is
                // created below.
                _openWindows.TryRemove(settings, out _);
            }
        }

        var window = new UI.SerialLoggingWindow() { SerialPortSettings = settings, Topmost = true, };

        _openWindows[settings] = window;

        // Removing the entry on Closed lets the next call open a new window instead of finding a
        // dead one.
        window.Closed += (_, __) =>
        {
            _openWindows.TryRemove(settings, out UI.SerialLoggingWindow _);
        };

        window.Show();
    }

    public static void TryCloseLoggingWindow(this ILoggableOutputSettings settings)
    {
        // The entry is removed before Close so the map no longer holds this window once it shuts.
        if (_openWindows.TryGetValue(settings, out var window))
        {
            _openWindows.TryRemove(settings, out _);
            window.Close();
        }
    }

    public static void CloseAllExistingLoggingWindows()
    {
        foreach (var kv in _openWindows)
        {
            if (kv.Value.IsVisible)
                kv.Value.Close();
        }
        // Clears entries for hidden windows too, which the loop did not close.
        _openWindows.Clear();
    }

    private static void BringToFrontRespectingTopmost(Window window)
    {
        bool originalTopmost = window.Topmost;

        window.Topmost = true;
        window.Activate();

        // Restore the original topmost state shortly after activation
        Task.Run(async () =>
        {
            await Task.Delay(100); // small delay to let focus settle
            // Topmost belongs to the UI thread, so the restore is marshalled through the
            // dispatcher after the delay.
            Application.Current?.Dispatcher.Invoke(() => window.Topmost = originalTopmost);
        });
    }
}
