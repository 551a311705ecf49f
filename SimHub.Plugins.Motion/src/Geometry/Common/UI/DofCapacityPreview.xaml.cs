/*
 * WPF control carrying Low and High doubles and a DisplayName string as dependency properties for
 * its XAML to bind. Low and High default to 0.0 and the name defaults to "DOF".
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.Common.UI
{
    public partial class DofCapacityPreview : UserControl
    {
        /// <summary>
        /// Defaults are written as 0.0 because a dependency property's default must match its
        /// registered type, and an int literal here would throw at registration.
        /// </summary>
        public static readonly DependencyProperty LowProperty = DependencyProperty.Register(nameof(Low), typeof(double), typeof(DofCapacityPreview), new PropertyMetadata(0.0));
        public static readonly DependencyProperty HighProperty = DependencyProperty.Register(nameof(High), typeof(double), typeof(DofCapacityPreview), new PropertyMetadata(0.0));
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register(nameof(DisplayName), typeof(string), typeof(DofCapacityPreview), new PropertyMetadata("DOF"));

        public DofCapacityPreview()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The setter only stores the value; nothing here checks that Low is below High.
        /// </summary>
        public double Low
        {
            get => (double)GetValue(LowProperty);
            set => SetValue(LowProperty, value);
        }

        public double High
        {
            get => (double)GetValue(HighProperty);
            set => SetValue(HighProperty, value);
        }

        public string DisplayName
        {
            get => (string)GetValue(DisplayNameProperty);
            set => SetValue(DisplayNameProperty, value);
        }
    }
}
