/*
 * Header toolbar control for a YawVR output. The output is held in a dependency property so the
 * XAML can bind to it, and the output's GetHeaderControls creates a new instance on each call.
 */
using SimHub.Plugins.Styles;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.YawVR.UI
{
    /// <summary>
    /// Logique d'interaction pour YawVRToolbarStatus.xaml
    /// </summary>
    public partial class YawVRToolbarStatus : UserControl
    {
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(nameof(Output), typeof(YawVROutput), typeof(YawVRToolbarStatus), new PropertyMetadata(null));

        public YawVRToolbarStatus()
        {
            InitializeComponent();
        }

        public YawVROutput Output
        {
            get => (YawVROutput)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }
    }
}
