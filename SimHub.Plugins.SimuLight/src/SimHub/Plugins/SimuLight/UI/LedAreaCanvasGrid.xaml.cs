/*
 * Turns the control's rendered size and its Rows and Columns counts into one grid cell's size,
 * published as ViewPort, GridRowHeight and GridRowWidth. Size changes, visibility changes, render
 * size changes and edits to Rows or Columns all call Compute. Compute only writes these properties
 * and has no other state, so running it more than once gives the same result.
 */
namespace SimHub.Plugins.SimuLight.UI
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LedAreaCanvasGrid.xaml.
    /// </summary>
    public partial class LedAreaCanvasGrid : UserControl
    {
        /// <summary>
        /// Defaults to 10; a change recalculates the cells through changed. A value of 0 gives an
        /// infinite cell width, because ActualWidth is a double and the division is floating point.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register(nameof(Columns), typeof(int), typeof(LedAreaCanvasGrid), new PropertyMetadata(10, changed));

        /// <summary>
        /// Keeps this default until Compute first runs with a non-zero size.
        /// </summary>
        public static readonly DependencyProperty ViewPortProperty =
            DependencyProperty.Register(nameof(ViewPort), typeof(Rect), typeof(LedAreaCanvasGrid), new PropertyMetadata(new Rect(10, 10, 10, 10)));

        public static readonly DependencyProperty RowsProperty =
            DependencyProperty.Register(nameof(Rows), typeof(int), typeof(LedAreaCanvasGrid), new PropertyMetadata(10, changed));

        /// <summary>
        /// Has no change callback and is only written by Compute.
        /// </summary>
        public static readonly DependencyProperty GridRowHeightProperty = DependencyProperty.Register(nameof(GridRowHeight), typeof(double), typeof(LedAreaCanvasGrid), new PropertyMetadata(0d));

        /// <summary>
        /// Receives the column width computed in Compute, not the width of a row.
        /// </summary>
        public static readonly DependencyProperty GridRowWidthProperty = DependencyProperty.Register(nameof(GridRowWidth), typeof(double), typeof(LedAreaCanvasGrid), new PropertyMetadata(0d));

        public LedAreaCanvasGrid()
        {
            this.InitializeComponent();
            this.SizeChanged += this.LedAreaCanvasGrid_SizeChanged;
            // While the control is collapsed its actual size is 0 and Compute skips. This handler
            // lets the grid recalculate when the control is shown again.
            this.IsVisibleChanged += this.LedAreaCanvasGrid_IsVisibleChanged;
        }

        private void LedAreaCanvasGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) => this.Compute();

        private void LedAreaCanvasGrid_SizeChanged(object sender, SizeChangedEventArgs e) => this.Compute();

        /// <summary>
        /// Runs the base implementation, then Compute.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // A single resize can reach Compute both here and through SizeChanged, which yields
            // the same values.
            this.Compute();
        }

        public int Columns
        {
            get => (int)this.GetValue(ColumnsProperty);
            set => this.SetValue(ColumnsProperty, value);
        }

        public Rect ViewPort
        {
            get => (Rect)this.GetValue(ViewPortProperty);
            set => this.SetValue(ViewPortProperty, value);
        }

        public int Rows
        {
            get => (int)this.GetValue(RowsProperty);
            set => this.SetValue(RowsProperty, value);
        }

        private static void changed(DependencyObject d, DependencyPropertyChangedEventArgs e) => (d as LedAreaCanvasGrid).Compute();

        /// <summary>
        /// Skipped until layout gives a real size. Each DrawingBrush tile is one cell; its 0..1
        /// rectangle stretches to the cell, e.g. 400 px wide with 20 columns gives 20 px tiles.
        /// </summary>
        private void Compute()
        {
            if (this.ActualHeight > 0 && this.ActualWidth > 0)
            {
                // For example, a height of 300 px with the default 10 rows gives 30 px rows.
                var rowHeight = this.ActualHeight / this.Rows;
                var columnWidth = this.ActualWidth / this.Columns;
                // The viewport origin is offset by one cell, which still lines up with the edges
                // because tiling repeats in both directions.
                this.ViewPort = new Rect(columnWidth, rowHeight, columnWidth, rowHeight);
                this.GridRowHeight = rowHeight;
                this.GridRowWidth = columnWidth;
            }
        }

        public double GridRowHeight
        {
            get => (double)this.GetValue(GridRowHeightProperty);
            set => this.SetValue(GridRowHeightProperty, value);
        }

        public double GridRowWidth
        {
            get => (double)this.GetValue(GridRowWidthProperty);
            set => this.SetValue(GridRowWidthProperty, value);
        }
    }
}
