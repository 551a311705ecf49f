/*
 * Dialog content for animation editing that loads its markup and turns on the base dialog's OK
 * button.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    public partial class LedsAnimationEditorDialog : SHDialogContentBase
    {
        public LedsAnimationEditorDialog()
        {
            InitializeComponent();  
            ShowOk = true;
        }
    }
}
