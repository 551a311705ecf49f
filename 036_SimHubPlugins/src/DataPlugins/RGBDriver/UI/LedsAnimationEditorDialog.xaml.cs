using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.IconPacks;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedsAnimationEditorDialog.xaml
    /// </summary>
    public partial class LedsAnimationEditorDialog : SHDialogContentBase
    {
        /// <summary>
        /// Shows only the OK button; content is supplied elsewhere.
        /// </summary>
        public LedsAnimationEditorDialog()
        {
            InitializeComponent();
            ShowOk = true;
        }
    }
}
