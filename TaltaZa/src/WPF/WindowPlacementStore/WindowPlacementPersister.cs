using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace TaltaZa.WPF.WindowPlacementStore
{
    /// <summary>
    /// Win32 WINDOWPLACEMENT as the placement store saves it.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;

        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [Serializable]
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }

    /// <summary>
    /// What is stored for a window: its placement and the values the window adds in OnSave.
    /// </summary>
    public class PlacementSettings
    {
        public WINDOWPLACEMENT Placement { get; set; }

        public Dictionary<string, object> CustomSettings { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// Restores a window where it was last closed: attached to a window, it applies the stored
    /// placement when the window gets its handle and stores it again when the window closes.
    /// Windows are told apart by their type.
    /// </summary>
    public abstract class WindowPlacementPersister
    {
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement")]
        private static extern bool NativeGetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", EntryPoint = "SetWindowPlacement")]
        private static extern bool NativeSetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        private Window window;

        /// <summary>
        /// Raised with the stored settings (null when none) before the placement is applied.
        /// </summary>
        public event EventHandler<PlacementSettings> BeforeLoad;

        /// <summary>
        /// Raised when the window closes, before the settings are stored, so the window can add
        /// its own values to CustomSettings.
        /// </summary>
        public event EventHandler<PlacementSettings> OnSave;

        protected string Key => window?.GetType().FullName;

        protected abstract PlacementSettings Load(string key);

        protected abstract void Save(string key, PlacementSettings settings);

        public static bool GetWindowPlacement(IntPtr hwnd, out WINDOWPLACEMENT placement)
        {
            return NativeGetWindowPlacement(hwnd, out placement);
        }

        public static bool SetWindowPlacement(IntPtr hwnd, ref WINDOWPLACEMENT placement)
        {
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            placement.flags = 0;
            return NativeSetWindowPlacement(hwnd, ref placement);
        }

        /// <summary>
        /// The stored settings of the attached window; null when none were stored.
        /// </summary>
        public PlacementSettings GetSetting()
        {
            return Key == null ? null : Load(Key);
        }

        public WindowPlacementPersister Attach(Window window)
        {
            this.window = window;
            window.SourceInitialized += Window_SourceInitialized;
            window.Closing += Window_Closing;
            return this;
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            var settings = GetSetting();
            BeforeLoad?.Invoke(this, settings);
            if (settings == null || settings.Placement.length == 0)
            {
                return;
            }
            var placement = settings.Placement;
            // A window closed while minimised comes back in its normal state.
            if (placement.showCmd == SW_SHOWMINIMIZED)
            {
                placement.showCmd = SW_SHOWNORMAL;
            }
            SetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (e.Cancel)
            {
                return;
            }
            GetWindowPlacement(new WindowInteropHelper(window).Handle, out var placement);
            var settings = new PlacementSettings { Placement = placement };
            OnSave?.Invoke(this, settings);
            Save(Key, settings);
        }
    }

    /// <summary>
    /// Stores the placements as one JSON file per window type under PluginsData\Common.
    /// </summary>
    public class JsonPlacementPersister : WindowPlacementPersister
    {
        private const string Folder = @"PluginsData\Common\WindowsPlacement";

        private static string FileName(string key) => System.IO.Path.Combine(Folder, key + ".json");

        protected override PlacementSettings Load(string key)
        {
            try
            {
                return FileName(key).FromJsonFile<PlacementSettings>();
            }
            catch (Exception e)
            {
                Logger.Log.Warn("Window placement of " + key + " could not be read: " + e.Message);
                return null;
            }
        }

        protected override void Save(string key, PlacementSettings settings)
        {
            try
            {
                settings.ToJsonFile(FileName(key));
            }
            catch (Exception e)
            {
                Logger.Log.Warn("Window placement of " + key + " could not be saved: " + e.Message);
            }
        }
    }
}
