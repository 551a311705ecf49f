/*
 * A small WPF control that shows one car of a per-car dashboard playlist and lets the user remove
 * it. The car (CarSelection) and its owning playlist (CarDash) arrive as dependency properties.
 * The delete button takes the car out of the playlist's Cars list, then raises CarDeleted so the
 * host can react.
 */
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist.UI
{
    /// <summary>
    /// Logique d'interaction pour CarLabel.xaml
    /// </summary>
    public partial class CarLabel : UserControl
    {
        public CarLabel()
        {
            InitializeComponent();
        }

        public CarSelection CarSelection
        {
            get { return (CarSelection)GetValue(CarSelectionProperty); }
            set { SetValue(CarSelectionProperty, value); }
        }
        public static readonly DependencyProperty CarSelectionProperty =
            DependencyProperty.Register("CarSelection", typeof(CarSelection), typeof(CarLabel), new PropertyMetadata(null));

        public CarDash CarDash
        {
            get { return (CarDash)GetValue(CarDashProperty); }
            set { SetValue(CarDashProperty, value); }
        }
        public static readonly DependencyProperty CarDashProperty =
            DependencyProperty.Register("CarDash", typeof(CarDash), typeof(CarLabel), new PropertyMetadata(null));

        public event EventHandler CarDeleted;

        /// <summary>
        /// The car is removed before the event is raised, so handlers already see the shorter Cars
        /// list. Both dependency properties must be set, or the removal throws.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            CarDash.Cars.Remove(CarSelection);
            CarDeleted?.Invoke(this, new EventArgs());
        }        
    }
}
