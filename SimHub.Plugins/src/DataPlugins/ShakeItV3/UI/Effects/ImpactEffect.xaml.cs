using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects
{
    /// <summary>
    /// Interaction logic for ImpactEffect.xaml
    /// </summary>
    public partial class ImpactEffect : UserControl
    {
        #region Constructors.
        /// <summary>
        /// Initializes a new instance of the <see cref="ImpactEffect"/> class.
        /// </summary>
        public ImpactEffect()
        {
            // Only loads the XAML; the panel works through bindings alone.
            InitializeComponent();
        }
        #endregion
    }
}
