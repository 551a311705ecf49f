/*
 * A user control whose edit button opens the animation editor dialog as a window, bound to the
 * same DataContext, so edits in the dialog land on the editor's own object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.UI;


namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI
{
    public partial class LedsAnimationEditor : System.Windows.Controls.UserControl
    {
        public LedsAnimationEditor()
        {
            InitializeComponent();
        }


        private async void EditAnimation_Click(object sender, RoutedEventArgs e)
        {
            await new LedsAnimationEditorDialog()
            {
                DataContext = this.DataContext
            }.ShowDialogWindowAsync(this);
        }
    }
}
