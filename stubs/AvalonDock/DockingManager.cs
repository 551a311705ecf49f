// Stand-in for AvalonDock's DockingManager (outside library, not served): the docking host control, with
// the theme that the parts set and the floating windows (the panes torn out into windows of their own)
// that they enable and disable. The documents and panes it is given (DocumentsSource, AnchorablesSource)
// are laid out plainly: the documents' tabs beside the panes' tabs, each tab headed by its item's Title
// and showing the item through the DataTemplate for its type; the document tab chosen is ActiveContent.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using AvalonDock.Controls;
using AvalonDock.Themes;

[assembly: System.Windows.Markup.XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "AvalonDock")]

namespace AvalonDock
{
    public class DockingManager : ContentControl
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register(nameof(Theme), typeof(Theme), typeof(DockingManager), new PropertyMetadata(null));
        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register(nameof(DocumentsSource), typeof(IEnumerable), typeof(DockingManager), new PropertyMetadata(null));
        public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register(nameof(AnchorablesSource), typeof(IEnumerable), typeof(DockingManager), new PropertyMetadata(null));
        public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register(nameof(ActiveContent), typeof(object), typeof(DockingManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly List<LayoutFloatingWindowControl> floatingWindows = new List<LayoutFloatingWindowControl>();

        public DockingManager()
        {
            var documents = new TabControl { DisplayMemberPath = "Title" };
            documents.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(DocumentsSource)) { Source = this });
            documents.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(ActiveContent)) { Source = this, Mode = BindingMode.TwoWay });
            var anchorables = new TabControl { DisplayMemberPath = "Title" };
            anchorables.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(AnchorablesSource)) { Source = this });
            var grid = new UniformGrid { Rows = 1 };
            grid.Children.Add(documents);
            grid.Children.Add(anchorables);
            Content = grid;
        }

        public Theme Theme
        {
            get => (Theme)GetValue(ThemeProperty);
            set => SetValue(ThemeProperty, value);
        }

        public IEnumerable DocumentsSource
        {
            get => (IEnumerable)GetValue(DocumentsSourceProperty);
            set => SetValue(DocumentsSourceProperty, value);
        }

        public IEnumerable AnchorablesSource
        {
            get => (IEnumerable)GetValue(AnchorablesSourceProperty);
            set => SetValue(AnchorablesSourceProperty, value);
        }

        public object ActiveContent
        {
            get => GetValue(ActiveContentProperty);
            set => SetValue(ActiveContentProperty, value);
        }

        /// <summary>The parts give the manager no panes to float, so this stand-in has none open.</summary>
        public IEnumerable<LayoutFloatingWindowControl> FloatingWindows => floatingWindows.ToArray();
    }
}
