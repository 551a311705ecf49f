/*
 * Grid that hides columns and rows according to the space it is given. Before every measure and
 * arrange pass it compares the whole grid's available width or height against minimum and maximum
 * bounds attached to each ColumnDefinition and RowDefinition. It collapses a definition to zero
 * when the size falls outside those bounds and restores its desired length otherwise. The helper
 * class registers the attached properties; the grid only reads them and writes the resulting Width
 * or Height back onto the definitions.
 */
using System.Windows;
using System.Windows.Controls;

namespace TaltaZa.WPF.AutoGrid
{
    /// <summary>
    /// SHResponsiveGrid 类表示一个响应式布局的网格控件。
    /// </summary>
    public class SHResponsiveGrid : Grid
    {
        /// <summary>
        /// 重写测量方法，在测量之前计算列和行的可用性。
        /// </summary>
        /// <param name="availableSize">可用大小。</param>
        /// <returns>测量后的大小。</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Definitions are resized before the base measure, so the base Grid measures children
            // against the lengths chosen for this size. When the width is unbounded it is positive
            // infinity, so any column with a positive maximum collapses in this pass.
            CalculateColumnAvailability(availableSize.Width);
            CalculateRowAvailability(availableSize.Height);
            return base.MeasureOverride(availableSize);
        }
        /// <summary>
        /// 重写排列方法，在排列之前计算列和行的可用性。
        /// </summary>
        /// <param name="finalSize">最终大小。</param>
        /// <returns>排列后的大小。</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Recomputed with the final size, which can differ from the measure size, so the
            // arranged layout uses lengths matched to the actual space.
            CalculateColumnAvailability(finalSize.Width);
            CalculateRowAvailability(finalSize.Height);
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// 计算列的可用性。
        /// </summary>
        /// <param name="availableWidth">可用宽度。</param>
        private void CalculateColumnAvailability(double availableWidth)
        {
            // The bounds are tested against the whole grid's width, not the column's own width.
            // Example: with minimum 300, no maximum and desired 200px, the column becomes 0 at a
            // width of 250 and 200px at a width of 400.
            for (var i = 0; i < ColumnDefinitions.Count; i++)
            {
                var c = ColumnDefinitions[i];
                var minGridWidth = SHResponsiveGridHelper.GetMinimumGridWidth(c);
                var maxGridWidth = SHResponsiveGridHelper.GetMaximumGridWidth(c);
                var desiredLength = SHResponsiveGridHelper.GetDesiredWidth(c);
                // A null DesiredWidth opts the column out and leaves its Width as it was. The
                // registered default is one star, so a column with only bounds set is restored to
                // 1* when inside them.
                if (!desiredLength.HasValue) continue;
                // Zero or negative bounds mean no limit; with neither bound positive the column is
                // never touched, so its Width keeps whatever markup set.
                if (minGridWidth <= 0 && maxGridWidth <= 0) continue;
                if (minGridWidth > 0 && availableWidth < minGridWidth) { c.Width = new GridLength(0); continue; }
                // Both tests are strict, so a width exactly equal to a bound counts as inside and
                // gets the desired length.
                if (maxGridWidth > 0 && availableWidth > maxGridWidth) { c.Width = new GridLength(0); continue; }
                c.Width = desiredLength.Value;
            }
        }

