#region

using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;

#endregion

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.Effects {
    /// <summary>
    ///     Interaction logic for WheelsRumble.xaml
    /// </summary>
    public partial class WheelsRumble : UserControl {
        /// <summary>
        /// The XAML edits the container's ramp down settings through IWheelsRumbleContainer; the
        /// x:Name "me" gives bindings an element name to use.
        /// </summary>
        public WheelsRumble() {
            InitializeComponent();
        }

        public IWheelsRumbleContainer IWheelsRumbleContainer {
            get { return (IWheelsRumbleContainer)GetValue(IWheelsRumbleContainerProperty); }
            set { SetValue(IWheelsRumbleContainerProperty, value); }
        }

        /// <summary>
        /// The registered name must equal the CLR property name for XAML bindings to resolve. The
        /// default is null, so the control starts with no container.
        /// </summary>
        public static readonly DependencyProperty IWheelsRumbleContainerProperty = DependencyProperty.Register(
            "IWheelsRumbleContainer", typeof(IWheelsRumbleContainer), typeof(WheelsRumble),
            new PropertyMetadata(null));
    }
}
