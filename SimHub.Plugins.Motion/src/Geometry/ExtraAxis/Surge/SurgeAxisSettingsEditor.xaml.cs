/*
 * Code-behind for the surge settings view, exposing the SurgeAxis it edits as a dependency
 * property that SurgeAxis.SettingsControl sets on each newly created editor.
 */
namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Surge
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SurgeAxisSettingsEditor.xaml
    /// </summary>
    public partial class SurgeAxisSettingsEditor : UserControl
    {
        public SurgeAxisSettingsEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered under the CLR property's name with SurgeAxis as its type, so bindings can use
        /// it by that name.
        /// </summary>
        public static readonly DependencyProperty SurgeAxisProperty =
            DependencyProperty.Register(nameof(SurgeAxis), typeof(SurgeAxis), typeof(SurgeAxisSettingsEditor));
        public SurgeAxis SurgeAxis
        {
            get { return (SurgeAxis)GetValue(SurgeAxisProperty); }
            set { SetValue(SurgeAxisProperty, value); }
        }


    }
}
