/*
 * WPF user control that edits a CustomSerialSettingsBase held in a dependency property, with a
 * button that appends new serial data messages to its update list.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.SerialComm
{
    /// <summary>
    /// Logique d'interaction pour CustomSerialProtocolEditor.xaml
    /// </summary>
    public partial class CustomSerialProtocolEditor : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the value defaults to null and no change callback runs.
        /// </summary>
        public readonly static DependencyProperty CustomSerialSettingsBaseProperty = DependencyProperty.Register("CustomSerialSettingsBase", typeof(CustomSerialSettingsBase), typeof(CustomSerialProtocolEditor));
        public CustomSerialProtocolEditor()
        {
            InitializeComponent();
        }
        public CustomSerialSettingsBase CustomSerialSettingsBase
        {
            get { return (CustomSerialSettingsBase)GetValue(CustomSerialProtocolEditor.CustomSerialSettingsBaseProperty); }
            set { SetValue(CustomSerialProtocolEditor.CustomSerialSettingsBaseProperty, value); }
        }

        /// <summary>
        /// Takes the settings from the clicked element's data context, not from the dependency
        /// property.
        /// </summary>
        private void SHLinkButtonSmall_Click(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).GetDataContext<CustomSerialSettingsBase>().UpdateMessages.Add(new SerialDataMessage());

        }
    }
}
