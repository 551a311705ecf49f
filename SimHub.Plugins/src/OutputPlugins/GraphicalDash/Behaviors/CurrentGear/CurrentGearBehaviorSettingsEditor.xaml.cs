/*
 * Code-behind that only loads the editor's XAML; CurrentGearBehavior sets the settings as its
 * DataContext.
 */
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.CurrentGear;

/// <summary>
///     Logique d'interaction pour CurrentGearBehaviorSettingsEditor.xaml
/// </summary>
public partial class CurrentGearBehaviorSettingsEditor : UserControl
{
    public CurrentGearBehaviorSettingsEditor()
    {
        InitializeComponent();
    }
}
