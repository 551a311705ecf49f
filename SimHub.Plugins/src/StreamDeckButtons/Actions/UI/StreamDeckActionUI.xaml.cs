/*
 * Code-behind for a Stream Deck action editor, whose StreamDeckAction dependency property carries
 * the action being edited. The role and action combo boxes fill their item lists when loaded and
 * again each time their drop-down opens, so the lists pick up roles and actions added since. The
 * filter combo shows string items whose text contains the typed input, ignoring case.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using SimHub.Plugins.OutputPlugins.ControlRemapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.StreamDeckButtons.Actions.UI
{
    public partial class StreamDeckActionUI : UserControl
    {
        public static readonly DependencyProperty StreamDeckActionProperty = DependencyProperty.Register(nameof(StreamDeckAction), typeof(StreamDeckAction), typeof(StreamDeckActionUI), new PropertyMetadata(default(StreamDeckAction)));
        public StreamDeckActionUI()
        {
            InitializeComponent();
        }
        public StreamDeckAction StreamDeckAction
        {
            get => (StreamDeckAction)GetValue(StreamDeckActionProperty);
            set => SetValue(StreamDeckActionProperty, value);
        }

        private void ComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).ItemsSource = PluginManager.GetInstance()?.GetPlugin<ControlMapperPlugin>()?.GetAllRoles() ?? new List<string>();
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            (sender as ComboBox).ItemsSource = PluginManager.GetInstance()?.GetPlugin<ControlMapperPlugin>()?.GetAllRoles() ?? new List<string>();
        }

        private void ActionComboBox_DropDownOpened(object sender, EventArgs e)
        {
            (sender as ComboBox).ItemsSource = PluginManager.GetInstance()?.GeneratedActions.Select(i => i.Key).ToList();
        }

        private void ActionComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            (sender as ComboBox).ItemsSource = PluginManager.GetInstance()?.GeneratedActions.Select(i => i.Key).ToList();
        }

        private void SHFilterComboBox_OnFilter(object sender, SHFilterComboBox.FilterEventArgs e)
        {
            // Non-string items are hidden. Both sides are lowercased, so the input gear shows an
            // item named Gear Up.
            e.Show = e.Value is string value && value.ToLower().Contains(e.Input?.ToLower());
        }
    }
}
