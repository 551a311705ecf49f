/*
 * A user control whose combo box is refilled each time its drop-down opens, with the car models
 * from the current game's car settings sorted in ascending order.
 */
using GameReaderCommon;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.UI.Group
{
    /// <summary>
    /// CarModelGroup.xaml 的交互逻辑
    /// </summary>
    public partial class CarModelGroup : UserControl
    {
        public CarModelGroup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The list is rebuilt on every open, so cars added since the last open appear, and
        /// duplicate models are kept.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            (sender as ComboBox).ItemsSource = (PluginManager.Instance.GameManager).CarManager
                .GameSettings.CarSettings.Select(i => i.CarModel).OrderBy(i => i).ToList();
        }
    }
}
