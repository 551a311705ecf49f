/*
 * WPF user control for the Interhaptics balance settings. It exposes the output manager as a
 * dependency property so the XAML can bind to it. The output manager creates this control with
 * itself assigned.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.InterHaptics
{
    /// <summary>
    /// Interaction logic for InterHapticsAreaSettings.xaml
    /// </summary>
    public partial class InterHapticsAreaSettings : UserControl
    {

        /// <summary>
        /// Registered with a null default and no change callback, so setting OutputManager only
        /// updates bindings.
        /// </summary>
        public static readonly DependencyProperty OutputManagerProperty = DependencyProperty.Register(nameof(OutputManager), typeof(InterhapticsOutputManager), typeof(InterHapticsAreaSettings), new UIPropertyMetadata(default(InterhapticsOutputManager)));

        public InterHapticsAreaSettings()
        {
            InitializeComponent();
        }

        public InterhapticsOutputManager OutputManager
        {
            get { return (InterhapticsOutputManager)this.GetValue(OutputManagerProperty); }
            set { this.SetValue(OutputManagerProperty, value); }
        }


    }
}
