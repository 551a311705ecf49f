/*
 * A dialog for choosing which supported games appear in the game list, working directly on
 * MainModel.SupportedGames. Its buttons mark every game as shown, hide every game, or clear the
 * current choices and run automatic detection. MainModel must be set before any button is used.
 */
using AcTools.Utils.Helpers;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;

using System.Windows;


namespace SimHubWPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour GameListSetupDialog.xaml
    /// </summary>
    public partial class GameListSetupDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty MainModelProperty = DependencyProperty.Register("MainModel", typeof(MainModel), typeof(GameListSetupDialog), new PropertyMetadata(null));

        public MainModel MainModel
        {
            get { return (MainModel)GetValue(MainModelProperty); }
            set { SetValue(MainModelProperty, value); }
        }

        public GameListSetupDialog()
        {
            InitializeComponent();
            // Enables the OK button provided by the SHDialogContentBase dialog.
            ShowOk = true;
        }
        /// <summary>
        /// The warning is awaited before anything changes. Every game's IsShown is then cleared so
        /// earlier choices do not carry into the AutoDetectGames run.
        /// </summary>
        private async void Autodetect_Click(object sender, RoutedEventArgs e)
        {
            await SHMessageBox.Show(this, "Automatic detection can't detect your console games or can miss some games, do not hesitate to check the list.", "Autodetect", MessageBoxButton.OK,MessageBoxImage.Information);
            MainModel.SupportedGames.ForEach(i => { i.IsShown = false; });
            MainModel.AutoDetectGames();
        }
        private void CheckeAll_Click(object sender, RoutedEventArgs e)
        {
            MainModel.SupportedGames.ForEach(i => { i.IsShown = true; });
        }
        private void UnCheckeAll_Click(object sender, RoutedEventArgs e)
        {
            MainModel.SupportedGames.ForEach(i => { i.IsHidden = true; });
        }
    }
   

}
