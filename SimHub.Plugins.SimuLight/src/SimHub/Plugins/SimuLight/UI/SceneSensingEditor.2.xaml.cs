/*
 * Dialog content for editing the scene brightness sensing area. It supplies the dialog's title
 * text, and the constructor loads the XAML layout and sets ShowOk to true.
 */
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;

namespace Simhub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for SceneSensingEditor.xaml
    /// </summary>
    public partial class SceneSensingEditor : SHDialogContentBase
    {
        #region SHDialogContentBase

        public override string Title => "Edit scene brightness sensing area";

        #endregion

        public SceneSensingEditor()
        {
            InitializeComponent();
            ShowOk = true;
        }
    }
}
