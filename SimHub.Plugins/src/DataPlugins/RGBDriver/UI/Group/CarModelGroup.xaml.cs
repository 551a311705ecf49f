/*
 * Code-behind for a control whose combo box lists the car settings' model names, sorted.
 */
using GameReaderCommon;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.RGBDriver.UI.Group
{
    public partial class CarModelGroup : UserControl
    {
        public CarModelGroup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilt on every drop-down open so current settings show; duplicate models are not
        /// removed.
        /// </summary>
        private void ComboBox_DropDownOpened(object sender, System.EventArgs e)
        {
            (sender as ComboBox).ItemsSource = (PluginManager.Instance.GameManager).CarManager.GameSettings.CarSettings
                .Select(i => i.CarModel)
                .OrderBy(i => i)
                .ToList();
        }
    }
}
