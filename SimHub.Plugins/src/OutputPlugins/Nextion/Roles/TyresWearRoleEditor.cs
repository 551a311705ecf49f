// Written for the Nextion plugin: the settings editor of the tyre wear role (its DataContext
// is the role): the tyre, the decimals and the unit.
using System;
using System.Windows.Controls;
using System.Windows.Data;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models.BuiltIn.Enums;

namespace SimHub.Plugins.OutputPlugins.Nextion.Roles
{
    public class TyresWearRoleEditor : UserControl
    {
        public TyresWearRoleEditor()
        {
            var tyre = new ComboBox { ItemsSource = Enum.GetValues(typeof(Tyres)) };
            tyre.SetBinding(ComboBox.SelectedItemProperty, new Binding("SettingsInstance.TyrePosition"));
            var precision = new TextBox();
            precision.SetBinding(TextBox.TextProperty, new Binding("SettingsInstance.Precision"));
            var unit = new CheckBox { Content = "Append %" };
            unit.SetBinding(CheckBox.IsCheckedProperty, new Binding("SettingsInstance.AppendUnit"));
            var panel = new StackPanel();
            panel.Children.Add(tyre);
            panel.Children.Add(precision);
            panel.Children.Add(unit);
            Content = panel;
        }
    }
}
