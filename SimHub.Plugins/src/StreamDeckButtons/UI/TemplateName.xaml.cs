// Written for SimHub.Plugins: the dialog asking the name of a button template (the button editors' "save as
// template"); no file declared it.
using SimHub.Plugins.UI;

namespace SimHub.Plugins.StreamDeckButtons.UI
{
    public partial class TemplateName : SHDialogContentBase
    {
        public TemplateName()
        {
            InitializeComponent();
            Title = "Template name";
            ShowOk = true;
            ShowCancel = true;
        }

        public string Value { get; set; }
    }
}
