using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SimHub.Plugins.Motion.Setup.Review;

namespace SimHub.Plugins.Motion.Setup {
    public static class ReviewUIHelper {
        /// <summary>
        /// Marks the element as a control in reviewmode. Used for fluent controls
        /// </summary>
        public static T SetReviewMode<T>(
            this T target)
            where T : FrameworkElement {
            ReviewProperties.SetReviewMode(target, true);
            return target;
        }
        /// <summary>
        /// Adds a filter on the selected element and all children. Filter will invoked on Loaded event of the element. 
        /// Search for marked sections in the visual tree and hide then if they don't match one of the target keys.
        /// </summary>
        /// <typeparam name="T">Applicable for FrameworkElement</typeparam>
        /// <param name="target"></param>
        /// <param name="visibleKeys">Visual if the ReviewSection.SectionKey is equal or if ReviewSection.SectionKey starts with a visibleKey. _ is the delimiter.</param>
        /// <returns></returns>
        public static T AttachFilter<T>(
            this T target,
            params ReviewKey[] visibleKeys)
            where T : FrameworkElement {
            return target.AttachFilter(visibleKeys.AsEnumerable());
        }
        /// <summary>
        /// Adds a filter on the selected element and all children. Filter will invoked on Loaded event of the element. 
        /// Search for marked sections in the visual tree and hide then if they don't match one of the target keys.
        /// </summary>
        /// <typeparam name="T">Applicable for FrameworkElement</typeparam>
        /// <param name="target"></param>
        /// <param name="visibleKeys">Visual if the ReviewSection.SectionKey is equal or if ReviewSection.SectionKey starts with a visibleKey. _ is the delimiter.</param>
        /// <returns></returns>
        public static T AttachFilter<T>(
            this T target,
            IEnumerable<ReviewKey> visibleKeys) where T : FrameworkElement {
            if (target is null) {
                return null;
            }
            // If the element is already loaded, filtering runs at once, because Loaded would not
            // fire again.
            if (target.IsLoaded) {
                Filter(target, visibleKeys);
            } else {
                target.Loaded += OnLoaded;
            }

            return target;

            void OnLoaded(object sender, RoutedEventArgs e) {
                // The handler unhooks itself first, so filtering runs once even if the element is
                // reloaded.
                target.Loaded -= OnLoaded;
                Filter(target, visibleKeys);
            }
        }

        /// <summary>
        /// Walks the logical tree, not the visual tree, so template parts are not reached. Returns
        /// whether any section matched.
        /// </summary>
        private static bool Filter(FrameworkElement root, IEnumerable<ReviewKey> visibleKeys) {
            var targets = new HashSet<ReviewKey>(visibleKeys);
            var keepAlive = new HashSet<DependencyObject> { root };
            var nodes = new List<DependencyObject>();
            var hides = new List<UIElement>();
            var sections = new List<ReviewSection>();
            var keepVisibles = new List<DependencyObject>();
            var found = false;

            var stack = new Stack<DependencyObject>();
            stack.Push(root);

            while (stack.Count > 0) {
                var current = stack.Pop();
                nodes.Add(current);

                switch (current) {
                    case ReviewSection s: sections.Add(s); break;
                    case ReviewKeepVisible k: keepVisibles.Add(k); break;
                    case ReviewHide h: hides.Add(h); break;
                }

                foreach (var child in LogicalTreeHelper.GetChildren(current).OfType<DependencyObject>()) {
                    stack.Push(child);
                }
            }

            foreach (var section in sections) {
                if (targets.Any(visibleKey =>
                    section.SectionKey.ToString().Equals(visibleKey.ToString(), StringComparison.OrdinalIgnoreCase) ||
                    section.SectionKey.ToString().StartsWith(visibleKey.ToString() + "_", StringComparison.OrdinalIgnoreCase))) {
                    found = true;
                    MarkLogicalSubtree(section, keepAlive);
                    // Ancestors up to root must stay visible, or the collapsed parent would still
                    // hide the kept section.
                    MarkLogicalParentTree(section, root, keepAlive);
                }
            }
            foreach (var keepVisible in keepVisibles) {
                MarkLogicalSubtree(keepVisible, keepAlive);
            }

            // Every node that is not kept is collapsed, including ones shown before, so filtering
            // only hides and never restores.
            foreach (var node in nodes) {
                if (node is UIElement ui && !keepAlive.Contains(node)) {
                    ui.Visibility = Visibility.Collapsed;
                }
            }
            // Hides are applied last, so they win over keepAlive.
            foreach (var hide in hides) {
                hide.Visibility = Visibility.Collapsed;
            }
            return found;
        }

        private static void MarkLogicalParentTree(DependencyObject node, DependencyObject root, HashSet<DependencyObject> keepAlive) {
            var parent = node;

            // The walk stops at root, or at the top of the tree if the node is not under root.
            while (parent is not null) {
                keepAlive.Add(parent);
                if (parent == root) { break; }
                parent = LogicalTreeHelper.GetParent(parent);
            }
        }


        private static void MarkLogicalSubtree(DependencyObject root, HashSet<DependencyObject> keepAlive) {
            // An already marked node is walked again, as a parent walk marks a node without its
            // subtree.
            keepAlive.Add(root);
            foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<DependencyObject>()) {
                MarkLogicalSubtree(child, keepAlive);
            }
        }
    }
}
