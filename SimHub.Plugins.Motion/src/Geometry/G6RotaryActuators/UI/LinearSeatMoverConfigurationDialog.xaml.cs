/*
 * A WPF dialog for a Geometry2DOFSeatMoverLinear that, while loaded, calls RunSimulation on the
 * geometry's settings every 10 ms through a render-priority dispatcher timer. Geometry has a
 * public setter, and the ticks act on the assigned object itself; there is no clone and no
 * override of OK or cancel.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry.SeatMovers;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Threading;

namespace SimHub.Plugins.Motion.Geometry.G6RotaryActuators.UI
{
    /// <summary>
    /// Logica di interazione per LinearSeatMoverConfigurationDialog.xaml
    /// </summary>
    public partial class LinearSeatMoverConfigurationDialog : SHDialogContentBase
    {
        private readonly DispatcherTimer timer;
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(nameof(Geometry), typeof(Geometry2DOFSeatMoverLinear), typeof(LinearSeatMoverConfigurationDialog), new PropertyMetadata(null));

        /// <summary>
        /// Constructor.
        /// </summary>
        public LinearSeatMoverConfigurationDialog()
        {
            InitializeComponent();
            ShowOk = true;
            timer = new DispatcherTimer(DispatcherPriority.Render);
            timer.Interval = TimeSpan.FromMilliseconds(10);
            timer.Tick += Timer_Tick;
            // Stopping the timer on Unloaded keeps it from calling RunSimulation after the dialog
            // leaves the visual tree.
            Unloaded += new RoutedEventHandler(RotarySeatMoverConfigurationDialog_Unloaded);
            Loaded += new RoutedEventHandler(RotarySeatMoverConfigurationDialog_Loaded);
        }

        private void RotarySeatMoverConfigurationDialog_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Start();
        }

        private void RotarySeatMoverConfigurationDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The null-conditional calls let the timer tick harmlessly before Geometry or its
            // Settings is assigned, since nothing else in this dialog requires them.
            Geometry?.Settings?.RunSimulation();
        }

        public Geometry2DOFSeatMoverLinear Geometry
        {
            get { return (Geometry2DOFSeatMoverLinear)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }
    }
}
