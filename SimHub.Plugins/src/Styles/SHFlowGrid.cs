/*
 * Lays out the non-collapsed children in a grid of equal-width columns, filling each row left to
 * right. MeasureOverride first calls UpdateComputedValues, which stores the effective column and
 * row counts in _columns and _rows. ArrangeOverride then reuses those fields, so it depends on WPF
 * running measure before arrange. Collapsed children are skipped when cells are counted, and
 * VisibleChilds reports how many children took a cell.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Styles
{
    public class SHFlowGrid : Panel
    {
        #region Dependency Properties

        /// <summary>
        /// Columns is the requested column count. AffectsMeasure re-runs layout when it changes,
        /// and ValidateColumns rejects negative values. Zero is accepted, and UpdateComputedValues
        /// then falls back to MinColumns or 1.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(int), typeof(SHFlowGrid), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure), ValidateColumns);
        public static readonly DependencyProperty ColumnsSpacingProperty = DependencyProperty.Register("ColumnsSpacing", typeof(double), typeof(SHFlowGrid), new PropertyMetadata(20.0));
        public static readonly DependencyProperty MinColumnsProperty = DependencyProperty.Register("MinColumns", typeof(int), typeof(SHFlowGrid), new PropertyMetadata(1));
        public static readonly DependencyProperty RowSpacingProperty = DependencyProperty.Register("RowSpacing", typeof(double), typeof(SHFlowGrid), new PropertyMetadata(0.0));
        public static readonly DependencyProperty VisibleChildsProperty = DependencyProperty.Register("VisibleChilds", typeof(int), typeof(SHFlowGrid), new PropertyMetadata(0));

        #endregion

        #region Public Instance Properties

        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }
        public double ColumnsSpacing
        {
            get { return (double)GetValue(ColumnsSpacingProperty); }
            set { SetValue(ColumnsSpacingProperty, value); }
        }
        public int MinColumns
        {
            get { return (int)GetValue(MinColumnsProperty); }
            set { SetValue(MinColumnsProperty, value); }
        }
        public double RowSpacing
        {
            get { return (double)GetValue(RowSpacingProperty); }
            set { SetValue(RowSpacingProperty, value); }
        }
        /// <summary>
        /// The setter is private: MeasureOverride writes the number of non-collapsed children here,
        /// and the dependency property lets outside code bind to it.
        /// </summary>
        public int VisibleChilds
        {
            get { return (int)GetValue(VisibleChildsProperty); }
            private set { SetValue(VisibleChildsProperty, value); }
        }

        #endregion

        #region Overrides

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // w is the total width of the gaps between columns, and the remaining width is split
            // evenly. For example, width 500 with 3 columns and spacing 20 gives w = 40 and colw =
            // 153.33.
            double w = (_columns - 1) * ColumnsSpacing;
            double colw = Math.Max(0, (arrangeSize.Width - w) / _columns);
            int row = 0;
            double y = 0.0;
            double h = 0.0;

            foreach (UIElement child in InternalChildren)
            {
                // Here row counts cells used in the current row, so x is that many column widths
                // plus the same number of gaps.
                double x = (colw * row) + (row * ColumnsSpacing);
                // Each child keeps its own desired height; h tracks the tallest child in the row
                // so that y can step past it.
                Rect bounds = new Rect(x, y, colw, child.DesiredSize.Height);
                child.Arrange(bounds);

                // Collapsed children are still arranged at the current cell, but they take no cell
                // and do not affect the row height.
                if (child.Visibility != System.Windows.Visibility.Collapsed)
                {
                    if (h < bounds.Height)
                        h = bounds.Height;

                    row++;

                    // The row is full, so y moves down by the tallest child in it plus RowSpacing,
                    // and the column counter restarts.
                    if (row >= _columns)
                    {
                        row = 0;
                        y += h + RowSpacing;
                        h = 0.0;
                    }
                }
            }

            // The panel claims the full arrangeSize whatever height the content actually uses.
            return arrangeSize;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            UpdateComputedValues();

            double w = (_columns - 1) * ColumnsSpacing;
            bool infinite = double.IsInfinity(constraint.Width);

            // With an infinite width, children are measured unconstrained; otherwise each child
            // gets one column width.
            double colw = infinite ? double.PositiveInfinity : Math.Max(0, (constraint.Width - w) / _columns);
            Size childConstraint = new Size(Math.Max(0, colw), double.PositiveInfinity);

            double maxw = 0.0;
            double h = 0.0;
            double maxh = 0.0;
            int row = 0;
            int visibleChildren = 0;

            for (int i = 0, count = InternalChildren.Count; i < count; i++)
            {
                UIElement child = InternalChildren[i];

                if (child.Visibility != Visibility.Collapsed)
                {
                    visibleChildren++;
                    child.Measure(childConstraint);
                    Size ds = child.DesiredSize;

                    if (maxw < ds.Width)
                        maxw = ds.Width;

                    if (maxh < ds.Height)
                        maxh = ds.Height;

                    row++;

                    // A completed row adds the height of its tallest child, then tracking restarts
                    // for the next row.
                    if (row >= _columns)
                    {
                        h += maxh;
                        maxh = 0.0;
                        row = 0;
                    }
                }
            }

            VisibleChilds = visibleChildren;
            // Adds the last, partly filled row; if the last row was full, maxh was already reset
            // to 0.
            h += maxh;

            // Spacing goes only between rows. For example, 7 visible children in 3 columns give 3
            // rows and so 2 spacings.
            if (_rows > 1)
                h += (_rows - 1) * RowSpacing;

            // With an infinite width, the desired width is the widest child times the column count
            // plus the gaps; otherwise the panel takes the whole available width.
            double width = infinite ? Math.Max(0, (_columns * maxw) + w) : Math.Max(0, constraint.Width);

            return new Size(width, Math.Max(0, h));
        }

        private static bool ValidateColumns(object o)
        {
            return (int)o >= 0;
        }

        #endregion

        #region Private Instance Fields

        private int _columns;
        private int _rows;

        #endregion

        #region Private Instance Methods

        private void UpdateComputedValues()
        {
            _columns = Columns;

            _rows = 0;

            int children = 0;

            for (int i = 0, count = InternalChildren.Count; i < count; i++)
            {

                if (InternalChildren[i].Visibility != Visibility.Collapsed)
                    children++;
            }

            // Counting zero children as one keeps _columns and _rows at least 1, so the layout
            // never divides by zero columns.
            if (children == 0)
                children = 1;

            // Fewer visible children than requested columns shrink the column count, but
            // MinColumns wins over that. For example, Columns 4 with 2 children gives 2 columns,
            // while MinColumns 3 with 2 children gives 3.
            _columns = Math.Max(1, Math.Max(MinColumns, Math.Min(children, _columns)));
            // Rows are rounded up; 7 children in 3 columns give 3 rows.
            _rows = Math.Max(1, (int)Math.Ceiling(children / (double)_columns));
        }

        #endregion
    }
}
