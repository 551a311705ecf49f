/*
 * Dialog content for editing the area used to sense scene brightness. It gives a fixed title and
 * shows the OK button, with no other code-behind logic.
 */
using SimHub.Plugins.SimuLight.Models;
using SimHub.Plugins.UI;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Application = System.Windows.Application;
using DialogResult = System.Windows.Forms.DialogResult;
using Point = System.Windows.Point;

namespace SimHub.Plugins.SimuLight.UI
{
    public partial class SceneSensingEditor : SHDialogContentBase
    {
        public override string Title { get => "Edit scene brightness sensing area"; }

        public SceneSensingEditor()
        {
            InitializeComponent();
            ShowOk = true;
        }

    }
}
