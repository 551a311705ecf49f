using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// A titled, filterable list of property entries. The entries come from PropertySource, read
    /// again on each Refresh; a double-click on an entry raises ItemDoubleClick with it.
    /// </summary>
    public class PropertyViewer2 : UserControl
    {
        private readonly TextBlock title = new TextBlock { Margin = new Thickness(0, 0, 0, 4) };
        private readonly TextBox filter = new TextBox { Margin = new Thickness(0, 0, 0, 4) };
        private readonly ListBox list = new ListBox { DisplayMemberPath = nameof(EditorPropertyEntry.Key), Background = null };

        public event Action<EditorPropertyEntry> ItemDoubleClick;

        public Func<IEnumerable<EditorPropertyEntry>> PropertySource { get; set; }

        public PropertyViewer2()
        {
            var panel = new DockPanel { LastChildFill = true };
            DockPanel.SetDock(title, Dock.Top);
            DockPanel.SetDock(filter, Dock.Top);
            panel.Children.Add(title);
            panel.Children.Add(filter);
            // With LastChildFill, the last child takes the remaining space, so the list must be
            // added after the two docked parts.
            panel.Children.Add(list);
            Content = panel;

            // Every keystroke reads PropertySource again.
            filter.TextChanged += (s, e) => Refresh();
            list.MouseDoubleClick += List_MouseDoubleClick;
            // The list is first filled on Loaded, so a PropertySource set after construction but
            // before loading is used.
            Loaded += (s, e) => Refresh();
        }

        public void SetTitle(string text)
        {
            title.Text = text;
        }

        public void Refresh()
        {
            var text = filter.Text ?? "";
            // A null source shows an empty list. An empty filter shows everything; otherwise the
            // text must appear in Key or ShortAlias, ignoring case, so "rpm" matches "Rpms". A
            // null Key or alias counts as empty text.
            list.ItemsSource = (PropertySource?.Invoke() ?? Enumerable.Empty<EditorPropertyEntry>())
                .Where(i => text == ""
                    || (i.Key ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                    || (i.ShortAlias ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
        }

        public EditorPropertyEntry GetSelectedItem()
        {
            // Null when nothing is selected.
            return list.SelectedItem as EditorPropertyEntry;
        }

        private void List_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click on an entry counts, not one on the empty area of the list.
            var container = ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (container?.DataContext is EditorPropertyEntry item)
            {
                ItemDoubleClick?.Invoke(item);
            }
        }
    }
}
