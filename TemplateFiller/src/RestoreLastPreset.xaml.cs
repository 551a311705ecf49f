/*
 * Code-behind for a dialog whose two buttons both close the window after recording in fromScratch
 * which one was pressed; the field stays readable after Close.
 */
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;

namespace TemplateFiller
{
    /// <summary>
    /// Logique d'interaction pour RestoreLastPreset.xaml
    /// </summary>
    public partial class RestoreLastPreset : MetroWindow
    {
        public bool fromScratch = false;
        public RestoreLastPreset()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            fromScratch = false;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            fromScratch = true;
            this.Close();
        }
    }
}
