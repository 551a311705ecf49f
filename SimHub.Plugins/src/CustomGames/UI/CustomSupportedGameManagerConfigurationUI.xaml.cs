/*
 * Code-behind for a user control that imports a logo picture for the bound
 * CustomSupportedGameManager. The manager comes in through the Manager dependency property, which
 * defaults to null. The picture button's handler reads the chosen file, passes it to
 * Images.FillImage with a 460 by 215 size and a black color, writes the result to the manager's
 * logo path and then asks the manager to refresh its picture.
 */
using Microsoft.Win32;
using SimHub.Plugins.ExternalSims;
using SimHub.Plugins.Styles;
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using TaltaZa.Extensions;

namespace SimHub.Plugins.CustomGames.UI
{
    /// <summary>
    /// Interaction logic for CustomSupportedGameManagerConfigurationUI.xaml
    /// </summary>
    public partial class CustomSupportedGameManagerConfigurationUI : UserControl
    {
        public CustomSupportedGameManagerConfigurationUI()
        {
            this.InitializeComponent();
        }

        public CustomSupportedGameManager Manager
        {
            get { return (CustomSupportedGameManager)GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }

        public static readonly DependencyProperty ManagerProperty =
            DependencyProperty.Register(
                "Manager",
                typeof(CustomSupportedGameManager),
                typeof(CustomSupportedGameManagerConfigurationUI),
                new PropertyMetadata(null));

        private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Any failure, from an unreadable file to a Manager that is still null, lands in the catch
        /// block. The user sees a message box first, and the exception is logged only after that
        /// box is awaited.
        /// </summary>
        private async void loadPicture_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog() { DefaultExt = ".*", Filter = "All files|*.png;*.bmp;*.jpg" };
            if (openFileDialog.ShowDialog() == true)
            {
                string filePath = openFileDialog.FileName;
                try
                {
                    using (FileStream destFs = File.OpenRead(filePath))
                    {
                        System.Drawing.Image image = Images.FillImage(460, 215, destFs, Color.Black);
                        string path = this.Manager.GetVirtualLogoPath();
                        // Image.Save does not create missing folders, so the logo directory is
                        // created first.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        image.Save(path);
                        this.Manager.RefreshPicture();
                    }
                }
                catch (Exception ex)
                {
                    await SHMessageBox.Show("Could not import the selected image, please try again with another image.");
                    Logging.Current.Error(ex);
                }
            }
        }
    }
}
