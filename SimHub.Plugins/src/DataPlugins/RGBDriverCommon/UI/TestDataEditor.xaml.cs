/*
 * Code-behind for the test data editor, which pushes user actions into the TestLedsGameData that
 * serves as its DataContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon.UI
{
    /// <summary>
    /// Logique d'interaction pour TestDataEditor.xaml
    /// </summary>
    public partial class TestDataEditor : UserControl
    {
        public TestDataEditor()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marks the test car as having just started, using the local clock.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<TestLedsGameData>().CarStartedTime = DateTime.Now;
        }

        /// <summary>
        /// Fills the picker's choices with all cars from the test data provider, sorted by model.
        /// If there is no provider, or it returns null, nothing is added.
        /// </summary>
        private void CarModelPicker_BeforePicking(object sender, ExternalCarChoicesArgs e)
        {
            var choices = e.CarChoices;
            var availableCar = (sender as FrameworkElement).GetDataContext<TestLedsGameData>().Provider?.GetAllCarChoices()?.OrderBy(i => i.CarModel);
            choices.AddRange(availableCar ?? Enumerable.Empty<CarChoice>());
        }
    }
}
