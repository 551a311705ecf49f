/*
 * Opens, toggles and closes the auxiliary windows tied to one motion device. Each window lives in
 * its own field while open, and each Closed handler clears that field, so a null field is how the
 * class knows a window must be created again. The compact, status and data views act as toggles:
 * the first call creates the window, and later calls restore it if minimized or minimize it
 * otherwise. Most of this work is marshalled through the application dispatcher so it can be
 * called from non-UI threads.
 */
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.Models;
using SimHub.Plugins.Motion.MotionCompensation;
using SimHub.Plugins.Motion.UI;
using SimHub.Plugins.Motion.UI.CompactView;
using SimHub.Plugins.UI;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using TaltaZa.WPF.WindowHelper;

namespace Simhub.Plugins.Motion.Settings
{
    public class MotionDeviceViewsManager
    {
        MotionProfileCompactViewWindow compactViewWindow = null;
        PositionStatus statusViewWindow = null;
        InputDataView dataViewWindow = null;
        private MMFMonitor MMFMonitor;
        private Window Geometry3dView;

        public MotionDeviceViewsManager(MotionDevice motionDevice)
        {
            MotionDevice = motionDevice;
        }

        public MotionDevice MotionDevice { get; }

        internal void OpenMCViewer()
        {
            if (MMFMonitor == null)
            {
                MMFMonitor = new MMFMonitor(MotionDevice);
                // The stay-on-top choice is read from the device's viewer settings here and
                // written back on close, so it persists between openings.
                MMFMonitor.Topmost = MotionDevice.MMFViewerSettings.TopMost;
                MMFMonitor.Show();
                MMFMonitor.Closed += delegate (object s, System.EventArgs e)
                {
                    MotionDevice.MMFViewerSettings.TopMost = (s as Window).Topmost;
                    MMFMonitor = null;
                };
            }
            else
            {
                // When the window is already open, this raises it to the top of the z-order
                // without moving or resizing it, rather than making a second one.
                Taskbar.SetWindowPos(new WindowInteropHelper(MMFMonitor).Handle, (IntPtr)0, 0, 0, 0, 0, Taskbar.SetWindowPosFlags.SWP_NOSIZE | Taskbar.SetWindowPosFlags.SWP_NOMOVE | Taskbar.SetWindowPosFlags.SWP_SHOWWINDOW);
            }
        }

        /// <summary>
        /// Shows a modal motion compensation dialog over the owner. When sensorPage is true, it
        /// opens on the sensor page. The task completes when the dialog closes.
        /// </summary>
        internal async Task OpenMCSettings(FrameworkElement owner, bool sensorPage = false)
        {
            var mcSettingsWindow = new MotionCompensationDialog
            {
                MotionDevice = MotionDevice.MotionPluginSettings.CurrentDevice
            };
            if (sensorPage)
            {
                mcSettingsWindow.ActivateSensorPage();
            }

            await mcSettingsWindow.ShowDialogAsync(owner, DialogOptions.None);
        }

        /// <summary>
        /// This view is replaced, not toggled. Any existing window is closed first, and its Closed
        /// handler clears the field before the new window is stored.
        /// </summary>
        internal void Open3DView()
        {
            // Close the old window if it exists
            Geometry3dView?.Close();

            // Create a new window with SHMetroWindow
            var window = new SHMetroWindow
            {
                Topmost = true,
                Title = "Geometry 3D View",
                Width = 800,
                Height = 600,
                Content = MotionDevice.GetGeometry(MotionTarget.Primary).Get3DView()
            };

            window.Closed += (s, e) => Geometry3dView = null;
            window.Show();

            Geometry3dView = window;
        }

        /// <summary>
        /// Refreshes content only while the 3D window is open. If the primary geometry no longer
        /// supplies a view, the window is closed and its handler clears the field.
        /// </summary>
        public void Update3DView()
        {
            if (Geometry3dView != null)
            {
                var view = MotionDevice.GetGeometry(MotionTarget.Primary).Get3DView();
                if (view != null)
                {
                    Geometry3dView.Content = view;
                }

                else
                    Geometry3dView?.Close();
            }
        }

