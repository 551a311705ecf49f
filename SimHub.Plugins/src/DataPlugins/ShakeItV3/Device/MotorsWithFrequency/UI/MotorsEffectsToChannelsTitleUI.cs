/*
 * Title control for the channel mapping of one effects container. It exposes the shared channels
 * model as a bindable Model dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Device.MotorsWithFrequency.UI
{
    public partial class MotorsEffectsToChannelsTitleUI : UserControl
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(MotorsWithFrequencyOutputManagerEffectsChannelsModel), typeof(MotorsEffectsToChannelsTitleUI), new PropertyMetadata(null));

        public MotorsEffectsToChannelsTitleUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by GetEmbeddedSettingsTitleControlFor to the same cached instance used by the
        /// settings control.
        /// </summary>
        public MotorsWithFrequencyOutputManagerEffectsChannelsModel Model
        {
            get { return (MotorsWithFrequencyOutputManagerEffectsChannelsModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        private void ItemsControl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
