/*
 * A WPF dialog for a Geometry2DOFSeatMoverRotary that drives RunSimulation on its settings every
 * 10 ms while loaded, using a render-priority dispatcher timer that is started on Loaded and
 * stopped on Unloaded. Geometry is a dependency property with a public setter and a null default,
 * and the timer works on the assigned object itself.
 */
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Geometry.G6Stewart;
using SimHub.Plugins.Motion.Geometry.SeatMovers;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Windows;
using System.Windows.Threading;
using TaltaZa;

namespace SimHub.Plugins.Motion.Geometry.G6RotaryActuators.UI
{
    /// <summary>
    /// Logica di interazione per RotarySeatMoverConfigurationDialog.xaml
    /// </summary>
    public partial class RotarySeatMoverConfigurationDialog : SHDialogContentBase
    {
        private readonly DispatcherTimer timer;
        /// <summary>
        /// The null default means the dialog holds no geometry until a caller sets Geometry. The
        /// timer copes with that through its null checks.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(nameof(Geometry), typeof(Geometry2DOFSeatMoverRotary), typeof(RotarySeatMoverConfigurationDialog), new PropertyMetadata(null));

        /// <summary>
        /// Constructor.
        /// </summary>
        public RotarySeatMoverConfigurationDialog()
        {
            InitializeComponent();
            ShowOk = true;
            timer = new DispatcherTimer(DispatcherPriority.Render);
            timer.Interval = TimeSpan.FromMilliseconds(10);
            timer.Tick += Timer_Tick;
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
            // Each tick re-reads Geometry, so assigning a new object while the dialog is loaded
            // switches the simulation to it on the next tick.
            Geometry?.Settings?.RunSimulation();
        }

        public Geometry2DOFSeatMoverRotary Geometry
        {
            get { return (Geometry2DOFSeatMoverRotary)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }
    }
}
