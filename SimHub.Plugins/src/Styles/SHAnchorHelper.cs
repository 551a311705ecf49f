/*
 * Lets a button or hyperlink scroll an enclosing ScrollViewer to a marked element: the clicked
 * control carries an AnchorTarget name, and the destination carries a matching AnchorName. Setting
 * AnchorTarget subscribes a Click handler. On click, the handler reads the target name and takes
 * the viewer from ScrollViewerOverride or by walking up the parents. ScrollToAnchor then searches
 * that viewer's visual tree for the first matching element. The viewer scrolls so that element
 * sits just below the top, and lower still by the height of a visible sticky bar when the viewer
 * is an SHStickyHeaderScrollViewer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace SimHub.Plugins.Styles
{
    public static class SHAnchorHelper
    {
        // Define the AnchorName attached property
        public static readonly DependencyProperty AnchorNameProperty =
            DependencyProperty.RegisterAttached(
                "AnchorName",
                typeof(string),
                typeof(SHAnchorHelper),
                new PropertyMetadata(null));

        // Define the AnchorTarget attached property
        public static readonly DependencyProperty AnchorTargetProperty =
            DependencyProperty.RegisterAttached(
                "AnchorTarget",
                typeof(string),
                typeof(SHAnchorHelper),
                new PropertyMetadata(null, OnAnchorTargetChanged));

        /// <summary>
        /// AnchorName marks an element as a destination; FindElementWithAnchor compares it with the
        /// requested name using ordinal, case-sensitive string equality.
        /// </summary>
        public static string GetAnchorName(DependencyObject obj) => (string)obj.GetValue(AnchorNameProperty);
        public static void SetAnchorName(DependencyObject obj, string value) => obj.SetValue(AnchorNameProperty, value);

        /// <summary>
        /// AnchorTarget holds the AnchorName to jump to; it only wires up click handling on a
        /// ButtonBase or Hyperlink and has no effect on other element types.
        /// </summary>
        public static string GetAnchorTarget(DependencyObject obj) => (string)obj.GetValue(AnchorTargetProperty);
        public static void SetAnchorTarget(DependencyObject obj, string value) => obj.SetValue(AnchorTargetProperty, value);

        private static void OnAnchorTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ButtonBase button)
            {
                // Removing before adding keeps a single subscription when the target changes from
                // one name to another, and a null value leaves the control unsubscribed.
                button.Click -= AnchorTargetButton_Click;
                if (e.NewValue != null)
                    button.Click += AnchorTargetButton_Click;
            }
            else if (d is Hyperlink hyperlink)
            {
                hyperlink.Click -= AnchorTargetHyperlink_Click;
                if (e.NewValue != null)
                    hyperlink.Click += AnchorTargetHyperlink_Click;
            }
        }

        /// <summary>
        /// The target is read from the sender at click time, not captured when the property
        /// changed, so the current AnchorTarget value is used.
        /// </summary>
        private static void AnchorTargetButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is DependencyObject d)
            {
                ExecuteAnchorNavigation(d);
            }
        }

        private static void AnchorTargetHyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is DependencyObject d)
            {
                ExecuteAnchorNavigation(d);
            }
        }

        private static void ExecuteAnchorNavigation(DependencyObject source)
        {
            string target = GetAnchorTarget(source);
            // An empty string still subscribes the handler, because only null unsubscribes, so
            // this check is what turns an empty target into a no-op.
            if (string.IsNullOrEmpty(target)) return;

            // Try to find an explicit ScrollViewer, or search parent tree
            ScrollViewer viewer = GetScrollViewerOverride(source) ?? FindParentScrollViewer(source);
            // ScrollViewerOverride wins over the parent search; with neither available the click
            // does nothing.
            if (viewer != null)
            {
                viewer.ScrollToAnchor(target);
            }
        }

        // Optional: Override property to specify a specific ScrollViewer if not in parent chain
        public static readonly DependencyProperty ScrollViewerOverrideProperty =
            DependencyProperty.RegisterAttached(
                "ScrollViewerOverride",
                typeof(ScrollViewer),
                typeof(SHAnchorHelper),
                new PropertyMetadata(null));

        /// <summary>
        /// The override lets a control placed outside the viewer's tree, such as a side menu, drive
        /// that viewer.
        /// </summary>
        public static ScrollViewer GetScrollViewerOverride(DependencyObject obj) => (ScrollViewer)obj.GetValue(ScrollViewerOverrideProperty);
        public static void SetScrollViewerOverride(DependencyObject obj, ScrollViewer value) => obj.SetValue(ScrollViewerOverrideProperty, value);

        /// <summary>
        /// Extension method so code can scroll to an anchor directly; an empty name or an unmatched
        /// anchor leaves the scroll position unchanged.
        /// </summary>
        public static void ScrollToAnchor(this ScrollViewer viewer, string anchorName)
        {
            if (string.IsNullOrEmpty(anchorName))
                return;

            FrameworkElement targetElement = FindElementWithAnchor(viewer, anchorName);
            if (targetElement != null)
            {
                ScrollElementIntoView(viewer, targetElement);
            }
        }

        /// <summary>
        /// Depth-first, pre-order search that checks the viewer itself first; the first match wins,
        /// so with duplicate AnchorNames the earliest in tree order is used, and elements not in
        /// the visual tree are never found.
        /// </summary>
        private static FrameworkElement FindElementWithAnchor(DependencyObject parent, string anchorName)
        {
            if (parent == null) return null;

            // Check if current element has the anchor
            if (parent is FrameworkElement fe && GetAnchorName(fe) == anchorName)
                return fe;

            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var result = FindElementWithAnchor(child, anchorName);
                if (result != null)
                    return result;
            }

            return null;
        }

        private static void ScrollElementIntoView(ScrollViewer viewer, FrameworkElement target)
        {
            // Top-left corner of the target in viewer coordinates; the target came from the
            // viewer's own visual tree, so the viewer is an ancestor and the transform is defined.
            Point elementPos = target.TransformToAncestor(viewer).Transform(new Point(0, 0));
            
            // To work with SHStickyHeaderScrollViewer, we need to account for the sticky bar height if it's visible
            double verticalOffset = 0;
            if (viewer is SHStickyHeaderScrollViewer stickyViewer)
            {
                // A template without a PART_StickyBar, or a collapsed or hidden bar, gives no
                // correction.
                var stickyBar = stickyViewer.Template.FindName("PART_StickyBar", stickyViewer) as FrameworkElement;
                if (stickyBar != null && stickyBar.IsVisible)
                {
                    verticalOffset = stickyBar.ActualHeight;
                }
            }
            
            // Adjust offset to bring element near the top, accounting for sticky bar (if any) and adding some padding
            double newOffset = viewer.VerticalOffset + elementPos.Y - verticalOffset - 10;
            // Example: VerticalOffset 300, target at Y 250 and a visible 40 px bar give 300 + 250
            // - 40 - 10 = 500, leaving the target 50 px below the viewport top, 10 px under the
            // bar.
            viewer.ScrollToVerticalOffset(newOffset);
        }

        /// <summary>
        /// Returns the nearest ScrollViewer, the source itself included; Visuals step to their
        /// visual parent, while other objects such as a Hyperlink, a ContentElement with no visual
        /// parent, step to their logical parent.
        /// </summary>
        private static ScrollViewer FindParentScrollViewer(DependencyObject current)
        {
            while (current != null)
            {
                if (current is ScrollViewer sv)
                    return sv;

                current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current);
            }
            return null;
        }
    }
}
