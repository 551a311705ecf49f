/*
 * Dialog content that only loads its XAML and shows an OK button.
 */
using SimHub.Plugins.UI;

namespace SimHubWPF.Controls
{
    public partial class FullSpeed : SHDialogContentBase
    {
        public FullSpeed()
        {
            InitializeComponent();

            ShowOk = true;
        }
    }
}
