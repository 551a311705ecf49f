/*
 * Supplies a lookless, templated control that previews a GraphicalDashItem, with its look coming
 * from a theme style keyed to its own type. Arbitrary Description content is registered as a
 * logical child, so it takes part in logical-tree lookups such as resources and inherited values.
 * PictureHeight drives PictureWidth through a change callback that keeps the width at 1.5 times
 * the height plus 4.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public class DashboardComboboxItemPreview : Control
    {
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(GraphicalDashItem), typeof(DashboardComboboxItemPreview), new PropertyMetadata(null));


        /// <summary>
        /// Without this override the control would fall back to Control's style and render no
        /// template of its own.
        /// </summary>
        static DashboardComboboxItemPreview()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DashboardComboboxItemPreview), new
               FrameworkPropertyMetadata(typeof(DashboardComboboxItemPreview)));
        }

        public GraphicalDashItem Item
        {
            get { return (GraphicalDashItem)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }
        /// <summary>
        /// Typed as object so it can hold either text or UI elements; the change callback keeps the
        /// logical tree in step with it.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description",
            typeof(object),
            typeof(DashboardComboboxItemPreview), new UIPropertyMetadata(null, OnDescriptionChanged));

        public object Description
        {
            get
            {
                return GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }


        private static void OnDescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DashboardComboboxItemPreview)d).OnRightCornerChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Detaching the old value before attaching the new one keeps an element from being left as
        /// a logical child of this control after it has been replaced. Null values are skipped on
        /// both sides.
        /// </summary>
        protected virtual void OnRightCornerChanged(object oldContent, object newContent)
        {
            if (oldContent != null)
                RemoveLogicalChild(oldContent);
            if (newContent != null)
                AddLogicalChild(newContent);
        }

        /// <summary>
        /// Yields the base logical children first and then Description, when it is set, matching
        /// the child that OnRightCornerChanged added.
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                IEnumerator baseEnumerator = base.LogicalChildren;
                // The base enumerator may be null, and the null-conditional call treats that case
                // as an empty sequence.
                while (baseEnumerator?.MoveNext() ?? false)
                {
                    yield return baseEnumerator.Current;
                }
                if (Description != null)
                    yield return Description;
            }
        }
        /// <summary>
        /// The default of 40 does not fire the callback, so PictureWidth's own default of 64.0 is
        /// set to agree with it (40 × 1.5 + 4 = 64).
        /// </summary>
        public static readonly DependencyProperty PictureHeightProperty =
            DependencyProperty.Register("PictureHeight",
            typeof(int),
            typeof(DashboardComboboxItemPreview), new UIPropertyMetadata(40, OnPictureHeightChanged));

        /// <summary>
        /// Width is derived rather than set directly; for example, a PictureHeight of 30 gives 30 ×
        /// 1.5 + 4 = 49.
        /// </summary>
        private static void OnPictureHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DashboardComboboxItemPreview).PictureWidth = (d as DashboardComboboxItemPreview).PictureHeight * 1.5 + 4;
        }

        public int PictureHeight
        {
            get
            {
                return (int)GetValue(PictureHeightProperty);
            }
            set
            {
                SetValue(PictureHeightProperty, value);
            }
        }

        public static readonly DependencyProperty PictureWidthProperty =
            DependencyProperty.Register("PictureWidth",
            typeof(double),
            typeof(DashboardComboboxItemPreview), new UIPropertyMetadata(64.0));

        public double PictureWidth
        {
            get
            {
                return (double)GetValue(PictureWidthProperty);
            }
            // The setter is protected, so outside code cannot set the width and break its link to
            // the height.
            protected set
            {
                SetValue(PictureWidthProperty, value);
            }
        }
    }
}
