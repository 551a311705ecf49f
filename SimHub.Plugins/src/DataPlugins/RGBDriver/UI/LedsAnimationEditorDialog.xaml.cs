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
        /// Shows only the OK button; its content is the animation editor over the DataContext the caller gives it.
        /// </summary>
        public LedsAnimationEditorDialog()
        {
            InitializeComponent();
            ShowOk = true;
        }
    }
}
