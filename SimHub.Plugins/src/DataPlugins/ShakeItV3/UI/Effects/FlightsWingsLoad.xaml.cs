/*
 * Hosts the wing-load effect editor and exposes a FlightsWingsLoadContainer dependency property,
 * so XAML can bind the container the view edits; it stays null until something sets it.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects
{
    /// <summary>
    /// Interaction logic for FlightsWingsLoad.xaml
    /// </summary>
    public partial class FlightsWingsLoad : UserControl
    {
        /// <summary>
        /// Registered as a dependency property rather than a plain CLR property so it can be a
        /// binding target and have bindings follow its changes.
        /// </summary>
        public static readonly DependencyProperty FlightsWingsLoadContainerProperty = DependencyProperty.Register(
           "FlightsWingsLoadContainer",
           typeof(FlightsWingsLoadContainer),
           typeof(FlightsWingsLoad),
           new PropertyMetadata(null)
        );

        public FlightsWingsLoadContainer FlightsWingsLoadContainer
        {
            get { return (FlightsWingsLoadContainer)GetValue(FlightsWingsLoadContainerProperty); }
            set { SetValue(FlightsWingsLoadContainerProperty, value); }
        }

        public FlightsWingsLoad()
        {
            InitializeComponent();
        }
    }
}
