namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.PitchRoll
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class PitchRollAxisSettingsEditor : UserControl
    {
        public PitchRollAxisSettingsEditor()
        {
            this.InitializeComponent();
        }

        // Using a DependencyProperty as the backing store for Axis.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AxisProperty =
            DependencyProperty.Register("Axis", typeof(PitchAxis), typeof(PitchRollAxisSettingsEditor), new PropertyMetadata(null));

        /// <summary>
        /// The axis whose settings this panel edits. RollAxis derives from PitchAxis, so it passes
        /// itself here too. A new editor is created each time SettingsControl is read.
        /// </summary>
        public PitchAxis Axis
        {
            get { return (PitchAxis)GetValue(AxisProperty); }
            set { SetValue(AxisProperty, value); }
        }
    }
}
