// Written for the output plugins: the one-line name dialog that the control remapper (renaming
// a controller), the motion plugin (presets, setups, revisions) and the translator assistant (an API key)
// open; no file declared it. Built from its callers: a title, Value (prefilled, read back on OK) and
// AllowEmptyName.
using System.Windows.Controls;
using System.Windows.Data;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.OutputPlugins.EditorControls
{
    /// <summary>
    /// OK stays disabled while the name is empty, unless AllowEmptyName is set.
    /// </summary>
    public class SimpleNameInput : SHDialogContentBase
    {
        private string value = string.Empty;
        private bool allowEmptyName;

        public SimpleNameInput(string title)
        {
            Title = title;
            ShowOk = true;
            ShowCancel = true;
            var textBox = new TextBox { MinWidth = 300 };
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(Value)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            Content = textBox;
            UpdateOk();
        }

        public string Value
        {
            get => value;
            set
            {
                this.value = value ?? string.Empty;
                UpdateOk();
            }
        }

        public bool AllowEmptyName
        {
            get => allowEmptyName;
            set
            {
                allowEmptyName = value;
                UpdateOk();
            }
        }

        private void UpdateOk()
        {
            IsOkEnabled = AllowEmptyName || !string.IsNullOrWhiteSpace(value);
        }
    }
}
