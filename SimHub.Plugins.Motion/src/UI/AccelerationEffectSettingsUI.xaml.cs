using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Interaction logic for AccelerationEffectSettingsUI.xaml
    /// </summary>
    public partial class AccelerationEffectSettingsUI : UserControl
    {
        public AccelerationEffectSettingsUI()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Bindable settings for one acceleration effect; defaults to null, so bound controls must
        /// tolerate a missing settings object until the host sets it.
        /// </summary>
        public IAccelerationEffectSettings AccelerationEffectSettings
        {
            // The cast is checked at registration: SetValue rejects any value that isn't an
            // IAccelerationEffectSettings, so this cast only ever sees such a value or null.
            get { return (IAccelerationEffectSettings)GetValue(AccelerationEffectSettingsProperty); }
            set { SetValue(AccelerationEffectSettingsProperty, value); }
        }

        // Using a DependencyProperty as the backing store for AccelerationEffectSettings.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AccelerationEffectSettingsProperty =
            DependencyProperty.Register("AccelerationEffectSettings", typeof(IAccelerationEffectSettings), typeof(AccelerationEffectSettingsUI), new PropertyMetadata(null));

    }
}
