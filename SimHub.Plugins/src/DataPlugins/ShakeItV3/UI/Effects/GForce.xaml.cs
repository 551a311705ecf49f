using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects
{
    /// <summary>
    /// Interaction logic for GForce.xaml
    /// </summary>
    public partial class GForce : UserControl
    {
        #region Constructors.
        /// <summary>
        /// Initializes a new instance of the <see cref="GForce"/> class.
        /// </summary>
        public GForce()
        {
            InitializeComponent();
        }
        #endregion
        /// <summary>
        /// Swallows clicks on a toggle that is already checked, so it cannot be unchecked by
        /// clicking and one option in the group always stays selected.
        /// </summary>
        private void ToggleButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == true)
                e.Handled = true;
        }

    }
}
