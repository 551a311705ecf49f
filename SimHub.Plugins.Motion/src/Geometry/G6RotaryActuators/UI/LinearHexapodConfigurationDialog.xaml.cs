/*
 * A WPF dialog that edits a Geometry6DOFsStewartLinear on a working object set by SetGeometry, and
 * copies its settings back to the source geometry only after OK passes a check and a confirmation.
 * Loading starts a 10 ms render-priority timer that calls RunSimulation on the working settings,
 * then runs AssignPositionsCore and turns on UseAsync for HexapodSettings. Unloading stops the
 * timer, turns UseAsync off and runs AssignPositionsCore again. SetGeometry must be called before
 * load, since those handlers dereference Geometry directly. CancelAsync returns true only when the
 * user answers Yes.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry.G6Stewart;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TaltaZa;

namespace SimHub.Plugins.Motion.Geometry.G6RotaryActuators.UI
{
    /// <summary>
    /// Logica di interazione per LinearHexapodConfigurationDialog.xaml
    /// </summary>
    public partial class LinearHexapodConfigurationDialog : SHDialogContentBase
    {
        /// <summary>
        /// Tick runs on the dispatcher thread at Render priority, every 10 ms while the dialog is
        /// loaded.
        /// </summary>
        private readonly DispatcherTimer timer;

        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(nameof(Geometry), typeof(Geometry6DOFsStewartLinear), typeof(LinearHexapodConfigurationDialog), new PropertyMetadata(null));

        /// <summary>
        /// Constructor.
        /// </summary>
        public LinearHexapodConfigurationDialog()
        {
            InitializeComponent();
            ShowOk = true;
            ShowCancel = true;
            Title = "Linear Hexapod Configuration";
            timer = new DispatcherTimer(DispatcherPriority.Render);
            timer.Interval = TimeSpan.FromMilliseconds(10);
            timer.Tick += Timer_Tick;
            Unloaded += new RoutedEventHandler(RotaryHexapodConfigurationDialog_Unloaded);
            Loaded += new RoutedEventHandler(RotaryHexapodConfigurationDialog_Loaded);
            Loaded += SettingsUI_Loaded;
            Unloaded += SettingsUI_Unloaded;
        }

        /// <summary>
        /// OnOk Event
        /// </summary>
        public override async Task<bool> OkAsync()
        {
            // This check comes before any prompt. With ConfigurationError set, the user only sees
            // an error box and nothing is copied.
            if (this.Geometry.Settings.ConfigurationError)
            {
                await SHMessageBox.Show(this,
                    "There is an error in the configuration of the hexapod. Please check the settings.",
                    "Configuration Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);

                return false;
            }

            var result = await SHMessageBox.Show(this,
                "Do you want to continue and save your changes.",
                "Configuration saving",
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question);

            // Only Cancel stops the save; any other answer from the OK/Cancel box goes on to the
            // copy.
            if (result == System.Windows.Forms.DialogResult.Cancel)
            {
                return false;
            }

            // The settings object is filled in place from the working copy's JSON, which keeps the
            // SourceGeometry.Settings instance that other code may hold.
            JsonConvert.PopulateObject(this.Geometry.Settings.ToJson(), SourceGeometry.Settings);

            return true;
        }

        /// <summary>
        /// OnCancel Event
        /// </summary>
        public override async Task<bool> CancelAsync()
        {
            var result = await SHMessageBox.Show(this,
                "Are you sure you want to cancel? All changes will be lost.",
                "Cancel Configuration",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                return true;
            }

            return false;
        }

        private void SettingsUI_Unloaded(object sender, RoutedEventArgs e)
        {
            // Turning UseAsync off first means this last AssignPositionsCore call runs with it
            // off.
            Geometry.HexapodSettings.UseAsync = false;
            Geometry.HexapodSettings.AssignPositionsCore();
        }

        private void SettingsUI_Loaded(object sender, RoutedEventArgs e)
        {
            Geometry.HexapodSettings.AssignPositionsCore();
            Geometry.HexapodSettings.UseAsync = true;
        }

        private void RotaryHexapodConfigurationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Start();
        }

        private void RotaryHexapodConfigurationDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Geometry?.Settings?.RunSimulation();
        }

        public void SetGeometry(Geometry6DOFsStewartLinear geometry)
        {
            // The bindings, the timer and the handlers all act on the value JsonClone returns.
            // SourceGeometry is changed only in OkAsync.
            Geometry = geometry.JsonClone();
            SourceGeometry = geometry;
        }

        public Geometry6DOFsStewartLinear SourceGeometry { get; private set; }

        public Geometry6DOFsStewartLinear Geometry
        {
            get { return (Geometry6DOFsStewartLinear)GetValue(GeometryProperty); }
            private set { SetValue(GeometryProperty, value); }
        }
    }
}
