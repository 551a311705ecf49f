/*
 * Code-behind for a WPF user control that only exposes a GenericProtocolDefinition through a
 * dependency property, so its markup can bind to it.
 */
using SimHub.Plugins.UI;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.Styles;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    /// <summary>
    /// Interaction logic for GenericProtocolEditor.xaml
    /// </summary>
    public partial class GenericProtocolEditor : UserControl
    {
        public GenericProtocolEditor()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Registered without metadata, so the value defaults to null and setting it triggers no
        /// callback.
        /// </summary>
        public static readonly DependencyProperty GenericProtocolDefinitionProperty = DependencyProperty.Register(nameof(GenericProtocolDefinition), typeof(GenericProtocolDefinition), typeof(GenericProtocolEditor));
        public GenericProtocolDefinition GenericProtocolDefinition { get => (GenericProtocolDefinition)this.GetValue(GenericProtocolDefinitionProperty); set => SetValue(GenericProtocolDefinitionProperty, value); }
    }
}
