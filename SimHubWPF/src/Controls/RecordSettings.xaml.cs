/*
 * Dialog content for record settings, with its title taken from SLoc.GetValue using a resource key
 * and the text "Record settings". The OK handler closes the dialog with DialogResult.OK.
 */
using System.Windows;
using System.Windows.Controls;

using SimHub.Plugins.UI;
using WelraLix;
using System.Windows.Forms;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Interaction logic for RecordSettings.xaml
    /// </summary>
    public partial class RecordSettings : SHDialogContentBase
    {
        public RecordSettings()
        {
            InitializeComponent();
        }
        
        public override string Title => SLoc.GetValue("RecordSettings_WindowTitle_RecordSettings", "Record settings");

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close(System.Windows.Forms.DialogResult.OK);
        }
        private void cancel_Record(object sender, RoutedEventArgs e)
        {
            // Closes without passing a result, unlike the OK handler.
            Close();
        }       
    }
}
