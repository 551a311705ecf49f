using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Filters
{
    /// <summary>
    /// Interaction logic for SimpleGammaNoiseFilter.xaml
    /// </summary>
    public partial class SimpleGammaNoiseFilter : UserControl
    {
        #region Constructors.
        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleGammaNoiseFilter" /> class.
        /// </summary>
        public SimpleGammaNoiseFilter()
        {
            // Code-behind only loads the XAML; the filter's settings are expected to arrive
            // through DataContext.
            InitializeComponent();
        }
        #endregion
    }
}
