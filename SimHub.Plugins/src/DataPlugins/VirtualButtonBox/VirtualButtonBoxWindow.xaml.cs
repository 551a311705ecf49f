/*
 * Shows a window of buttons whose presses reach the plugin manager as named inputs. A plugin
 * creates the window and places it under the main window. On Loaded, the window clears its
 * system-menu style bit through Win32. Preview mouse down and up on a child of grd trigger a press
 * and a release, named with one letter taken from the child's position. Init creates the window
 * only while none exists, and shows it now or once the main window becomes visible. FinalizePlugin
 * closes the window and drops the reference.
 */
using SimHub.Plugins.Properties;
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Interop;

namespace SimHub.Plugins.DataPlugins.VirtualButtonBox
{
    /// <summary>
    /// Logique d'interaction pour VirtualButtonBoxWindow.xaml
    /// </summary>
    public partial class VirtualButtonBoxWindow
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public VirtualButtonBoxWindow()
        {
            InitializeComponent();
            Loaded += VirtualButtonBoxWindow_Loaded;
        }

        private void VirtualButtonBoxWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            // The handle is only available after load. The current style is read first so that
            // only WS_SYSMENU is cleared and every other bit is kept.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void Button_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void Button_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The child index is turned into a letter: index 0 gives "A" and 2 gives "C". A sender not
        /// found in grd gives -1, which yields "@".
        /// </summary>
        string getName(object sender) => new string((char)('A' + this.grd.Children.IndexOf(sender as System.Windows.UIElement)), 1);


        /// <summary>
        /// Press and release both use getName, so each pair reports the same input name to the
        /// plugin manager.
        /// </summary>
        private void Button_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e) => PluginManager.Instance.TriggerInputPress(this.getName(sender), typeof(VirtualButtonBoxPlugin));

        private void Button_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e) => PluginManager.Instance.TriggerInputRelease(this.getName(sender), typeof(VirtualButtonBoxPlugin));
    }

    public class VirtualButtonBoxPlugin
    {
        public PluginManager PluginManager { get; set; }

        public VirtualButtonBoxWindow Window { get; private set; } = null;

        public void End(PluginManager pluginManager)
        {
        }

        /// <summary>
        /// This assumes Init created the window; the reference is cleared so a later Init can build
        /// a new one.
        /// </summary>
        public void FinalizePlugin()
        {
            this.Window.Close();
            this.Window = null;
        }

        public void Init(PluginManager pluginManager)
        {
            if (this.Window == null)
            {
                this.Window = new VirtualButtonBoxWindow();
                if (System.Windows.Application.Current.MainWindow.IsVisible)
                {
                    this.Window.Show();
                    this.Window.Owner = System.Windows.Application.Current.MainWindow;
                }
                else
                    System.Windows.Application.Current.MainWindow.IsVisibleChanged += this.Owner_IsVisibleChanged;
            }
        }

        private void Owner_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (System.Windows.Application.Current.MainWindow.IsVisible)
            {
                this.Window.Owner = System.Windows.Application.Current.MainWindow;
                this.Window.Show();
                // The handler unsubscribes after the first visible change, so the deferred show
                // happens only once.
                System.Windows.Application.Current.MainWindow.IsVisibleChanged -= this.Owner_IsVisibleChanged;
            }
        }

        public void SaveSettings()
        {
        }
    }

    public class Button
    {
        string Action { get; set; }
    }
}