        /// <summary>
        /// Close must run on the UI thread that owns the window, hence the synchronous dispatcher
        /// call.
        /// </summary>
        private void CloseMCView()
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                MMFMonitor?.Close();
            });
        }

        internal void CloseCompactView()
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                compactViewWindow?.Close();
            });
        }

        internal void CloseStatusView()
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                statusViewWindow?.Close();
            });
        }

        internal void CloseGameDataView()
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                dataViewWindow?.Close();
            });
        }

        internal void OpenCompactView()
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                if (compactViewWindow == null)
                {
                    compactViewWindow ??= new MotionProfileCompactViewWindow(MotionDevice.CompactViewSettings)
                    {
                        Title = "Motion profile",

                        Content = new CompactViewUI() { MotionDevice = MotionDevice.CurrentProfile.Settings },
                        Width = 800,
                        Topmost = true,
                    };
                    // WPF only accepts AllowsTransparency before the window is first shown, so
                    // this must stay ahead of Show.
                    compactViewWindow.AllowsTransparency = true;
                    // With ShowActivated false, the window appears without taking focus from the
                    // active window.
                    compactViewWindow.ShowActivated = false;
                    compactViewWindow.Show();
                    compactViewWindow.SourceInitialized += delegate (object s, System.EventArgs e)
                    {
                        // Hack to grab topmost
                        (s as Window).Topmost = true;

                        (s as Window).Topmost = false;
                        (s as Window).Topmost = true;

                    };

                    // Clearing the field on close lets the next call build a fresh window.
                    compactViewWindow.Closed += CompactViewWindow_Closed;

                }
                else
                {
                    if (compactViewWindow.WindowState == WindowState.Minimized)
                    {
                        // Show followed by restore brings a minimized window back. Flipping
                        // Topmost off and on forces it to the front, and then the saved Topmost
                        // value is put back.
                        compactViewWindow.Show();
                        SystemCommands.RestoreWindow(compactViewWindow);
                        var topmost = compactViewWindow.Topmost;
                        compactViewWindow.Topmost = false;
                        compactViewWindow.Topmost = true;
                        compactViewWindow.Topmost = topmost;
                    }
                    else
                    {
                        // A visible window is minimized by this same call, so repeated calls
                        // alternate between minimized and restored.
                        SystemCommands.MinimizeWindow(compactViewWindow);
                    }
                }
            });
        }

        private void CompactViewWindow_Closed(object sender, System.EventArgs e)
        {
            compactViewWindow = null;
        }

        /// <summary>
        /// Follows the same create-or-toggle pattern as the compact view, bound to the current
        /// profile's settings.
        /// </summary>
        internal void OpenStatusView()
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                if (statusViewWindow == null)
                {
                    statusViewWindow ??= new PositionStatus()
                    {
                        MotionDevice = MotionDevice.CurrentProfile.Settings
                    };
                    statusViewWindow.Closed += delegate (object s, System.EventArgs e)
                    {
                        statusViewWindow = null;
                    };
                    statusViewWindow.ShowActivated = false;
                    statusViewWindow.Show();
                }
                else
                {
                    if (statusViewWindow.WindowState == WindowState.Minimized)
                    {
                        statusViewWindow.Show();
                        SystemCommands.RestoreWindow(statusViewWindow);
                        var topmost = statusViewWindow.Topmost;
                        statusViewWindow.Topmost = false;
                        statusViewWindow.Topmost = true;
                        statusViewWindow.Topmost = topmost;
                    }
                    else
                    {
                        SystemCommands.MinimizeWindow(statusViewWindow);
                    }
                }
            });
        }

        /// <summary>
        /// Closes the compact, motion compensation, status and 3D windows. The data view is closed
        /// separately through CloseGameDataView.
        /// </summary>
        internal void CloseChildViews()
        {
            CloseCompactView();
            CloseMCView();
            CloseStatusView();
            Geometry3dView?.Close();
        }

        /// <summary>
        /// Follows the same create-or-toggle pattern, bound to the plugin settings of the current
        /// profile.
        /// </summary>
        internal void OpenDataView()
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                if (dataViewWindow == null)
                {
                    dataViewWindow ??= new InputDataView()
                    {
                        MotionPluginSettings = MotionDevice.CurrentProfile.Settings.MotionPluginSettings
                    };
                    dataViewWindow.Closed += delegate (object s, System.EventArgs e)
                    {
                        dataViewWindow = null;
                    };
                    dataViewWindow.ShowActivated = false;
                    dataViewWindow.Show();
                }
                else
                {
                    if (dataViewWindow.WindowState == WindowState.Minimized)
                    {
                        dataViewWindow.Show();
                        SystemCommands.RestoreWindow(dataViewWindow);
                        var topmost = dataViewWindow.Topmost;
                        dataViewWindow.Topmost = false;
                        dataViewWindow.Topmost = true;
                        dataViewWindow.Topmost = topmost;
                    }
                    else
                    {
                        SystemCommands.MinimizeWindow(dataViewWindow);
                    }
                }
            });
        }

        internal void Close3DView()
        {
            Geometry3dView?.Close();
        }
    }
}
