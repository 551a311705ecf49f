/*
 * Places Content on the left and RightItem on the right, and decides during measure whether both
 * fit on one line. It reports the result through RightLine and LeftColumnspan, which have private
 * setters: they are 1 and 3 when the items do not fit and 0 and 1 when they do. Both values are
 * set before the template is measured. Content and RightItem share one change callback that keeps
 * each of them in the logical tree.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SimHub.Plugins.Styles
{
    [ContentProperty("Content")]
    public class SHLeftRightWrapper : Control
    {
        /// <summary>
        /// Content uses the same callback as RightItem, so the old value is removed from the
        /// logical tree and the new value added.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(
                "Content", typeof(object), typeof(SHLeftRightWrapper),
                new PropertyMetadata(null, OnRightCornerChanged));

        public static readonly DependencyProperty CenterSpaceProperty;
        public static readonly DependencyProperty MinimumLeftWidthProperty;
        /// <summary>
        /// The defaults of 1 and 0 hold until the first measure in which both items are UIElements.
        /// </summary>
        public static readonly DependencyProperty LeftColumnspanProperty = DependencyProperty.Register("LeftColumnspan", typeof(int), typeof(SHLeftRightWrapper), new PropertyMetadata(1));
        public static readonly DependencyProperty RightLineProperty = DependencyProperty.Register("RightLine", typeof(int), typeof(SHLeftRightWrapper), new PropertyMetadata(0));
        public static readonly DependencyProperty RightItemProperty =
        DependencyProperty.Register(
        "RightItem", typeof(object), typeof(SHLeftRightWrapper),
        new PropertyMetadata(null, OnRightCornerChanged));

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }
        static SHLeftRightWrapper()
        {
            // CenterSpace, 10 by default, is the gap counted in the fit test. A MinimumLeftWidth
            // of 0 turns the minimum-width rule off.
            CenterSpaceProperty = DependencyProperty.Register("CenterSpace", typeof(double), typeof(SHLeftRightWrapper), new PropertyMetadata(10.0));
            MinimumLeftWidthProperty = DependencyProperty.Register("MinimumLeftWidth", typeof(double), typeof(SHLeftRightWrapper), new PropertyMetadata(0.0));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SHLeftRightWrapper), new FrameworkPropertyMetadata(typeof(SHLeftRightWrapper)));
        }

        public double CenterSpace
        {
            get { return (double)GetValue(CenterSpaceProperty); }
            set { SetValue(CenterSpaceProperty, value); }
        }
        public double MinimumLeftWidth
        {
            get { return (double)GetValue(MinimumLeftWidthProperty); }
            set { SetValue(MinimumLeftWidthProperty, value); }
        }
        protected override Size MeasureOverride(Size constraint)
        {
            var uiLeft = Content as UIElement;
            if (uiLeft != null)
            {
                var uiRight = RightItem as UIElement;
                if (uiRight != null)
                {
                    // The left item is measured with unlimited space to get its natural, unwrapped
                    // width; the right item gets the real constraint.
                    uiLeft.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    uiRight.Measure(constraint);

                    // With a positive minimum, only the space left over for the left item counts,
                    // not its desired width. For example, width 300, right item 120 and
                    // CenterSpace 10 leave 170: a MinimumLeftWidth of 200 wraps, and 150 fits.
                    if (MinimumLeftWidth > 0)
                    {
                        if ((constraint.Width - uiRight.DesiredSize.Width - CenterSpace) < MinimumLeftWidth)
                        {
                            // Not enough space
                            RightLine = 1;
                            LeftColumnspan = 3;
                        }
                        else
                        {
                            RightLine = 0;
                            LeftColumnspan = 1;
                        }
                    }
                    else if (uiLeft.DesiredSize.Width + uiRight.DesiredSize.Width + CenterSpace > constraint.Width)
                    {
                        RightLine = 1;
                        LeftColumnspan = 3;
                    }
                    else
                    {
                        RightLine = 0;
                        LeftColumnspan = 1;
                    }
                }
            }
            else
            {
                // When Content is not a UIElement, LeftColumnspan becomes 3 and RightLine is left
                // unchanged. When Content is a UIElement but RightItem is not, neither value
                // changes.
                LeftColumnspan = 3;
            }
            // The template is measured only after RightLine and LeftColumnspan hold their new
            // values.
            return base.MeasureOverride(constraint);
        }

        public int LeftColumnspan
        {
            get { return (int)GetValue(LeftColumnspanProperty); }
            private set { SetValue(LeftColumnspanProperty, value); }
        }

        public int RightLine
        {
            get { return (int)GetValue(RightLineProperty); }
            private set { SetValue(RightLineProperty, value); }
        }
        private static void OnRightCornerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SHLeftRightWrapper)d).OnRightCornerChanged(e.OldValue, e.NewValue);
        }

        protected virtual void OnRightCornerChanged(object oldContent, object newContent)
        {
            if (oldContent != null)
                RemoveLogicalChild(oldContent);

            if (newContent != null)
                AddLogicalChild(newContent);
        }

        /// <summary>
        /// Both items are reported as logical children, Content first and then RightItem.
        /// </summary>
        protected override System.Collections.IEnumerator LogicalChildren
        {
            get
            {
                if (Content != null) yield return Content;
                if (RightItem != null) yield return RightItem;
            }
        }

        public object RightItem
        {
            get { return GetValue(RightItemProperty); }
            set { SetValue(RightItemProperty, value); }
        }
    }
}
