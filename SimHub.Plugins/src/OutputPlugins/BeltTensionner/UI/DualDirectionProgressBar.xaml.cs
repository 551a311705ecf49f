using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.BeltTensionner.UI
{
    /// <summary>
    /// Logique d'interaction pour DualDirectionProgressBar.xaml
    /// </summary>
    public partial class DualDirectionProgressBar
    {
        /// <summary>
        /// When false, the default, the bar is laid out horizontally.
        /// </summary>
        public static readonly DependencyProperty VerticalProperty = DependencyProperty.Register(
            nameof(Vertical), typeof(bool), typeof(DualDirectionProgressBar), new PropertyMetadata(false, Redraw));

        /// <summary>
        /// Maximum defaults to 100, and Value sits on the same scale on either side of zero.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(DualDirectionProgressBar), new PropertyMetadata(100d, Redraw));


        /// <summary>
        /// Value defaults to 0, which draws nothing on either side.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(DualDirectionProgressBar), new PropertyMetadata(0d, Redraw));

        public bool Vertical
        {
            get => (bool)GetValue(VerticalProperty);
            set => SetValue(VerticalProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }


        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public DualDirectionProgressBar()
        {
            InitializeComponent();
            Draw();
        }

        private static void Redraw(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((DualDirectionProgressBar)d).Draw();

        /// <summary>
        /// Splits container2 in four cells, two a half: gd0 fills the part of the negative half next
        /// to the middle, gd1 that of the positive half, each as the fraction |Value| / Maximum (at
        /// most 1) on its side. Horizontal: negative on the left; vertical: positive on top.
        /// </summary>
        private void Draw()
        {
            double fraction = Maximum > 0 ? Math.Abs(Value) / Maximum : 0;
            fraction = fraction > 0 ? Math.Min(fraction, 1) : 0; // NaN draws nothing
            double negative = Value < 0 ? fraction : 0;
            double positive = Value > 0 ? fraction : 0;
            double[] cells = Vertical ? new[] { 1 - positive, positive, negative, 1 - negative } : new[] { 1 - negative, negative, positive, 1 - positive };

            container2.ColumnDefinitions.Clear();
            container2.RowDefinitions.Clear();
            foreach (double cell in cells)
            {
                GridLength length = new GridLength(cell, GridUnitType.Star);
                if (Vertical)
                    container2.RowDefinitions.Add(new RowDefinition { Height = length });
                else
                    container2.ColumnDefinitions.Add(new ColumnDefinition { Width = length });
            }

            Grid.SetColumn(gd0, Vertical ? 0 : 1);
            Grid.SetRow(gd0, Vertical ? 2 : 0);
            Grid.SetColumn(gd1, Vertical ? 0 : 2);
            Grid.SetRow(gd1, Vertical ? 1 : 0);
        }
    }
}
