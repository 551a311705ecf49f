/*
 * A WPF user control for editing belt axis settings. It exposes the geometry and the settings as
 * dependency properties so XAML can bind them. Its button handler starts belt calibration on the
 * geometry attached to the settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TaltaZa;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.BeltCommon
{
    public partial class BeltAxisSettingsEditor : UserControl
    {
        /// <summary>
        /// Both properties are registered with empty metadata: no default value and no change
        /// callback, so setting them runs no code in this control.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(IMotionGeometryItem), typeof(BeltAxisSettingsEditor), new PropertyMetadata());
        public static readonly DependencyProperty BeltAxisSettingsProperty = DependencyProperty.Register("BeltAxisSettings", typeof(BeltAxisSettings), typeof(BeltAxisSettingsEditor), new PropertyMetadata());

        public BeltAxisSettingsEditor()
        {
            InitializeComponent();
        }

        public IMotionGeometryItem Geometry
        {
            get { return (IMotionGeometryItem)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        public BeltAxisSettings BeltAxisSettings
        {
            get { return (BeltAxisSettings)GetValue(BeltAxisSettingsProperty); }
            set { SetValue(BeltAxisSettingsProperty, value); }
        }

        /// <summary>
        /// Reads the geometry from BeltAxisSettings.Geometry rather than from the Geometry
        /// property. It passes this control to Calibrate and awaits it from an async void event
        /// handler.
        /// </summary>
        private async void CalibrateBelt_Click(object sender, RoutedEventArgs e)
        {
            await (BeltAxisSettings.Geometry as BeltAxisBase).Calibrate(this);
        }
    }
}
