/*
 * Code-behind for a control that edits a StreamDeckAction bound through a dependency property. Its
 * combo boxes fill their item lists when loaded and again each time the drop-down opens, so items
 * added meanwhile appear. One box lists the control mapper plugin's roles, the other the keys of
 * the plugin manager's generated actions. A filter handler narrows items by case-insensitive
 * substring.
 */
using SimHub.Plugins.OutputPlugins.ControlRemapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash.UI;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace SimHub.Plugins.StreamDeckButtons.Actions.UI;

public partial class StreamDeckActionUI : UserControl
{
    public StreamDeckActionUI()
    {
        InitializeComponent();
    }

    public StreamDeckAction StreamDeckAction
    {
        get => (StreamDeckAction)GetValue(StreamDeckActionProperty);
        set => SetValue(StreamDeckActionProperty, value);
    }

    /// <summary>
    /// Registered without metadata, so the default value is null.
    /// </summary>
    public static readonly DependencyProperty StreamDeckActionProperty = DependencyProperty
        .Register(nameof(StreamDeckAction), typeof(StreamDeckAction), typeof(StreamDeckActionUI));

    /// <summary>
    /// Falls back to an empty list when the plugin manager or control mapper plugin is missing.
    /// </summary>
    private void ComboBox_Loaded(object sender, RoutedEventArgs e)
    {
        (sender as ComboBox).ItemsSource = PluginManager.GetInstance()
            ?.GetPlugin<ControlMapperPlugin>()
            ?.GetAllRoles() ?? new();
    }

    private void ComboBox_DropDownOpened(object sender, System.EventArgs e)
    {
        (sender as ComboBox)
            .ItemsSource = PluginManager.GetInstance()
                ?.GetPlugin<ControlMapperPlugin>()
                ?.GetAllRoles() ?? new();
    }

    /// <summary>
    /// With no plugin manager, ItemsSource becomes null and the list shows no items.
    /// </summary>
    private void ActionComboBox_DropDownOpened(object sender, System.EventArgs e)
    {
        (sender as ComboBox)
            .ItemsSource = PluginManager.GetInstance()
                ?.GeneratedActions.Select(i => i.Key).ToList();
    }

    private void ActionComboBox_Loaded(object sender, RoutedEventArgs e)
    {
        (sender as ComboBox)
            .ItemsSource =  PluginManager.GetInstance()
                ?.GeneratedActions.Select(i => i.Key).ToList();
    }

    private void SHFilterComboBox_OnFilter(object sender, SHFilterComboBox.FilterEventArgs e)
    {
        // Non-string values are hidden; for strings, "Oil" matches input "oi".
        e.Show = ((e.Value as string)?.ToLower())?.Contains(e.Input?.ToLower()) ?? false;
    }
}
