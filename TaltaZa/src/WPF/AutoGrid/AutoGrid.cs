using System.Windows;
using System.Windows.Controls;

namespace TaltaZa.WPF.AutoGrid
{
    /// <summary>
    /// A Grid whose columns and rows are given as comma-separated lengths ("*,*,Auto") and whose
    /// children are placed cell after cell, row by row, in the order they are declared.
    /// </summary>
    public class AutoGrid : Grid
    {
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof(string), typeof(AutoGrid),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsMeasure, OnColumnsChanged));

        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register("Rows", typeof(string), typeof(AutoGrid),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsMeasure, OnRowsChanged));

        public string Columns { get { return (string)GetValue(ColumnsProperty); } set { SetValue(ColumnsProperty, value); } }

        public string Rows { get { return (string)GetValue(RowsProperty); } set { SetValue(RowsProperty, value); } }

        /// <summary>
        /// Empty entries are dropped, so "*,,Auto" gives two lengths; an unparsable length throws
        /// from the converter.
        /// </summary>
        private static GridLength[] Parse(string text)
        {
            var parts = (text ?? "").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            var converter = new GridLengthConverter();
            var result = new GridLength[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                result[i] = (GridLength)converter.ConvertFromInvariantString(parts[i].Trim());
            return result;
        }

        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (AutoGrid)d;
            grid.ColumnDefinitions.Clear();
            foreach (var length in Parse((string)e.NewValue))
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = length });
        }

        private static void OnRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (AutoGrid)d;
            grid.RowDefinitions.Clear();
            foreach (var length in Parse((string)e.NewValue))
                grid.RowDefinitions.Add(new RowDefinition { Height = length });
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // At least one column, so a grid without column definitions stacks children one per
            // row instead of dividing by zero.
            int columns = System.Math.Max(1, ColumnDefinitions.Count);
            int index = 0;
            // Runs on every measure. Every child takes a slot, even one placed by hand; with 3
            // columns the fifth child (index 4) goes to column 1, row 1.
            foreach (UIElement child in Children)
            {
                // Cells set by hand in the markup are kept.
                child.SetIfDefault(ColumnProperty, index % columns);
                child.SetIfDefault(RowProperty, index / columns);
                index++;
            }
            return base.MeasureOverride(constraint);
        }
    }
}
