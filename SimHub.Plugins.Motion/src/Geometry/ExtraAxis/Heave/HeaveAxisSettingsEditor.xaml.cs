namespace SimHub.Plugins.Motion.Geometry.ExtraAxis.Heave
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class HeaveAxisSettingsEditor : UserControl
    {
        public HeaveAxisSettingsEditor()
        {
            this.InitializeComponent();
        }

        // Using a DependencyProperty as the backing store for HeaveAxis.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HeaveAxisProperty =
            DependencyProperty.Register("HeaveAxis", typeof(HeaveAxis), typeof(HeaveAxisSettingsEditor), new PropertyMetadata(null));

        /// <summary>
        /// The heave axis whose settings this panel edits. HeaveAxis.SettingsControl sets it on a
        /// new editor each time that property is read.
        /// </summary>
        public HeaveAxis HeaveAxis
        {
            get { return (HeaveAxis)GetValue(HeaveAxisProperty); }
            set { SetValue(HeaveAxisProperty, value); }
        }
    }
}
