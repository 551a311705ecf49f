/*
 * WPF user control that binds a frequency-motors effects-to-channels model and an effects
 * container through two dependency properties. Code-behind does nothing beyond
 * InitializeComponent. The owner sets both properties, and the XAML draws and edits the mapping
 * from those bindings.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency.UI
{
    /// <summary>
    /// Interaction logic for MotorsEffectsToChannelsUI.xaml
    /// </summary>
    public partial class MotorsEffectsToChannelsUI : UserControl
    {
        /// <summary>
        /// Registered with a null default and no change callback, so assigning Model only refreshes
        /// the bindings that use it.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(MotorsWithFrequencyOutputManagerEffectsChannelsModel), typeof(MotorsEffectsToChannelsUI), new UIPropertyMetadata(default(MotorsWithFrequencyOutputManagerEffectsChannelsModel)));
        /// <summary>
        /// Same pattern as Model. The container is only exposed to the XAML bindings and is not
        /// used by code here.
        /// </summary>
        public static readonly DependencyProperty EffectsContainerBaseProperty = DependencyProperty.Register(nameof(EffectsContainerBase), typeof(EffectsContainerBase), typeof(MotorsEffectsToChannelsUI), new UIPropertyMetadata(default(EffectsContainerBase)));

        /// <summary>
        /// The XAML lists each placement of Model.Data with one check box per output channel.
        /// </summary>
        public MotorsEffectsToChannelsUI()
        {
            InitializeComponent();
        }
        public MotorsWithFrequencyOutputManagerEffectsChannelsModel Model
        {
            get { return (MotorsWithFrequencyOutputManagerEffectsChannelsModel)this.GetValue(ModelProperty); }
            set { this.SetValue(ModelProperty, value); }
        }

        public EffectsContainerBase EffectsContainerBase
        {
            get { return (EffectsContainerBase)this.GetValue(EffectsContainerBaseProperty); }
            set { this.SetValue(EffectsContainerBaseProperty, value); }
        }

    }
}
