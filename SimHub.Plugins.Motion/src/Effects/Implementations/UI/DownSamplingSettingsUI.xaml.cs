/*
 * Code-behind for a WPF control that carries an IDownSamplingSettings object through one
 * dependency property; the control does no processing of its own.
 */
using System.Windows;
using System.Windows.Controls;

using SimHub.Plugins.Motion.Effects.Base.Settings;


namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    public partial class DownSamplingSettingsUI : UserControl
    {
        /// <summary>
        /// Because this is a dependency property and not a plain field, a binding can supply the
        /// settings object and WPF raises change notification when it is replaced.
        /// </summary>
        public static readonly DependencyProperty DownSamplingSettingsProperty = DependencyProperty.Register(
            nameof(DownSamplingSettings), typeof(IDownSamplingSettings), typeof(DownSamplingSettingsUI));

        public DownSamplingSettingsUI()
        {
            InitializeComponent();
        }

        public IDownSamplingSettings DownSamplingSettings
        {
            get => (IDownSamplingSettings)GetValue(DownSamplingSettingsProperty);
            set => SetValue(DownSamplingSettingsProperty, value);
        }
    }
}
