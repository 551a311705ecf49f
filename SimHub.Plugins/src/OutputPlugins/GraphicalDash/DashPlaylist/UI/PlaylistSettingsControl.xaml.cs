using GameReaderCommon;
using GameReaderCommon.GameSettings.Car;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using SimHub.Plugins.OutputPlugins.Dash.WPFUI;
using SimHub.Plugins.UI;
using SimHubWPF.Controls;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist.UI
{
    public class PlaylistSettingsControl : UserControl, IComponentConnector, IStyleConnector
    {
        public static readonly DependencyProperty DashPlaylistManagerProperty = DependencyProperty.Register("DashPlaylistManager", typeof(DashPlaylistManager), typeof(PlaylistSettingsControl), new PropertyMetadata(null));

        internal PlaylistSettingsControl me;

        private bool _contentLoaded;

        public PlaylistSettingsControl()
        {
            InitializeComponent();
        }

        public DashPlaylistManager DashPlaylistManager
        {
            get => (DashPlaylistManager)GetValue(DashPlaylistManagerProperty);
            set => SetValue(DashPlaylistManagerProperty, value);
        }

        private void EditGamePlaylist_Click(object sender, RoutedEventArgs e) => DashPlaylistManager.EditGamePlaylist(this);

        private void EditDefaultPlaylist_Click(object sender, RoutedEventArgs e) => DashPlaylistManager.EditDefaultPlaylist(this);

        private void perCarDash(object sender, RoutedEventArgs e) => DashPlaylistManager.EditPerCarDashs();

        private void ComboBox_DropDownOpened(object sender, EventArgs e) => (sender as ComboBox).ItemsSource = (from i in DashPlaylistManager.AvailableDashboardItems
                                                                                                                where !i.Metadata.IsOverlay
                                                                                                                select i.Parameters.Category into i
                                                                                                                where !string.IsNullOrWhiteSpace(i)
                                                                                                                select i).Distinct().ToList();

        private async void AddCar_Click(object sender, RoutedEventArgs e)
        {
            var car = await PromptForUnusedCar();
            if (car != null)
            {
                var carDash = new CarDash();
                var car2 = new CarSelection(car);
                carDash.Cars.Add(car2);
                var playlistEditor = new PlaylistEditor(carDash, DashPlaylistManager.AvailableDashboardItems);
                if (await playlistEditor.ShowDialogWindowAsync(this, DialogOptions.None, default(double?), default(double?)) == System.Windows.Forms.DialogResult.OK)
                {
                    carDash.Items = playlistEditor.PlaylistItems;
                    DashPlaylistManager.DashPlaylistSettings.CurrentGamePlaylist.CarDashes.Add(carDash);
                    DashPlaylistManager.ReapplyCarSettings();
                }
            }
        }

        private string GetCarName(CarSettings i)
        {
            if (i.CarId == DashPlaylistManager.DashPlaylistSettings.CurrentGamePlaylist?.CarCreationCandidate?.CarId)
                return $"{i.CarModel} (last car used)";

            return i.CarModel;
        }

        private async System.Threading.Tasks.Task<CarSettings> PromptForUnusedCar()
        {
            var unusedCars = ((ICarManager)PluginManager.Instance.GameManager).CarManager.GameSettings.CarSettings
                    .Where(i => !DashPlaylistManager.DashPlaylistSettings.CurrentGamePlaylist.CarDashes.SelectMany(a => a.Cars).Any(j => j.CarId == i.CarId)).ToList();

            var pp = new SettingsPropertiesPicker(new NCalcEngineBase(), () => unusedCars.Select(i => new EditorPropertyEntry
            {
                Name = GetCarName(i),
                ShortAlias = i.CarModel,
                Tag = i,
                ValueProvider = () => i.CarId,
                PluginName = "Cars"
            }), "UNASSIGNED CARS");

            await pp.ShowDialogWindowAsync(this, DialogOptions.None, default(double?), default(double?));

            return pp?.Result?.Tag as CarSettings;
        }

        private async void EditCarPlaylist_click(object sender, RoutedEventArgs e)
        {
            var playlist = (sender as FrameworkElement).DataContext as DashPlaylist;

            var playlistEditor = new PlaylistEditor(playlist, DashPlaylistManager.AvailableDashboardItems);
            if (await playlistEditor.ShowDialogWindowAsync(this, DialogOptions.None, default, default) == System.Windows.Forms.DialogResult.OK)
            {
                playlist.Items = playlistEditor.PlaylistItems;

                DashPlaylistManager.ReapplyCarSettings();
            }
        }

        private void DeleteCarPlaylist_click(object sender, RoutedEventArgs e)
        {
            var playlist = (sender as FrameworkElement).DataContext as CarDash;

            if (MessageBox.Show("Are your sure to want to delete this playlist ?", "Confirmation", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                DashPlaylistManager.DashPlaylistSettings.CurrentGamePlaylist.CarDashes.Remove(playlist);
                DashPlaylistManager.ReapplyCarSettings();
            }
        }

        private async void AddCandidateCar_Click(object sender, RoutedEventArgs e)
        {
            var carDash = new CarDash();
            var car = new CarSelection(DashPlaylistManager.DashPlaylistSettings.CurrentGamePlaylist.CarCreationCandidate);
            carDash.Cars.Add(car);
            var playlistEditor = new PlaylistEditor(carDash, DashPlaylistManager.AvailableDashboardItems);
            if (await playlistEditor.ShowDialogWindowAsync(this, DialogOptions.None, default(double?), default(double?)) == System.Windows.Forms.DialogResult.OK)
            {
                carDash.Items = playlistEditor.PlaylistItems;
                DashPlaylistManager.DashPlaylistSettings.CurrentGamePlaylist.CarDashes.Add(carDash);
                DashPlaylistManager.ReapplyCarSettings();
            }
        }

        private void DashboardCombobox_SelectedDashboardChanged(object sender, SelectionChangedEventArgs e) => DashPlaylistManager.ReapplyGameSettings();

        private void PackIconMaterial_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void deleteCar_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private async void AddCarToPlaylist_Click(object sender, RoutedEventArgs e)
        {
            var car = (sender as FrameworkElement).DataContext as CarDash;
            var c =await PromptForUnusedCar();

            if (c != null)
            {
                car.Cars.Add(new CarSelection(c));
                DashPlaylistManager.ReapplyCarSettings();
            }
        }

        private void CarLabel_CarDeleted(object sender, EventArgs e) => this.DashPlaylistManager.ReapplyCarSettings();

        private void newShortcut_Click(object sender, RoutedEventArgs e) => DashPlaylistManager.AddDashShortcut();

        private void DeleteShortcut_click(object sender, RoutedEventArgs e)
        {
            var shortcut = (sender as FrameworkElement).DataContext as DashShortcut;

            DashPlaylistManager.DeleteShortcut(shortcut);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            var resourceLocater = new System.Uri("/SimHub.Plugins;component/outputplugins/graphicaldash/dashplaylist/ui/playlistsettingscontrol.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        internal Delegate _CreateDelegate(Type delegateType, string handler) => Delegate.CreateDelegate(delegateType, this, handler);

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    me = (PlaylistSettingsControl)target;
                    return;
                case 2:
                    ((ComboBox)target).DropDownOpened += ComboBox_DropDownOpened;
                    return;
                default:
                    _contentLoaded = true;
                    return;
            }
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 3:
                    ((Button)target).Click += AddCarToPlaylist_Click;
                    return;
                case 4:
                    ((Button)target).Click += EditCarPlaylist_click;
                    return;
                case 5:
                    ((Button)target).Click += DeleteCarPlaylist_click;
                    return;
                case 6:
                    ((Button)target).Click += DeleteShortcut_click;
                    return;
                default:
                    return;
            }
        }
    }
}
