/*
 * A WPF editor control whose HeaveAxis dependency property holds the axis being edited.
 * HeaveAxis.SettingsControl creates a new editor on each read and sets that property to the axis.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Heave
{
    /// <summary>
    /// Logique d'interaction pour HeaveAxisSettingsEditor.xaml
    /// </summary>
    public partial class HeaveAxisSettingsEditor : UserControl
    {
        /// <summary>
        /// The property defaults to null until a HeaveAxis is assigned.
        /// </summary>
        public static readonly DependencyProperty HeaveAxisProperty = DependencyProperty.Register("HeaveAxis", typeof(HeaveAxis), typeof(HeaveAxisSettingsEditor), new PropertyMetadata(null));

        public HeaveAxis HeaveAxis
        {
            get { return (HeaveAxis)GetValue(HeaveAxisProperty); }
            set { SetValue(HeaveAxisProperty, value); }
        }

        public HeaveAxisSettingsEditor()
        {
            InitializeComponent();
        }
    }
}
