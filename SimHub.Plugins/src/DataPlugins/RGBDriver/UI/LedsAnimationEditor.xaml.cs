// using SimHub.Plugins.DataPlugins.RGBDriver.ViewModel; -- no file declares this namespace, and nothing of it is used here
using SimHub.Plugins.UI;
using System;

using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI
{
    /// <summary>
    /// Logique d'interaction pour LedsAnimationEditor.xaml
    /// </summary>
    public partial class LedsAnimationEditor : UserControl
    {
        public LedsAnimationEditor()
        {
            InitializeComponent();
        }

        private async void EditAnimation_Click(object sender, RoutedEventArgs e)
        {
            // The dialog shares this editor's DataContext, so edits apply to the same animation
            // object directly.
            await (new LedsAnimationEditorDialog() { DataContext = DataContext }).ShowDialogWindowAsync(this);
        }
    }
}
