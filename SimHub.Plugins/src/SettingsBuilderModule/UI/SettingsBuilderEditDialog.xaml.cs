// Written for SimHub.Plugins: the dialog editing a SettingsBuilder (the stream deck button editors' "edit
// settings"); it shows the built settings editor; no file declared it.
using System.Windows;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.SettingsBuilderModule.UI
{
    public partial class SettingsBuilderEditDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty SettingsBuilderProperty = DependencyProperty.Register(
            nameof(SettingsBuilder), typeof(SettingsBuilder), typeof(SettingsBuilderEditDialog), new PropertyMetadata(null));

        public SettingsBuilderEditDialog()
        {
            InitializeComponent();
            Title = "Settings";
            ShowOk = true;
        }

        public SettingsBuilder SettingsBuilder
        {
            get => (SettingsBuilder)GetValue(SettingsBuilderProperty);
            set => SetValue(SettingsBuilderProperty, value);
        }
    }
}
