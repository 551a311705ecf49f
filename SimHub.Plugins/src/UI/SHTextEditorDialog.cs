using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// A dialog that edits one text (OK keeps it in Text, Cancel drops it); with showResetSettings the
    /// dialog's Reset button empties the text.
    /// </summary>
    public class SHTextEditorDialog : SHDialogContentBase
    {
        private readonly TextBox textBox = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 120, MinWidth = 400 };

        private SHTextEditorDialog(string title, string text, bool showResetSettings)
        {
            Title = title;
            textBox.Text = text ?? "";
            Content = textBox;
            ShowOk = true;
            ShowCancel = true;
            ShowReset = showResetSettings;
        }

        public static SHTextEditorDialog Create(string title, string text, bool showResetSettings = false)
        {
            return new SHTextEditorDialog(title, text, showResetSettings);
        }

        /// <summary>The edited text.</summary>
        public string Text => textBox.Text;

        public override void Reset()
        {
            textBox.Text = "";
        }
    }
}
