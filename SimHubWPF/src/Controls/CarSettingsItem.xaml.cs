/*
 * Code-behind for one row in the car list, which exposes a bindable CarSettings value and a delete
 * button. After confirmation, the delete button removes the car through the global PluginManager's
 * CarManager.
 */
using GameReaderCommon;
using GameReaderCommon.GameSettings.Car;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using System.Windows;
using System.Windows.Controls;

namespace SimHubWPF.Controls
{

    public partial class CarSettingsItem : UserControl
    {
        public CarSettingsItem()
        {
            InitializeComponent();


        }

        /// <summary>
        /// Bindable from XAML through CarSettingsProperty; it is null until something sets or binds
        /// it.
        /// </summary>
        public GameReaderCommon.GameSettings.Car.CarSettings CarSettings
        {
            get { return (GameReaderCommon.GameSettings.Car.CarSettings)GetValue(CarSettingsProperty); }
            set { SetValue(CarSettingsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CarSettings.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CarSettingsProperty =
            DependencyProperty.Register("CarSettings", typeof(GameReaderCommon.GameSettings.Car.CarSettings), typeof(CarSettingsItem), new PropertyMetadata(null));

        private async void buttonForgetCar_Click(object sender, RoutedEventArgs e)
        {
            if (await SHMessageBox.Show("Are you sure you want to delete all your customizations ? This operation can't be reverted.", "Confirm delete", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question) == System.Windows.Forms.DialogResult.OK)
            {
                // The car to remove comes from the clicked element's DataContext, not from the
                // CarSettings property. If that DataContext is not a CarSettings, null is passed
                // to RemoveCar.
                var carSettings = (sender as FrameworkElement).DataContext as GameReaderCommon.GameSettings.Car.CarSettings;
                PluginManager.Instance.GameManager.CarManager.RemoveCar(carSettings);
            }
        }
    }
}
