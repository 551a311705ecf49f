/*
 * Shows an arbitrary object as a tree. Assigning ObjectToVisualize builds a root with
 * TreeNode.CreateTree and exposes it as a single-item TreeNodes list. The tree's selection is
 * mirrored into SelectedNode, which binds two-way by default so a bound source receives it. Item
 * double-clicks are re-raised as NodeDoubleClick.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace SimHub.Plugins.UI
{
    public partial class ObjectInTreeView : UserControl
    {
        public static readonly DependencyProperty ObjectToVisualizeProperty =
            DependencyProperty.Register("ObjectToVisualize", typeof(object), typeof(ObjectInTreeView), new PropertyMetadata(null, OnObjectChanged));
        /// <summary>
        /// TreeNodes is replaced whole rather than edited, so each new object yields a fresh
        /// one-item list.
        /// </summary>
        public static readonly DependencyProperty TreeNodesProperty =
            DependencyProperty.Register("TreeNodes", typeof(List<TreeNode>), typeof(ObjectInTreeView));

        public static readonly DependencyProperty SelectedNodeProperty =
            DependencyProperty.Register(nameof(SelectedNode), typeof(TreeNode),
                typeof(ObjectInTreeView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        public object ObjectToVisualize
        {
            get
            {
                return GetValue(ObjectToVisualizeProperty);
            }
            set
            {
                SetValue(ObjectToVisualizeProperty, value);
            }
        }

        private static void OnObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs for each new value of ObjectToVisualize, including a change to null, which is
            // passed to CreateTree as is.
            var tree = TreeNode.CreateTree(e.NewValue);

            (d as ObjectInTreeView).TreeNodes = new List<TreeNode>
            {
                tree
            };
        }

        public List<TreeNode> TreeNodes
        {
            get
            {
                return (List<TreeNode>)GetValue(TreeNodesProperty);
            }
            set
            {
                SetValue(TreeNodesProperty, value);
            }
        }

        public ObjectInTreeView()
        {
            this.InitializeComponent();
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A selected item that is not a TreeNode sets SelectedNode to null.
            SelectedNode = (sender as TreeView).SelectedItem as TreeNode;
        }

        public TreeNode SelectedNode
        {
            get => (TreeNode)GetValue(SelectedNodeProperty);
            set => SetValue(SelectedNodeProperty, value);
        }

        public event MouseButtonEventHandler NodeDoubleClick;

        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Forwards the original sender and arguments unchanged rather than substituting this
            // control.
            NodeDoubleClick?.Invoke(sender, e);
        }
    }
}
