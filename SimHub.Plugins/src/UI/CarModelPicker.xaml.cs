/*
 * Fills an existing CarChoice object from a picker dialog instead of replacing it. On add, it
 * gathers every known car with no game filter and raises BeforePicking so subscribers can edit the
 * candidates. It then removes duplicates and drops entries without an id that another entry with
 * an id shadows by the same model name. The picked car is copied into the current CarChoice. When
 * CarChoice is null, both the pick and the clear have no effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Logique d'interaction pour CarModelPicker.xaml
    /// </summary>
    public partial class CarModelPicker : UserControl
    {
        /// <summary>
        /// Raised synchronously before the dialog opens. Handlers receive args.CarChoices already
        /// filled with the built-in sorted list and may add to it or remove from it.
        /// </summary>
        public event EventHandler<ExternalCarChoicesArgs> BeforePicking;

        public static readonly DependencyProperty AvailableCarsProperty = DependencyProperty.Register("AvailableCars", typeof(IEnumerable<CarChoice>), typeof(CarModelPicker), new PropertyMetadata(null));

        public IEnumerable<CarChoice> AvailableCars
        {
            get { return (IEnumerable<CarChoice>)GetValue(AvailableCarsProperty); }
            set { SetValue(AvailableCarsProperty, value); }
        }

        /// <summary>
        /// Plain metadata, with no two-way default and no callback. The control changes the held
        /// object's contents, not the property value.
        /// </summary>
        public static readonly DependencyProperty CarChoiceProperty = DependencyProperty.Register("CarChoice", typeof(CarChoice), typeof(CarModelPicker), new PropertyMetadata(null));

        public CarChoice CarChoice
        {
            get { return (CarChoice)GetValue(CarChoiceProperty); }
            set { SetValue(CarChoiceProperty, value); }
        }

        public CarModelPicker()
        {
            InitializeComponent();
        }

        private async void AddCar_Click(object sender, RoutedEventArgs e)
        {
            var unusedCars = CarChoiceHelper.GetCarChoices().OrderBy(i => i.CarModel).ToList();
            var args = new ExternalCarChoicesArgs();
            args.CarChoices.AddRange(unusedCars);
            BeforePicking?.Invoke(this, args);
            // Distinct compares entries by CarChoice's own equality, so repeated entries coming
            // from BeforePicking handlers collapse into one.
            var all = args.CarChoices.Distinct().ToList();
            var alreadyHasIdGivenName = all.Where(i => !string.IsNullOrEmpty(i.CarId)).ToList();
            // An entry with a null or empty CarId is dropped when another entry with a non-empty
            // CarId has the same CarModel. For example, "GT3" without an id and "GT3" with id
            // "gt3_a" leave only the second.
            foreach(var withoutid in all.Where(i => string.IsNullOrEmpty(i.CarId)).ToList())
            {
                if(alreadyHasIdGivenName.Any(i => i.CarModel == withoutid.CarModel))
                {
                    // The loop walks a ToList copy, so removing from all while looping does not
                    // break the enumeration.
                    all.Remove(withoutid);
                }
            }
            var pp = new OutputPlugins.Dash.WPFUI.SettingsPropertiesPicker(new OutputPlugins.Dash.TemplatingCommon.NCalcEngineBase(), () => all.Select(i => new SimHubWPF.Controls.EditorPropertyEntry() { Name = i.CarModel, ShortAlias = i.CarModel, Tag = i, ValueProvider = () => i.CarId, PluginName = "Vehicles" }), "KNOWN VEHICLES");
            await pp.ShowDialogWindowAsync(this);
            if (pp?.Result?.Tag != null)
            {
                // Copies into the existing instance so that holders of that object see the new
                // values. If CarChoice is null, the selection is dropped.
                this.CarChoice?.CopyFrom(pp?.Result?.Tag as CarChoice);
            }
        }

        private void ClearCar_Click(object sender, RoutedEventArgs e)
        {
            this.CarChoice?.Clear();
        }
    }
}
