/*
 * Property-grid editors for a file name whose drop-down lists media files from the dashboard's
 * template. VideoEditor binds its Value to the edited property, two-way unless the property is
 * read-only, and returns itself as the editor. The subclasses change only which files fill the
 * combo box when it opens: webm, mp4, or gif and apng together.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using BindingMode = System.Windows.Data.BindingMode;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    public partial class VideoEditor : UserControl, ITypeEditor
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(VideoEditor), new FrameworkPropertyMetadata
            {
                BindsTwoWayByDefault = true
            });

        public VideoEditor()
        {
            InitializeComponent();
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Reuses this control as the editor. Binding to PropertyItem.Value lets edits flow back to
        /// the dashboard item unless the property is read-only.
        /// </summary>
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var binding = new Binding("Value")
            {
                Source = propertyItem
            };

            binding.Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
            BindingOperations.SetBinding(this, ValueProperty, binding);

            return this;
        }
        /// <summary>
        /// The list is rebuilt on every open, so files added since the last open show up. It
        /// reaches the dashboard editor through the grid item's instance, cast to IGDashItem, and
        /// that item's Owner.
        /// </summary>
        protected virtual void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            cb.ItemsSource =
               (ViewModelExtensions.GetDataContext<PropertyItem>(sender as FrameworkElement)
               .Instance as IGDashItem)
               .Owner.Editor.GetVideosForTemplate("*.webm");
        }
    }

    public class MP4VideoEditor : VideoEditor
    {
        protected override void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            cb.ItemsSource =
               (ViewModelExtensions.GetDataContext<PropertyItem>(sender as FrameworkElement)
               .Instance as IGDashItem)
               .Owner.Editor.GetVideosForTemplate("*.mp4");
        }
    }
    public class GifsAPNGEditor : VideoEditor
    {
        protected override void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // Both patterns are queried, merged and sorted, so gif and apng files appear in one
            // ordered list.
            cb.ItemsSource = 
                (ViewModelExtensions.GetDataContext<PropertyItem>(sender as FrameworkElement)
                .Instance as IGDashItem)
                .Owner.Editor.GetGifsForTemplate("*.gif")
                .Concat((ViewModelExtensions.GetDataContext<PropertyItem>(sender as FrameworkElement)
                .Instance as IGDashItem)
                .Owner.Editor.GetGifsForTemplate("*.apng"))                
                .OrderBy(i => i)
                .ToList();
        }
    }
}