        /// <summary>
        /// 计算行的可用性。
        /// </summary>
        /// <param name="availableHeight">可用高度。</param>
        private void CalculateRowAvailability(double availableHeight)
        {
            // Same rules as the column loop, applied to heights and the RowDefinition attached
            // properties.
            for (var i = 0; i < RowDefinitions.Count; i++)
            {
                var c = RowDefinitions[i];
                var minGridHeight = SHResponsiveGridHelper.GetMinimumGridHeight(c);
                var maxGridHeight = SHResponsiveGridHelper.GetMaximumGridHeight(c);
                var desiredLength = SHResponsiveGridHelper.GetDesiredHeight(c);
                if (!desiredLength.HasValue) continue;
                if (minGridHeight <= 0 && maxGridHeight <= 0) continue;
                if (minGridHeight > 0 && availableHeight < minGridHeight) { c.Height = new GridLength(0); continue; }
                if (maxGridHeight > 0 && availableHeight > maxGridHeight) { c.Height = new GridLength(0); continue; }
                c.Height = desiredLength.Value;
            }
        }
    }
    public static class SHResponsiveGridHelper
    {
        #region MinimumGridWidth

        /// <summary>
        /// Bounds default to 0.0, which the grid reads as no limit on that side.
        /// </summary>
        public static readonly DependencyProperty MinimumGridWidthProperty =
            DependencyProperty.RegisterAttached("MinimumGridWidth", typeof(double), typeof(SHResponsiveGridHelper),
                new PropertyMetadata(0.0));

        public static void SetMinimumGridWidth(ColumnDefinition element, double value)
        {
            element.SetValue(MinimumGridWidthProperty, value);
        }

        public static double GetMinimumGridWidth(ColumnDefinition element)
        {
            return (double) element.GetValue(MinimumGridWidthProperty);
        }

        #endregion

        #region MaximumGridWidth

        public static readonly DependencyProperty MaximumGridWidthProperty =
            DependencyProperty.RegisterAttached("MaximumGridWidth", typeof(double), typeof(SHResponsiveGridHelper),
                new PropertyMetadata(0.0));

        public static void SetMaximumGridWidth(ColumnDefinition element, double value)
        {
            element.SetValue(MaximumGridWidthProperty, value);
        }

        public static double GetMaximumGridWidth(ColumnDefinition element)
        {
            return (double) element.GetValue(MaximumGridWidthProperty);
        }

        #endregion

        #region DesiredWidth

        /// <summary>
        /// Typed as nullable GridLength so that null can be stored to exclude a column from
        /// resizing; the default is one star.
        /// </summary>
        public static readonly DependencyProperty DesiredWidthProperty =
            DependencyProperty.RegisterAttached("DesiredWidth", typeof(GridLength?), typeof(SHResponsiveGridHelper),
                new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star)));

        public static void SetDesiredWidth(ColumnDefinition element, GridLength? value)
        {
            element.SetValue(DesiredWidthProperty, value);
        }

        public static GridLength? GetDesiredWidth(ColumnDefinition element)
        {
            return (GridLength?) element.GetValue(DesiredWidthProperty);
        }
        #endregion
        #region MinimumGridHeight

        public static readonly DependencyProperty MinimumGridHeightProperty =
            DependencyProperty.RegisterAttached("MinimumGridHeight", typeof(double), typeof(SHResponsiveGridHelper),
                new PropertyMetadata(0.0));

        public static void SetMinimumGridHeight(RowDefinition element, double value)
        {
            element.SetValue(MinimumGridHeightProperty, value);
        }

        public static double GetMinimumGridHeight(RowDefinition element)
        {
            return (double) element.GetValue(MinimumGridHeightProperty);
        }
        #endregion
        #region MaximumGridHeight

        public static readonly DependencyProperty MaximumGridHeightProperty =
            DependencyProperty.RegisterAttached("MaximumGridHeight", typeof(double), typeof(SHResponsiveGridHelper),
                new PropertyMetadata(0.0));

        public static void SetMaximumGridHeight(RowDefinition element, double value)
        {
            element.SetValue(MaximumGridHeightProperty, value);
        }

        public static double GetMaximumGridHeight(RowDefinition element)
        {
            return (double) element.GetValue(MaximumGridHeightProperty);
        }

        #endregion
        #region DesiredHeight

        /// <summary>
        /// Row counterpart of DesiredWidth: null excludes the row, and the default is one star.
        /// </summary>
        public static readonly DependencyProperty DesiredHeightProperty =
            DependencyProperty.RegisterAttached("DesiredHeight", typeof(GridLength?), typeof(SHResponsiveGridHelper),
                new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star)));

        public static void SetDesiredHeight(RowDefinition element, GridLength? value)
        {
            element.SetValue(DesiredHeightProperty, value);
        }

        public static GridLength? GetDesiredHeight(RowDefinition element)
        {
            return (GridLength?) element.GetValue(DesiredHeightProperty);
        }

        #endregion
        #region OriginalHeight

        /// <summary>
        /// Nullable row height that defaults to null; the property field is private while its get
        /// and set accessors are public.
        /// </summary>
        private static readonly DependencyProperty OriginalHeightProperty =
            DependencyProperty.RegisterAttached("OriginalHeight", typeof(GridLength?), typeof(SHResponsiveGridHelper),
                new PropertyMetadata(null));

        public static void SetOriginalHeight(RowDefinition element, GridLength? value)
        {
            element.SetValue(OriginalHeightProperty, value);
        }

        public static GridLength? GetOriginalHeight(RowDefinition element)
        {
            return (GridLength?) element.GetValue(OriginalHeightProperty);
        }

        #endregion
    }
}
