using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects
{
    /// <summary>
    /// Interaction logic for MissedGear.xaml
    /// </summary>
    public partial class MissedGear : UserControl
    {
        #region Constructors.
        /// <summary>
        /// Initializes a new instance of the <see cref="MissedGear"/> class.
        /// </summary>
        public MissedGear()
        {
            // Only loads the XAML; the panel works through bindings alone.
            InitializeComponent();
        }
        #endregion
    }
}
