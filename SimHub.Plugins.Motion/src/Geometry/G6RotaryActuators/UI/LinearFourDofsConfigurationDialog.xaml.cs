/*
 * A WPF dialog that edits a GeometryFourDofsLinear through a working object set by SetGeometry,
 * and writes the result back to the source geometry only when OK is confirmed. SetGeometry must
 * run before the dialog loads, because the Loaded handlers read Geometry.FourDofsettings without a
 * null check. While the dialog is loaded, a 10 ms render-priority timer calls RunSimulation on the
 * working settings, and FourDofsettings has UseAsync on. On unload the timer stops and UseAsync is
 * turned off. OkAsync refuses to save while ConfigurationError is set, asks for confirmation, then
 * copies the working settings into SourceGeometry.Settings via JSON.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry.FourDofs;
using SimHub.Plugins.Motion.Geometry.G2Actuators;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using TaltaZa;

namespace SimHub.Plugins.Motion.Geometry.G6RotaryActuators.UI
{
    /// <summary>
    /// Logica di interazione per LinearFourDofsConfigurationDialog.xaml
    /// </summary>
    public partial class LinearFourDofsConfigurationDialog : SHDialogContentBase
    {
        /// <summary>
        /// Ticks on the UI dispatcher. It is started in Loaded and stopped in Unloaded, so the
        /// simulation only runs while the dialog is in the visual tree.
        /// </summary>
        private readonly DispatcherTimer timer;

        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(nameof(Geometry), typeof(GeometryFourDofsLinear), typeof(LinearFourDofsConfigurationDialog), new PropertyMetadata(null));

        /// <summary>
        /// Constructor.
        /// </summary>
        public LinearFourDofsConfigurationDialog()
        {
            InitializeComponent();
            ShowOk = true;
            ShowCancel = true;
            Title = "Linear FourDofs Configuration";
            timer = new DispatcherTimer(DispatcherPriority.Render);
            timer.Interval = TimeSpan.FromMilliseconds(10);
            timer.Tick += Timer_Tick;
            // Handlers for the same event run in subscription order. On load the timer starts
            // before SettingsUI_Loaded runs, and on unload it stops before SettingsUI_Unloaded
            // runs.
            Unloaded += new RoutedEventHandler(RotaryFourDofsConfigurationDialog_Unloaded);
            Loaded += new RoutedEventHandler(RotaryFourDofsConfigurationDialog_Loaded);
            Loaded += SettingsUI_Loaded;
            Unloaded += SettingsUI_Unloaded;
        }

        /// <summary>
        /// OnOk Event
        /// </summary>
        public override async Task<bool> OkAsync()
        {
            if (this.Geometry.Settings.ConfigurationError)
            {
                await SHMessageBox.Show(this,
                    "There is an error in the configuration of the FourDofs. Please check the settings.",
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

            if (result == System.Windows.Forms.DialogResult.Cancel)
            {
                return false;
            }

            // PopulateObject overwrites the properties of the existing SourceGeometry.Settings
            // instance instead of replacing it, so code holding that object sees the new values.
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
            // UseAsync is turned off first, so this last AssignPositionsCore call runs with it
            // off.
            Geometry.FourDofsettings.UseAsync = false;
            Geometry.FourDofsettings.AssignPositionsCore();
        }

        private void SettingsUI_Loaded(object sender, RoutedEventArgs e)
        {
            Geometry.FourDofsettings.AssignPositionsCore();
            Geometry.FourDofsettings.UseAsync = true;
        }

        private void RotaryFourDofsConfigurationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Start();
        }

        private void RotaryFourDofsConfigurationDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            Geometry?.Settings?.RunSimulation();
        }

        public void SetGeometry(GeometryFourDofsLinear geometry)
        {
            // Geometry holds what JsonClone returns, and it is what the bindings, the timer and
            // the handlers work on. SourceGeometry is written only by OkAsync.
            Geometry = geometry.JsonClone();
            SourceGeometry = geometry;
        }

        public GeometryFourDofsLinear SourceGeometry { get; private set; }

        public GeometryFourDofsLinear Geometry
        {
            get { return (GeometryFourDofsLinear)GetValue(GeometryProperty); }
            private set { SetValue(GeometryProperty, value); }
        }
    }
}
