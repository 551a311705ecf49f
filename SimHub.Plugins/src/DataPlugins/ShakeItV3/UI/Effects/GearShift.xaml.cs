using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects
{
    /// <summary>
    /// Interaction logic for GearShift.xaml
    /// </summary>
    public partial class GearShift : UserControl
    {
        #region Constructors.
        /// <summary>
        /// Initializes a new instance of the <see cref="GearShift"/> class.
        /// </summary>
        public GearShift()
        {
            // Only loads the XAML; the panel works through bindings alone.
            InitializeComponent();
        }
        #endregion
    }
}
