/*
 * A settings panel for dashboard playlists that forwards its commands to the bound
 * DashPlaylistManager. The manager handles game playlists, default playlists and shortcuts itself.
 * Per-car playlists are built here: the user picks a car that no per-car playlist uses yet, the
 * car is wrapped in a new CarDash, and a PlaylistEditor supplies its dashboards. The CarDash joins
 * the current game playlist's CarDashes only when the editor returns OK. Every change to car
 * playlists made in this control ends with ReapplyCarSettings, and a change of dashboard selection
 * triggers ReapplyGameSettings.
 */
using GameReaderCommon.GameSettings.Car;
using NCalc;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.Dash.WPFUI;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using SimHubWPF.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist.UI
{
    /// <summary>
    /// Logique d'interaction pour PlaylistSettingsControl.xaml
    /// </summary>
    public partial class PlaylistSettingsControl : UserControl
    {
        public PlaylistSettingsControl()
        {
            InitializeComponent();
        }

        public DashPlaylistManager DashPlaylistManager
        {
            get { return (DashPlaylistManager)GetValue(DashPlaylistManagerProperty); }
            set { SetValue(DashPlaylistManagerProperty, value); }
        }
        public static readonly DependencyProperty DashPlaylistManagerProperty =
            DependencyProperty.Register("DashPlaylistManager", typeof(DashPlaylistManager), typeof(PlaylistSettingsControl), new PropertyMetadata(null));        

        private void EditGamePlaylist_Click(object sender, RoutedEventArgs e)
        {
            DashPlaylistManager.EditGamePlaylist(this);
        }

        private void EditDefaultPlaylist_Click(object sender, RoutedEventArgs e)
        {
            DashPlaylistManager.EditDefaultPlaylist(this);
        }

        private void perCarDash(object sender, RoutedEventArgs e)
        {
            DashPlaylistManager.EditPerCarDashs();
        }

        /// <summary>
        /// The list is rebuilt each time the drop-down opens, so newly added dashboards show up. It
        /// holds the distinct, non-blank categories of the shown dashboards.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            (sender as ComboBox).ItemsSource = GraphicalDashPlugin.GetSettings().ShownItemsNoGroup.Select(i => i.Parameters.Category).Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().ToList();
        }

        private async void AddCar_Click(object sender, RoutedEventArgs e)
        {
            var car = await PromptForUnusedCar();

            // Null means the picker was closed without a car being picked, so nothing is created.
            if (car == null)
            {                
                return;
            }

            CarDash dash = new CarDash();
            CarSelection selection = new CarSelection(car);
            dash.Cars.Add(selection);

            var pe = new PlaylistEditor(dash);
            // On cancel the new CarDash is discarded without being added, so no half-built per-car
            // playlist reaches the settings.
            if (await pe.ShowDialogWindowAsync(this) == System.Windows.Forms.DialogResult.OK)
            {
                dash.Items = pe.PlaylistItems;
                DashPlaylistManager.DashPlaylistSettings.CurrentGamePlaylist.CarDashes.Add(dash);
                DashPlaylistManager.ReapplyCarSettings();
            }                    
        }

        /// <summary>
        /// Marks the current playlist's creation candidate as the last car used. The
        /// null-conditional chain keeps a missing playlist or candidate from throwing.
        /// </summary>
        private string GetCarName(CarSettings i)
        {
            if (i.CarId == DashPlaylistManager.DashPlaylistSettings.CurrentGamePlaylist?.CarCreationCandidate?.CarId)
            {
                return $"{i.CarModel} (last car used)";
            }
            return i.CarModel;
        }

        private async Task<GameReaderCommon.GameSettings.Car.CarSettings> PromptForUnusedCar()
        {
            // A car counts as unused when its CarId appears in no CarDash of the current game
            // playlist. Cars added through this control therefore end up in at most one per-car
            // playlist.
            var unusedCars = (PluginManager.Instance.GameManager).CarManager.GameSettings.CarSettings.Where(i => !DashPlaylistManager.DashPlaylistSettings.CurrentGamePlaylist.CarDashes.SelectMany(a => a.Cars).Any(j => j.CarId == i.CarId)).ToList();
            
            // Each entry keeps its CarSettings in Tag, so the chosen car can be read back from the
            // picker's Result. The entries are built from the list computed above whenever the
            // picker asks for them.
            var pp = new SettingsPropertiesPicker(new NCalcEngineBase(), () => unusedCars.Select(i => new EditorPropertyEntry()
            {
                Name = GetCarName(i),
                ShortAlias = i.CarModel,
                Tag = i,
                ValueProvider = () => i.CarId,
                PluginName = "Cars"
            }), "UNASSIGNED CARS");
            await pp.ShowDialogWindowAsync(this);
            // Returns null when the picker has no result or its Tag is not a CarSettings.
            return (pp?.Result?.Tag as GameReaderCommon.GameSettings.Car.CarSettings);
        }

        private async void EditCarPlaylist_click(object sender, RoutedEventArgs e)
        {
            // The row's DataContext is the per-car playlist. Its items are replaced only when the
            // editor returns OK.
            var carDash = (sender as FrameworkElement).DataContext as DashPlaylist;
            PlaylistEditor pe = new PlaylistEditor(carDash);
            if (await pe.ShowDialogWindowAsync(this) == System.Windows.Forms.DialogResult.OK)
            {
                carDash.Items = pe.PlaylistItems;
                DashPlaylistManager.ReapplyCarSettings();
            }                    
        }

        private void DeleteCarPlaylist_click(object sender, RoutedEventArgs e)
        {
            var playlist = (sender as FrameworkElement).DataContext as CarDash;
            // The playlist is deleted only after the user confirms with OK.
            if (MessageBox.Show("Are your sure to want to delete this playlist ?","Confirmation", MessageBoxButton.OKCancel, MessageBoxImage.Question) ==  MessageBoxResult.OK)
            {
                DashPlaylistManager.DashPlaylistSettings.CurrentGamePlaylist.CarDashes.Remove(playlist);
                DashPlaylistManager.ReapplyCarSettings();
            }
        }

        private async void AddCandidateCar_Click(object sender, RoutedEventArgs e)
        {
            CarDash dash = new CarDash();
            // Uses the playlist's creation candidate directly instead of prompting, then follows
            // the same editor flow as AddCar_Click.
            CarSelection selection = new CarSelection(DashPlaylistManager.DashPlaylistSettings.CurrentGamePlaylist.CarCreationCandidate);
            dash.Cars.Add(selection);

            var pe = new PlaylistEditor(dash);
            if (await pe.ShowDialogWindowAsync(this) == System.Windows.Forms.DialogResult.OK)
            {
                dash.Items = pe.PlaylistItems;
                DashPlaylistManager.DashPlaylistSettings.CurrentGamePlaylist.CarDashes.Add(dash);
                DashPlaylistManager.ReapplyCarSettings();
            }
        }

        private void DashboardCombobox_SelectedDashboardChanged(object sender, SelectionChangedEventArgs e)
        {
            DashPlaylistManager.ReapplyGameSettings();
        }

        private void PackIconMaterial_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void deleteCar_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private async void AddCarToPlaylist_Click(object sender, RoutedEventArgs e)
        {            
            // Adds another car to an existing per-car playlist. The same unused-car filter
            // applies, so a car already in any CarDash cannot be chosen.
            var playlist = (sender as FrameworkElement).DataContext as CarDash;
            var car = await PromptForUnusedCar();
            if (car != null)
            {                
                playlist.Cars.Add(new CarSelection(car));
                DashPlaylistManager.ReapplyCarSettings();
            }
        }

        /// <summary>
        /// CarLabel raises this after it has removed its car, so settings are reapplied against the
        /// updated Cars list.
        /// </summary>
        private void CarLabel_CarDeleted(object sender, EventArgs e)
        {
            DashPlaylistManager.ReapplyCarSettings();
        }

        private void newShortcut_Click(object sender, RoutedEventArgs e)
        {
            DashPlaylistManager.AddDashShortcut();
        }

        private void DeleteShortcut_click(object sender, RoutedEventArgs e)
        {
            DashPlaylistManager.DeleteShortcut((sender as FrameworkElement).DataContext as DashShortcut);
        }
    }
}
