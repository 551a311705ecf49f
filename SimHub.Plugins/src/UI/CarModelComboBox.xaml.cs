/*
 * Holds one selected car for a game and lets the user pick or clear it. Changes to CarChoice or
 * GameCode, the Loaded event and opening the drop-down all route to UpdateCars. Typed text filters
 * entries by a case-insensitive match on the model name. The browse button shows a dialog of the
 * game's cars sorted by model and stores the picked entry as CarChoice, which flows back to a
 * bound source because the property binds two-way by default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Logique d'interaction pour CarModelComboBox.xaml
    /// </summary>
    public partial class CarModelComboBox : UserControl
    {
        #region AvailableCars

        /// <summary>
        /// Registered without a change callback, so assigning AvailableCars does not trigger
        /// UpdateCars.
        /// </summary>
        public static readonly DependencyProperty AvailableCarsProperty = DependencyProperty.Register("AvailableCars", typeof(IEnumerable<CarChoice>), typeof(CarModelComboBox), new PropertyMetadata(null));

        public IEnumerable<CarChoice> AvailableCars
        {
            get { return (IEnumerable<CarChoice>)GetValue(AvailableCarsProperty); }
            set { SetValue(AvailableCarsProperty, value); }
        }
        #endregion

        #region CarChoice

        /// <summary>
        /// Because the binding is two-way by default, the assignments in Button_Click and
        /// PART_ClearText_Click reach the bound source even when the binding states no Mode.
        /// </summary>
        public static readonly DependencyProperty CarChoiceProperty = DependencyProperty.Register("CarChoice", typeof(CarChoice), typeof(CarModelComboBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, CarChoiceChanged));

        public CarChoice CarChoice
        {
            get { return (CarChoice)GetValue(CarChoiceProperty); }
            set { SetValue(CarChoiceProperty, value); }
        }

        #endregion

        #region GameCode

        /// <summary>
        /// Decides which game's cars Button_Click asks CarChoiceHelper for.
        /// </summary>
        public static readonly DependencyProperty GameCodeProperty = DependencyProperty.Register("GameCode", typeof(string), typeof(CarModelComboBox), new PropertyMetadata(null, new PropertyChangedCallback(GameChanged)));

        public string GameCode
        {
            get { return (string)GetValue(GameCodeProperty); }
            set { SetValue(GameCodeProperty, value); }
        }
        #endregion

        private Dictionary<string, CarChoice> previousChoices = new Dictionary<string, CarChoice>();

        public CarModelComboBox()
        {
            InitializeComponent();
            Loaded += CarModelComboBox_Loaded;
        }

        private bool reentry = false;

        public void UpdateCars()
        {
        }

        /// <summary>
        /// The metadata needs a static callback, so it casts the sender back to the instance.
        /// </summary>
        private static void CarChoiceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CarModelComboBox).UpdateCars();
        }

        private static void GameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CarModelComboBox).UpdateCars();
        }

        private void CarModelComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateCars();
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            UpdateCars();
        }

        /// <summary>
        /// Both sides are lowercased and matched as a substring, so input "gt" shows "Porsche GT3".
        /// A null model becomes "" and is shown only for empty input. Values that are not CarChoice
        /// leave e.Show as it was.
        /// </summary>
        private void SHFilterComboBox_OnFilter(object sender, OutputPlugins.GraphicalDash.UI.SHFilterComboBox.FilterEventArgs e)
        {
            if (e.Value is CarChoice car)
            {
                e.Show = (car.CarModel ?? "").ToLower().Contains(e.Input.ToLower());
            }
        }

        /// <summary>
        /// The list is rebuilt on every click. Each picker entry carries its CarChoice in Tag, so
        /// the result maps straight back to the car without a lookup.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            var unusedCars = CarChoiceHelper.GetCarChoices(GameCode).OrderBy(i => i.CarModel).ToList();
            var pp = new OutputPlugins.Dash.WPFUI.SettingsPropertiesPicker(new OutputPlugins.Dash.TemplatingCommon.NCalcEngineBase(), () => unusedCars.Select(i => new SimHubWPF.Controls.EditorPropertyEntry() { Name = i.CarModel, ShortAlias = i.CarModel, Tag = i, ValueProvider = () => i.CarId, PluginName = "Vehicles" }), "KNOWN VEHICLES");
            await pp.ShowDialogWindowAsync(this);
            // A cancelled dialog, or a result with no tag, leaves CarChoice unchanged.
            if (pp?.Result?.Tag != null)
            {
                this.CarChoice = pp?.Result?.Tag as CarChoice;
            }
        }

        private void PART_ClearText_Click(object sender, RoutedEventArgs e)
        {
            CarChoice = null;
            // Marks the routed click as handled so that elements higher in the tree do not treat
            // it as unhandled.
            e.Handled = true;
        }
    }
}
