/*
 * Edits a list of cars kept in the CarChoices observable collection. The add, delete and clear
 * handlers change that collection in place instead of replacing it, so they need a non-null
 * CarChoices, and bound views update through the collection's change notifications. The add button
 * offers only the cars for GameCode whose CarId is not already in the list. A change to GameCode
 * routes to UpdateCars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Logique d'interaction pour CarModelList.xaml
    /// </summary>
    public partial class CarModelList : UserControl
    {
        #region AvailableCars

        public static readonly DependencyProperty AvailableCarsProperty = DependencyProperty.Register("AvailableCars", typeof(IEnumerable<CarChoice>), typeof(CarModelList), new PropertyMetadata(null));

        public IEnumerable<CarChoice> AvailableCars
        {
            get { return (IEnumerable<CarChoice>)GetValue(AvailableCarsProperty); }
            set { SetValue(AvailableCarsProperty, value); }
        }

        public static readonly DependencyProperty GameCodeProperty = DependencyProperty.Register("GameCode", typeof(string), typeof(CarModelList), new PropertyMetadata(null, new PropertyChangedCallback(GameChanged)));

        public string GameCode
        {
            get { return (string)GetValue(GameCodeProperty); }
            set { SetValue(GameCodeProperty, value); }
        }

        #endregion

        #region CarChoices

        /// <summary>
        /// Has no change callback. The handlers always work on whichever collection instance is
        /// current at the time of the click.
        /// </summary>
        public static readonly DependencyProperty CarChoicesProperty = DependencyProperty.Register("CarChoices", typeof(System.Collections.ObjectModel.ObservableCollection<CarChoice>), typeof(CarModelList), new PropertyMetadata(null));

        public System.Collections.ObjectModel.ObservableCollection<CarChoice> CarChoices
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<CarChoice>)GetValue(CarChoicesProperty); }
            set { SetValue(CarChoicesProperty, value); }
        }

        #endregion

        public CarModelList()
        {
            InitializeComponent();
        }

        private bool reentry = false;

        public void UpdateCars()
        {
        }

        private static void CarChoiceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CarModelList).UpdateCars();
        }

        /// <summary>
        /// The metadata needs a static callback, so it casts the sender back to the instance.
        /// </summary>
        private static void GameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CarModelList).UpdateCars();
        }

        private void PART_ClearText_Click(object sender, RoutedEventArgs e)
        {
            // Clearing in place keeps the same instance, so bindings to it stay attached and
            // receive a reset notification.
            CarChoices.Clear();
            e.Handled = true;
        }

        private void DeleteCar_Click(object sender, RoutedEventArgs e)
        {
            var choice = (sender as FrameworkElement).GetDataContext<CarChoice>();
            // Removes the first item equal to the row's choice. If no such item is found, the list
            // is left unchanged.
            CarChoices.Remove(choice);
        }

        private async void AddCar_Click(object sender, RoutedEventArgs e)
        {
            var unusedCars = CarChoiceHelper.GetCarChoices(GameCode).OrderBy(i => i.CarModel).ToList();
            // Candidates are matched by CarId only. If the list holds id "a", the candidate with
            // id "a" is dropped even when its model differs. Candidates with a null id are dropped
            // if the list already has an entry whose id is null.
            unusedCars.RemoveAll(i => CarChoices.Any(j => j.CarId == i.CarId));
            var pp = new OutputPlugins.Dash.WPFUI.SettingsPropertiesPicker(new OutputPlugins.Dash.TemplatingCommon.NCalcEngineBase(), () => unusedCars.Select(i => new SimHubWPF.Controls.EditorPropertyEntry() { Name = i.CarModel, ShortAlias = i.CarModel, Tag = i, ValueProvider = () => i.CarId, PluginName = "Vehicles" }), "KNOWN VEHICLES");
            await pp.ShowDialogWindowAsync(this);
            // A cancelled dialog adds nothing. A picked car is appended to the end of the
            // collection.
            if (pp?.Result?.Tag != null)
            {
                CarChoices.Add(pp?.Result?.Tag as CarChoice);
            }
        }
    }
}
