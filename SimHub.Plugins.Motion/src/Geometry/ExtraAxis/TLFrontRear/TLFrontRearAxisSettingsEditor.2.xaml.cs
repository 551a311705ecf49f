/*
 * Provides the WPF settings panel for the front/rear traction-loss axis. It exposes the edited
 * axis through the Axis dependency property, so XAML bindings can reach it;
 * TLFrontRearAxis.SettingsControl sets that property on every new panel.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.TLFrontRear
{
    /// <summary>
    /// Logique d'interaction pour TLFrontRearAxisSettingsEditor.xaml
    /// </summary>
    public partial class TLFrontRearAxisSettingsEditor : UserControl
    {
        #region Axis (DependencyProperty)

        public TLFrontRearAxis Axis { get => (TLFrontRearAxis)GetValue(AxisProperty); set => SetValue(AxisProperty, value); }
        public static readonly DependencyProperty AxisProperty = DependencyProperty.Register(nameof(Axis), typeof(TLFrontRearAxis), typeof(TLFrontRearAxisSettingsEditor));

        #endregion

        public TLFrontRearAxisSettingsEditor()
        {
            InitializeComponent();
        }
    }
}
