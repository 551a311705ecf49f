/*
 * A WPF dialog that edits a Geometry6DOFsStewartRotary on a working object set by SetGeometry. On
 * a confirmed OK it copies the settings back to the source and then re-runs AssignPositionsCore on
 * the source. While the dialog is loaded, a 10 ms render-priority timer calls RunSimulation on the
 * working settings, and HexapodSettings has UseAsync on. Unloading stops the timer first, then
 * turns UseAsync off and calls AssignPositionsCore. SetGeometry has to precede loading, because
 * the Loaded handlers use Geometry without a null check.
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
    /// Logica di interazione per RotaryHexapodConfigurationDialog.xaml
    /// </summary>
    public partial class RotaryHexapodConfigurationDialog : SHDialogContentBase
    {
        private readonly DispatcherTimer timer;
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(nameof(Geometry), typeof(Geometry6DOFsStewartRotary), typeof(RotaryHexapodConfigurationDialog), new PropertyMetadata(null));

        /// <summary>
        /// Constructor.
        /// </summary>
        public RotaryHexapodConfigurationDialog()
        {
            InitializeComponent();
            ShowOk = true;
            ShowCancel = true;
            Title = "Rotary Hexapod Configuration";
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
            // A configuration error ends OK with false after an error box, before the save
            // question is asked and before anything is copied.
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

            // Any result other than Cancel continues to the save.
            if (result == System.Windows.Forms.DialogResult.Cancel)
            {
                return false;
            }

            // UseAsync is cleared on the working settings before ToJson, so serialization runs
            // with it off.
            Geometry.Settings.UseAsync = false;

            // PopulateObject writes into the existing SourceGeometry.Settings object rather than
            // replacing it, so holders of that instance get the new values.
            JsonConvert.PopulateObject(this.Geometry.Settings.ToJson(), SourceGeometry.Settings);
            // This runs after the copy, so the source's HexapodSettings works from the newly
            // populated values.
            SourceGeometry.HexapodSettings.AssignPositionsCore();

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
            Geometry.HexapodSettings.UseAsync = false;
            Geometry.HexapodSettings.AssignPositionsCore();
        }

        private void SettingsUI_Loaded(object sender, RoutedEventArgs e)
        {
            // AssignPositionsCore runs here before UseAsync is turned on, and on unload it runs
            // after UseAsync is turned off.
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

        public Geometry6DOFsStewartRotary Geometry
        {
            get { return (Geometry6DOFsStewartRotary)GetValue(GeometryProperty); }
            private set { SetValue(GeometryProperty, value); }
        }

        public void SetGeometry(Geometry6DOFsStewartRotary geometry)
        {
            // The bound Geometry is whatever JsonClone returns. SourceGeometry is written only in
            // OkAsync.
            Geometry = geometry.JsonClone();
            SourceGeometry = geometry;
        }

        public Geometry6DOFsStewartRotary SourceGeometry { get; private set; }
    }
}
