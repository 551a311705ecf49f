/*
 * Code-behind for the hardware display settings screen. On each DataContext change it wraps the
 * bound SerialDashPluginSettings in a fresh HardwareSettingsModel for the inner view. While the
 * screen is loaded, a one-second timer copies the dash controller's connected devices into that
 * model. Scan notifications from the plugin are also marshalled into the model's scan list.
 * Unloading stops the timer and unsubscribes, and the next load starts both again. Toggle buttons
 * in the tach calibration list behave like a radio group that drives the tach test value.
 */
using System.Collections.Generic;
using System.Linq;
using SerialDash;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.IO;

namespace SimHub.Plugins.OutputPlugins.Dash.WPFUI
{
    /// <summary>
    /// Interaction logic for DisplaySettings.xaml
    /// </summary>
    public partial class DisplaySettings : UserControl
    {
        public HardwareSettingsModel Model { get; private set; }

        /// <summary>
        /// Created in Loaded and set to null in Unloaded, so it exists only while the control is in
        /// the visual tree.
        /// </summary>
        public DispatcherTimer DispatcherTimer { get; private set; }

        public DisplaySettings()
        {
            InitializeComponent();

            DataContextChanged += DisplaySettings_DataContextChanged;
            Loaded += DisplaySettings_Loaded;
            Unloaded += DisplaySettings_Unloaded;

            // "Animation" is always the first choice. After it comes the name without extension of
            // each .matrixfont file in MatrixFonts, a path relative to the process's current
            // directory.
            var fonts = new List<string>();
            fonts.Add("Animation");
            if (Directory.Exists("MatrixFonts"))
            {
                var files = Directory.GetFiles("MatrixFonts", "*.matrixfont");
                foreach (var file in files)
                {
                    fonts.Add(Path.GetFileNameWithoutExtension(file));
                }
            }
            else
            {
                // With no folder, the list holds only "Animation". The empty folder is created
                // here, ready for font files.
                Directory.CreateDirectory("MatrixFonts");
            }
            cbMatrixFonts.ItemsSource = fonts;
        }

        private void DisplaySettings_Loaded(object sender, RoutedEventArgs e)
        {
            // The null check keeps a second Loaded without an Unloaded between them from creating
            // a second timer.
            if (DispatcherTimer == null)
            {
                DispatcherTimer = new DispatcherTimer();
                DispatcherTimer.Interval = System.TimeSpan.FromMilliseconds(1000);
                DispatcherTimer.IsEnabled = true;
                DispatcherTimer.Tick += DispatcherTimer_Tick;
            }

            // Each port the scanner tries is added to the scan list while the screen is loaded.
            if (SerialDashPlugin.Instance != null)
            {
                // Removing before adding keeps repeated Loaded events from subscribing the handler
                // twice.
                SerialDashPlugin.Instance.ScanStarted -= SerialDashPlugin_ScanStarted;
                SerialDashPlugin.Instance.ScanStarted += SerialDashPlugin_ScanStarted;
            }
        }


        private void DisplaySettings_Unloaded(object sender, RoutedEventArgs e)
        {
            if (DispatcherTimer != null)
            {
                DispatcherTimer.IsEnabled = false;
                DispatcherTimer.Tick -= DispatcherTimer_Tick;
                // Cleared so that the next Loaded builds a new timer.
                DispatcherTimer = null;
            }

            if (SerialDashPlugin.Instance != null)
            {
                SerialDashPlugin.Instance.ScanStarted -= SerialDashPlugin_ScanStarted;
            }
        }

        /// <summary>
        /// Raised by the scanning task, off the UI thread, so the list is filled on the dispatcher. The scanner
        /// tries the ports again on each pass, so a port's earlier entry gives way to its latest one.
        /// </summary>
        private void SerialDashPlugin_ScanStarted(object sender, ScanStatus e)
        {
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                var scan = Model?.DevicesScan;
                // ToList copies the matches first, so entries are removed without changing the
                // collection while it is being enumerated. With no Model, nothing is added.
                scan?.Where(i => i.PortName == e.PortName).ToList().ForEach(i => scan.Remove(i));
                scan?.Add(e);
            }));
        }

        private void DispatcherTimer_Tick(object sender, System.EventArgs e)
        {
            var controller = (SerialDashPlugin.Instance)?.DashController;
            if (controller != null)
            {
                // Null slots in the controller's list are dropped, and a new list is assigned on
                // each tick.
                Model.ConnectedDevices = controller.ConnectedDevices.Where(i => i != null).ToList();
            }
        }

        private void DisplaySettings_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the new DataContext is not a SerialDashPluginSettings, both Settings and
            // MultipleUsbSettings end up null.
            Model = new HardwareSettingsModel
            {
                Settings = e.NewValue as SerialDashPluginSettings,
                MultipleUsbSettings = (e.NewValue as SerialDashPluginSettings)?.MultipleArduinoSettings,
            };


            // Only the inner element gets the model. The control's own DataContext stays the raw
            // settings object.
            sv.DataContext = Model;
        }

        /// <summary>
        /// The port lists' Apply: the dash restarts its scan with them.
        /// </summary>
        private void scanSettings_ApplyClicked(object sender, RoutedEventArgs e)
        {
            SerialDashPlugin.Instance?.ResetDash();
        }

        /// <summary>
        /// The tach test toggle that was checked last. It is used to uncheck it when another one is
        /// checked.
        /// </summary>
        private FrameworkElement oldRpmTest = null;

        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Unchecking the previous button runs its Unchecked handler, which sets the test value
            // to 0. Because that happens first, the new button's value assigned afterwards is the
            // one that stays.
            if (oldRpmTest != null && oldRpmTest != sender as FrameworkElement)
                (oldRpmTest as ToggleButton).IsChecked = false;
            Model.Settings.TachTestingValue = ((sender as FrameworkElement).DataContext as TachCalibrationPoint).RPM;
            oldRpmTest = sender as FrameworkElement;

        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            Model.Settings.TachTestingValue = 0;
        }

        private void testMax_Checked(object sender, RoutedEventArgs e)
        {
            if (oldRpmTest != null && oldRpmTest != sender as FrameworkElement)
                (oldRpmTest as ToggleButton).IsChecked = false;

            oldRpmTest = sender as FrameworkElement;
            // Converts thousands of RPM to RPM, cutting off any fraction. For example, 7.5 becomes
            // 7500.
            Model.Settings.TachTestingValue = (int) (Model.Settings.TachMaxkRPM * 1000);

        }

        private void testMax_Unchecked(object sender, RoutedEventArgs e)
        {
            Model.Settings.TachTestingValue = 0;
        }

    }
}
