/*
 * Opens overlay layouts by wrapping an OverlayLayout in an OverlayLayoutManager, then calling
 * Start before ShowEditor. The parameterless CreateOverlayLayout and LoadOverlayLayout first call
 * CloseOverlays, which offers to close any open layout control windows, and they abandon the open
 * if the user cancels. Plugin settings decide whether the main window and the editor controls are
 * minimized.
 */
using SimHub.Plugins.Styles;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays
{
    public static class OverlayLayoutHelper
    {
        public static async Task CreateOverlayLayout()
        {
            // CloseOverlays returns true when the user declined, so nothing new is opened.
            if (await CloseOverlays()) return;

            var layout = new OverlayLayoutManager(OverlayLayout.Create());
            layout.Start();
            layout.ShowEditor();
            // Minimizes the main window regardless of the setting that gates this in the other
            // methods.
            Application.Current.MainWindow.WindowState = WindowState.Minimized;

            await layout.StartEdit();
        }

        /// <summary>
        /// Skips CloseOverlays, so this layout opens even while another layout is open.
        /// </summary>
        public static async Task CreateOverlayLayout(GraphicalDashItem item)
        {
            var layout = new OverlayLayoutManager(OverlayLayout.Create());
            layout.Start();
            layout.AddOverlay(item);
            layout.ShowEditor();
            if (GraphicalDashPlugin.GetSettings().MinimizeSimHubWindowOnLayoutLoad) Application.Current.MainWindow.WindowState = WindowState.Minimized;

            await layout.StartEdit();
        }

        public static async Task<OverlayLayoutManager> LoadOverlayLayout(OverlayLayout model, bool forceMinimizeEditor = false, bool doNotMinimizeMainwindow = false, bool isAutomaticStart = false)
        {
            // Returns null when the user keeps the current layout, so callers must check for null.
            if (await CloseOverlays()) return null;
            if (GraphicalDashPlugin.GetSettings().MinimizeSimHubWindowOnLayoutLoad && !doNotMinimizeMainwindow) Application.Current.MainWindow.WindowState = WindowState.Minimized;


            var layout = new OverlayLayoutManager(model, isAutomaticStart);
            layout.Start();
            layout.ShowEditor(false);
            // The editor is minimized if either the setting or forceMinimizeEditor is true.
            if (GraphicalDashPlugin.GetSettings().MinimizeOverlayEditorOnLoad | forceMinimizeEditor) layout.MinimizeControls();

            return layout;
        }

        /// <summary>
        /// Returns true only when a layout control window exists and the dialog result is not OK;
        /// with no window it returns false without asking.
        /// </summary>
        private static async Task<bool> CloseOverlays()
        {
            var cancel = false;
            var layoutWindows = Application.Current.Windows.OfType<OverlayLayoutControlWindow>().ToList();
            if (layoutWindows.Count > 0)
            {
                // On OK, each found control window is closed before the caller opens the new
                // layout.
                if (DialogResult.OK == await SHMessageBox.Show(
                        "A layout is already opened, do you want to close the current one ?",
                        "SimHub",
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Question))
                    layoutWindows.ForEach(i => i.Close());
                else
                    cancel = true;
            }
            return cancel;
        }
    }
}
