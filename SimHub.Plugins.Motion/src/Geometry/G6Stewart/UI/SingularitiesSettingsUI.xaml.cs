/*
 * Code-behind for the singularities settings panel, which receives the hexapod settings it works
 * on through a bindable dependency property.
 */
using SimHub.Plugins.Motion.Geometry.Common.Hexapods;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.G6Stewart.UI
{
    /// <summary>
    /// Interaction logic for SingularitiesSettingsUI.xaml
    /// </summary>
    public partial class SingularitiesSettingsUI : UserControl
    {
        /// <summary>
        /// Registered under the name HexapodSettings with a null default, so the panel has no
        /// settings until it is bound or assigned.
        /// </summary>
        public static readonly DependencyProperty HexapodSettingsProperty =
        DependencyProperty.Register("HexapodSettings", typeof(IHexapodSettings), typeof(SingularitiesSettingsUI), new PropertyMetadata(null));

        public IHexapodSettings HexapodSettings
        {
            get { return (IHexapodSettings)GetValue(HexapodSettingsProperty); }
            set { SetValue(HexapodSettingsProperty, value); }
        }
        public SingularitiesSettingsUI()
        {
            InitializeComponent();
        }
    }
}
