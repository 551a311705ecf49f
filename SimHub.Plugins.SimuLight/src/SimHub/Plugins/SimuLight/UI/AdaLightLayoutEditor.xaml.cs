/*
 * Dialog content for editing a layout. It reports a fixed title and turns on the OK button once
 * its XAML components have loaded.
 */
using SimHub.Plugins.SimuLight.Models;
using SimHub.Plugins.UI;
using System.Windows;
using DialogResult = System.Windows.Forms.DialogResult;

namespace SimHub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for AdaLightLayoutEditor.xaml
    /// </summary>
    public partial class AdaLightLayoutEditor : SHDialogContentBase
    {
        public override string Title { get => "Edit layout"; }

        public AdaLightLayoutEditor()
        {
            InitializeComponent();
            ShowOk = true;
        }
    }
}
